/*
 * The reply to a submitted report, saying whether evidence or support is required.
 */
namespace VRC.Core
{
    public class ApiReportResponse : ApiModel
    {
        [ApiField]
        public bool evidenceRequired { get; set; }
        
        [ApiField]
        public bool supportRequired { get; set; }
   
    }
}

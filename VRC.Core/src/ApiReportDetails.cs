/*
 * Holds optional extra context for a report, such as suggested warnings and details about the
 * instance or image. Every field is marked not required, and the two flags are nullable so they
 * can stay unset.
 */
using BestHTTP.JSON;
using System.Collections.Generic;

namespace VRC.Core
{
    public class ApiReportDetails : ApiModel
    {
        [ApiField(required = false)]
        public List<string> suggestedWarnings { get; set; }
   
        [ApiField(required = false)]
        public string instanceType { get; set; }
   
        [ApiField(required = false)]
        public bool? instanceAgeGated { get; set; }
   
   
        [ApiField(required = false)]
        public bool? userInSameInstance { get; set; }
   
        [ApiField(required = false)]
        public string imageType { get; set; }
   
        [ApiField(required = false)]
        public string fileId { get; set; }
   
        [ApiField(required = false)]
        public string holderId { get; set; }
    }
}

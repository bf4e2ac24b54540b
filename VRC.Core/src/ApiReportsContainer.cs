/*
 * One fetched page of reports, with the hasNext flag and the totalCount value.
 */
using System.Collections.Generic;

namespace VRC.Core
{
    public class ApiReportsContainer : ApiModel
    {
        [ApiField]
        public bool hasNext { get; set; }
        
        [ApiField]
        public List<ApiReport> results { get; set; }
        
        [ApiField]
        public int totalCount { get; set; }
    }
}

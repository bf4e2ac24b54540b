/*
 * Holds one page of calendar entries from the API, together with the total count, a flag for
 * further pages and an optional cursor.
 */
using System.Collections.Generic;

namespace VRC.Core
{
    public class ApiCalendarEntriesContainer : ApiModel
    {
        [ApiField]
        public bool hasNext { get; set; }
        [ApiField]
        public List<APICalendarEntry> results { get; set; }
        [ApiField]
        public int totalCount { get; set; }
        [ApiField(required = false)]
        public string nextCursor { get; set; }
    }
}

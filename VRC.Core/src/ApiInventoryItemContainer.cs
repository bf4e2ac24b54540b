/*
 * Holds one page of inventory items together with the server's totalCount value.
 */
using System.Collections.Generic;

namespace VRC.Core
{
    public class ApiInventoryItemContainer : ApiModel
    {
        [ApiField]
        public List<ApiInventoryItem> data { get; set; }
        [ApiField]
        public int totalCount { get; set; }
    }
}

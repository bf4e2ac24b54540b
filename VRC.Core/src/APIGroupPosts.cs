/*
 * A list of group announcement posts, with a total count as returned by the API.
 */
using System.Collections.Generic;

namespace VRC.Core
{
    public class APIGroupPosts : ApiModel
    {
        [ApiField]
        public int total { get; set; }

        [ApiField]
        public List<APIGroupAnnouncement> posts { get; set; }
    }
}

/*
 * Wraps a group's roles. The parameterless constructor gives an empty roles list, while the other
 * stores the supplied list as is, which may be null.
 */
using System.Collections.Generic;

namespace VRC.Core
{
    public class APIGroupRoleList : ApiModel
    {
        public APIGroupRoleList()
        {
            this.roles = new List<APIGroupRole> { };
        }
        public APIGroupRoleList(string groupId = null, List<APIGroupRole> roles = null)
        {
            this.groupId = groupId;
            this.roles = roles;
        }

        public string groupId { get; set; }

        public List<APIGroupRole> roles { get; set; }
    }
}

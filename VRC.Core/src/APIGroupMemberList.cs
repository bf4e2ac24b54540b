/*
 * Wraps a group's member list. The parameterless constructor starts with an empty list, while the
 * other stores whatever list it is given, so members is null when that argument is left out.
 */
using System.Collections.Generic;

namespace VRC.Core
{
    public class APIGroupMemberList : ApiModel
    {
        public APIGroupMemberList()
        {
            this.members = new List<APIGroupMember> { };
        }
        public APIGroupMemberList(string groupId = null, List<APIGroupMember> members = null)
        {
            this.groupId = groupId;
            this.members = members;
        }

        public string groupId { get; set; }

        public List<APIGroupMember> members { get; set; }
    }
}

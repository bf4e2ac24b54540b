/*
 * Pairs an owner ID with a list of groups. Both constructors start with an empty, non-null groups
 * list, so callers can add entries without a null check.
 */
using System.Collections.Generic;

namespace VRC.Core
{
    public class APIGroupList : ApiModel
    {
        public string ownerId;
        public List<APIGroup> groups;
        public APIGroupList(string ownerId)
        {
            this.ownerId = ownerId;
            this.groups = new List<APIGroup>();
        }
        
        public APIGroupList()
        {
            this.groups = new List<APIGroup>();
        }
    }
}

/*
 * Describes a group role: its name, description, order, permission strings and flags for
 * self-assignment, two-factor, management, purchase and default status. groupId, name,
 * description, order and permissions lack required = false, so they are mapped as required fields.
 */
using System;
using System.Collections.Generic;

namespace VRC.Core
{
    public class APIGroupRole : ApiModel
    {
        [ApiField]
        public string groupId { get; set; }

        [ApiField]
        public string name { get; set; }
        
        [ApiField]
        public string description { get; set; }

        [ApiField(required = false)]
        public bool isSelfAssignable { get; set; }

        [ApiField(required = false)]
        public bool requiresTwoFactor { get; set; }

        [ApiField(required = false)]
        public bool isManagementRole { get; set; }

        [ApiField(required = false)]
        public bool requiresPurchase { get; set; }

        [ApiField(required = false)]
        public DateTime createdAt { get; set; }

        [ApiField(required = false)]
        public DateTime updatedAt { get; set; }
        
        [ApiField(required = false)]
        public bool defaultRole { get; set; }        
        
        [ApiField]
        public int order { get; set; }

        [ApiField]
        public List<string> permissions { get; set; }

        public APIGroupRole()
        {
        }
        
        /// <summary>
        /// Sets only a subset of fields. requiresTwoFactor and requiresPurchase stay false, both
        /// timestamps keep the DateTime default, and permissions stays null unless passed.
        /// </summary>
        public APIGroupRole(string id = null, string groupId = null, string name = null, string description = null, bool isSelfAssignable = false, bool isManagementRole = false, int order = 0, List<string> permissions = null, bool defaultRole = false)
        {
            this.id = id;
            this.groupId = groupId;
            this.name = name;
            this.isManagementRole = isManagementRole;
            this.description = description;
            this.isSelfAssignable = isSelfAssignable;
            this.order = order;
            this.permissions = permissions;
            this.defaultRole = defaultRole;
        }
    }
}

/*
 * Holds the membership record the API returns for a join. Every field is marked optional, so a
 * partial response still maps. It carries timestamps, profile and nameplate display flags, the
 * active state, the requestedJoin flag and an inviteId.
 */
using System;

namespace VRC.Core
{
    public class APIGroupJoinResponse : ApiModel
    {
        [ApiField(required = false)]
        public string groupId { get; set; }

        [ApiField(required = false)]
        public string userId { get; set; }

        [ApiField(required = false)]
        public DateTime createdAt { get; set; }

        [ApiField(required = false)]
        public bool isOnProfile { get; set; }

        [ApiField(required = false)]
        public bool isOnNameplate { get; set; }

        [ApiField(required = false)]
        public DateTime joinedAt { get; set; }

        [ApiField(required = false)]
        public DateTime updatedAt { get; set; }

        [ApiField(required = false)]
        public bool isActive { get; set; }

        [ApiField(required = false)]
        public bool requestedJoin { get; set; }

        [ApiField(required = false)]
        public string inviteId { get; set; }
    }
}

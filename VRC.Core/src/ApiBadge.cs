/*
 * Holds one badge record as ApiModel properties tagged with ApiField, with no logic of its own;
 * every setter is internal, so only code inside this assembly can change a badge's values.
 */
using System;
using JetBrains.Annotations;

namespace VRC.Core
{
    [PublicAPI]
    public class ApiBadge : ApiModel
    {
        [ApiField]
        public string badgeId { get; internal set; }

        [ApiField]
        public bool showcased { get; internal set; }

        [ApiField]
        public string badgeName { get; internal set; }

        [ApiField]
        public string badgeDescription { get; internal set; }

        [ApiField]
        public string badgeImageUrl { get; internal set; }

        [ApiField]
        public bool hidden { get; internal set; }

        [ApiField]
        public DateTime assignedAt { get; internal set; }

        [ApiField]
        public DateTime updatedAt { get; internal set; }

        [ApiField]
        public string assignedBy { get; internal set; }
    }
}

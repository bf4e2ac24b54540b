/*
 * Carries a campaign's state as plain ApiModel properties: its active flag and date window, global
 * money raised against a goal, local and global purchase counts, which kinds of purchases count
 * toward it, and the friends taking part; it holds no logic.
 */
using System;
using System.Collections.Generic;

namespace VRC.Core
{
    public class APICampaignInfo : ApiModel
    {
        /// <summary>
        /// An explicit parameterless constructor that does nothing beyond base construction.
        /// </summary>
        public APICampaignInfo()
        {
        }

        [ApiField(required = true)]
        public bool campaignActive { get; set; }

        [ApiField(required = true)]
        public bool dataAvailable { get; set; }

        [ApiField(required = true)]
        public DateTime endDate { get; set; }

        [ApiField(required = true)]
        public int globalDollarsGoal { get; set; }

        [ApiField(required = true)]
        public int globalDollarsRaised { get; set; }

        [ApiField(required = true)]
        public int globalParticipantCount { get; set; }

        [ApiField(required = true)]
        public int globalPurchaseCount { get; set; }

        [ApiField(required = false)]
        public bool includeGiftDrops { get; set; }

        [ApiField(required = false)]
        public bool includeGifts { get; set; }

        [ApiField(required = false)]
        public bool includeSubscriptions { get; set; }

        /// <summary>
        /// The last refresh time is kept as a raw string, unlike the start and end dates, which are
        /// DateTime values.
        /// </summary>
        [ApiField(required = false)]
        public string lastRefreshTimestamp { get; set; }

        [ApiField(required = true)]
        public int localPurchaseCount { get; set; }

        [ApiField(required = true)]
        public string name { get; set; }

        [ApiField(required = false)]
        public List<string> participatingFriendIds { get; set; }

        [ApiField(required = false)]
        public string slug { get; set; }

        [ApiField(required = true)]
        public DateTime startDate { get; set; }

        [ApiField(required = true)]
        public bool uDidIt { get; set; }
    }
}

/*
 * Holds the API shape of a bought gift bundle and the result for each recipient of gift
 * activation. APIPurchasedGiftBundle repeats the store product identifiers of a gift bundle and
 * adds the transaction, store, status, timestamps, bulk-gift targets and the consumed and
 * unconsumed counters. APIActivationSuccessfulTargetResult pairs a userId with a gift count and a
 * friend flag. Neither class has methods; both are plain field carriers.
 */
using System;

namespace VRC.Core
{
    [Serializable]
    public class APIPurchasedGiftBundle : ApiModel
    {
        [ApiField(required = false)]
        public string transactionId { get; set; }
        [ApiField(required = false)]
        public string store { get; set; }
        [ApiField(required = false)]
        public string steamItemId { get; set; }
        [ApiField(required = false)]
        public string oculusSku { get; set; }
        [ApiField(required = false)]
        public string googleProductId { get; set; }
        [ApiField(required = false)]
        public string googlePlanId { get; set; }
        [ApiField(required = false)]
        public string picoSku { get; set; }

        [ApiField(required = false)]
        public int amount { get; set; }
        [ApiField(required = false)]
        public string description { get; set; }
        [ApiField(required = false)]
        public string period { get; set; }
        /// <summary>
        /// consumed, isBulkGift, totalConsumed and totalUnconsumed are the only fields here tagged
        /// without required = false.
        /// </summary>
        [ApiField]
        public bool consumed { get; set; }
        [ApiField(required = false)]
        public string status { get; set; }
        /// <summary>
        /// Both timestamps are kept as raw strings, unlike the DateTime fields used by the info
        /// push and inventory models.
        /// </summary>
        [ApiField(required = false)]
        public string created_at { get; set; }
        [ApiField(required = false)]
        public string updated_at { get; set; }
        [ApiField]
        public bool isBulkGift { get; set; }
        /// <summary>
        /// targets is a plain string array rather than a List, and it is optional even when
        /// isBulkGift is set.
        /// </summary>
        [ApiField(required = false)]
        public string[] targets { get; set; }
        [ApiField(required = false)]
        public int bulkSize { get; set; }
        [ApiField(required = false)]
        public int discountPercentage { get; set; }
        [ApiField]
        public int totalConsumed { get; set; }
        [ApiField]
        public int totalUnconsumed { get; set; }
        [ApiField(required = false)]
        public int failures { get; set; }
    }

    /// <summary>
    /// Result for one target user. All three of its fields are tagged without required = false.
    /// </summary>
    [Serializable]
    public class APIActivationSuccessfulTargetResult : ApiModel
    {
        [ApiField]
        public string userId { get; set; }
        [ApiField]
        public int gifts { get; set; }
        [ApiField]
        public bool isFriend { get; set; }
    }

}

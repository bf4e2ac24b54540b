/*
 * Describes a gift bundle offer. It carries one product identifier per store, the amount, an
 * optional description, period and tier, and the bulk size, discount percentage and license
 * groups. Only amount, bulkSize and licenseGroups are tagged without required = false.
 */
using System;
using System.Collections.Generic;

namespace VRC.Core
{
    [Serializable]
    public class APIGiftBundle : ApiModel
    {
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
        /// <summary>
        /// amount is a plain int, so without a value it reads as 0, the default for int.
        /// </summary>
        [ApiField]
        public int amount { get; set; }
        [ApiField(required = false)]
        public string description { get; set; }
        [ApiField(required = false)]
        public string period { get; set; }
        [ApiField(required = false)]
        public int periodAmount { get; set; }
        [ApiField(required = false)]
        public int tier { get; set; }
        //Bundle specific
        [ApiField]
        public int bulkSize { get; set; }
        [ApiField(required = false)]
        public int discountPercentage { get; set; }
        [ApiField]
        public List<string> licenseGroups { get; set;}
    }
}

/*
 * Holds one listing variant, the item type of ApiProduct's listingVariants list. It carries an id,
 * a quantity, a unit price in tokens, a non-refundable flag and an effective-from date, all
 * optional. Purchase sends a variant id under the key listingVariantId.
 */
using System;
using UnityEngine;

namespace VRC.Core
{
    public class ApiProductVariant : ApiModel
    {
        [ApiField(required = false, name = "listingVariantId")]
        public string ListingVariantID { get; set; }

        [ApiField(required = false, name = "quantity")]
        public int Quantity { get; set; }

        [ApiField(required = false, name = "unitPriceTokens")]
        public int UnitPriceTokens { get; set; }

        [ApiField(required = false, name = "nonRefundable")]
        public bool NonRefundable { get; set; }

        [ApiField(required = false, name = "effectiveFrom")]
        public DateTime EffectiveFrom { get; set; }

    }
}

/*
 * Holds four optional response fields: totalRefundable, totalNonrefundable, totalStacksToCancel
 * and newExpiryDate, as three integers and a date. Its public parameterless constructor passes no
 * path to ApiModel, unlike ApiProduct, which passes "products".
 */
using System;
using UnityEngine;

namespace VRC.Core
{
    public class ApiPurchaseCancelSubscriptionInfo : ApiModel
    {
        public ApiPurchaseCancelSubscriptionInfo()
        {
        }

        [ApiField(required = false, name = "totalRefundable")]
        public int RefundableAmount
        {
            get;
            set;
        }

        [ApiField(required = false, name = "totalNonrefundable")]
        public int NonRefundableAmount
        {
            get;
            set;
        }

        [ApiField(required = false, name = "totalStacksToCancel")]
        public int TotalStacksToCancel
        {
            get;
            set;
        }

        [ApiField(required = false, name = "newExpiryDate")]
        public DateTime NewExpirationDate
        {
            get;
            set;
        }
    }
}

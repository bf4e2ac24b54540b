/*
 * Holds three optional response fields: totalRefunded, totalStacksCancelled and newExpiryDate, as
 * two integers and a date. Like ApiPurchaseCancelSubscriptionInfo, it has a parameterless
 * constructor that passes no path to ApiModel.
 */
using System;
using UnityEngine;

namespace VRC.Core
{
    public class ApiPurchaseSubscriptionCancelledInfo : ApiModel
    {
        public ApiPurchaseSubscriptionCancelledInfo()
        {
        }

        [ApiField(required = false, name = "totalRefunded")]
        public int AmountRefunded
        {
            get;
            set;
        }

        [ApiField(required = false, name = "totalStacksCancelled")]
        public int TotalStacksCancelled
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

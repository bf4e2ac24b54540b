/*
 * Looks up the purchase state of a set of products: a product id, a license id and an expiry for
 * each. GetProductsPurchaseStatus joins the ids into one comma-separated string and posts it to
 * economy/productPurchaseStatus. The parsed list goes back through onSuccess, or the error text
 * through onError.
 */
using System;
using System.Collections.Generic;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    public class ApiProductPurchaseStatus : ApiModel
    {
        [ApiField(required = false, name = "productId")]
        public string ProductId { get; set; }

        [ApiField(required = false, name = "licenseId")]
        public string LicenseId { get; set; }

        [ApiField(required = false, name = "expiry")]
        public DateTime Expiry { get; set; }

        public static void GetProductsPurchaseStatus(List<string> productIds = null, Action<IEnumerable<ApiProductPurchaseStatus>> onSuccess = null, Action<string> onError = null)
        {
            // For ids a, b and c, the productIds value in the body is "a,b,c". A single id is sent
            // unchanged, with no comma.
            var pCommaSeparated = String.Join(",", productIds.ToArray());
            var postData = new Dictionary<string, Token>
            {
                { "productIds", pCommaSeparated },
            };

            var callbackContainer = new ApiModelListContainer<ApiProductPurchaseStatus>
            {
                OnSuccess = delegate (ApiContainer c) { onSuccess?.Invoke((c as ApiModelListContainer<ApiProductPurchaseStatus>).ResponseModels); },
                OnError = delegate (ApiContainer c) { onError?.Invoke(c.Error); }
            };
            API.SendPostRequest($"economy/productPurchaseStatus", callbackContainer, postData, null, false, 2, UpdateDelegator.JobPriority.ApiMetadata, null);
        }
    }
}

/*
 * Models the token bundles offered for sale and loads the full list from the "tokenBundles"
 * endpoint. Each bundle carries its product identifiers, price amount, description, token count
 * and an optional image URL. ApiTokenPurchase reuses all of those fields and adds the date of the
 * purchase.
 */
namespace VRC.Core
{
    using System;
    using System.Collections.Generic;
    using BestHTTP;

    public class ApiTokenBundle : ApiModel
    {
        [ApiField(required = true, name = "steamItemId")]
        public int steamItemId { get; set; }

        [ApiField(required = true, name = "oculusSku")]
        public string oculusSku { get; set; }

        [ApiField(required = true, name = "googleProductId")]
        public string googleProductId { get; set; }

        [ApiField(required = true, name = "picoSku")]
        public string picoSku { get; set; }

        [ApiField(required = true, name = "amount")]
        public int amount { get; set; }

        [ApiField(required = true, name = "description")]
        public string description { get; set; }

        [ApiField(required = true, name = "tokens")]
        public int tokens { get; set; }

        [ApiField(required = false, name = "imageUrl")]
        public string imageUrl { get; set; }

        /// <summary>
        /// Sends a GET to "tokenBundles" at metadata job priority and passes the parsed bundle list
        /// to onSuccess, or the error text to onFailure; either callback may be null and is then
        /// skipped.
        /// </summary>
        public static void Fetch(Action<IEnumerable<ApiTokenBundle>> onSuccess = null, Action<string> onFailure = null, bool disableCache = false)
        {
            API.SendGetRequest("tokenBundles", new ApiModelListContainer<ApiTokenBundle>
                                               {
                                                   OnSuccess = c => onSuccess?.Invoke((c as ApiModelListContainer<ApiTokenBundle>).ResponseModels),
                                                   OnError = e => onFailure?.Invoke(e.Error)
                                               }, null, disableCache, 0f, null, false, UpdateDelegator.JobPriority.ApiMetadata);
        }
    }

    /// <summary>
    /// Inherits every bundle field, so a purchase record deserializes with the same keys as a
    /// bundle plus "purchaseDate".
    /// </summary>
    public class ApiTokenPurchase : ApiTokenBundle
    {
        /// <summary>
        /// The setter is private, so only the API model deserialization path fills this value.
        /// </summary>
        [ApiField(required = false, name = "purchaseDate", isAdminWritableOnly = true)]
        public DateTime PurchaseDate { get; private set; }
    }
}

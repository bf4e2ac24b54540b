/*
 * Models inventory bundles and bundle drops, and fetches the drops that the server reports as
 * active. FetchCurrentlyActiveBundleDrops sends a GET to inventory/drops with active set to true.
 * It passes the parsed list, or the error string, to the caller's callbacks, and either callback
 * may be null. ApiInventoryBundle and ApiInventoryBundleDrop share one notification details type,
 * declared inside the drop class.
 */
using System;
using System.Collections.Generic;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    [Serializable]
    public class ApiInventoryBundle : ApiModel
    {
        [ApiField(required = false)]
        public List<string> inventoryItemsToInstantiate { get; set; }
        /// <summary>
        /// Reuses the nested type from ApiInventoryBundleDrop, so both classes read the same title,
        /// body and imageUrl shape.
        /// </summary>
        [ApiField(required = false)]
        public ApiInventoryBundleDrop.ApiBundleDropNotificationDetails notificationDetails { get; set; }
    }

    [Serializable]
    public class ApiInventoryBundleDrop : ApiModel
    {
        /// <summary>
        /// Used here only to build the drops path for the fetch below.
        /// </summary>
        private const string ENDPOINT = "inventory";

        [ApiField(required = false)]
        public string name { get; set; }
        [ApiField(required = false)]
        public string authorId { get; set; }
        [ApiField(required = false)]
        public string targetGroup { get; set; }
        [ApiField(required = false)]
        public List<string> templateIds { get; set; }
        [ApiField(required = false)]
        public DateTime startDropDate { get; set; }
        [ApiField(required = false)]
        public DateTime endDropDate { get; set; }
        [ApiField(required = false)]
        public DateTime dropExpiryDate { get; set; }
        [ApiField(required = false)]
        public string status { get; set; }
        [ApiField(required = false)]
        public List<string> tags { get; set; }
        [ApiField(required = false)]
        public DateTime created_at { get; set; }
        [ApiField(required = false)]
        public DateTime updated_at { get; set; }
        [ApiField(required = false)]
        public ApiBundleDropNotificationDetails notificationDetails { get; set; }

        [Serializable]
        public class ApiBundleDropNotificationDetails : ApiModel
        {
            [ApiField(required = false)]
            public string title { get; set; }
            [ApiField(required = false)]
            public string body { get; set; }
            [ApiField(required = false)]
            public string imageUrl { get; set; }
        }

        /// <summary>
        /// Takes no filter of its own: the only query entry is active. The success callback
        /// receives ResponseModels as the container holds them.
        /// </summary>
        public static void FetchCurrentlyActiveBundleDrops(Action<IEnumerable<ApiInventoryBundleDrop>> successCallback, Action<string> errorCallback)
        {
            var queryParams = new Dictionary<string, Token>();
            // Assigned from a bool, so the query entry is a boolean token rather than a string.
            queryParams["active"] = true;

            var container = new ApiModelListContainer<ApiInventoryBundleDrop>
            {
                OnSuccess = delegate (ApiContainer c)
                {
                    if (successCallback != null)
                    {
                        successCallback((c as ApiModelListContainer<ApiInventoryBundleDrop>).ResponseModels);
                    }
                },
                OnError = delegate (ApiContainer c)
                {
                    if (errorCallback != null)
                    {
                        errorCallback(c.Error);
                    }
                }
            };

            // The path is built as inventory/drops from ENDPOINT. No cache time is passed here,
            // unlike the infoPush list request.
            API.SendGetRequest($"{ENDPOINT}/drops", container, queryParams);
        }
    }
}

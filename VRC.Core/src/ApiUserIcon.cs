/*
 * Lists and uploads user icon images through the API. FetchList builds a query dictionary and
 * wraps the caller's callbacks in a list container before sending a GET to "files". UploadIcon
 * wraps its callbacks in a single-model container and posts a multipart form to "file/image". In
 * both methods, success and failure reach the caller only through the container's OnSuccess and
 * OnError handlers, and either callback may be null. ShouldCache returns false for every instance.
 */
using System;
using System.Collections.Generic;
using BestHTTP.Forms;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    public class ApiUserIcon : ApiFile
    {
        /// <summary>
        /// Same value as the cap that ApiUserPermissions returns from
        /// GetPermission_MaximumUserIcons, which keeps its own copy.
        /// </summary>
        public const int MAX_USER_ICONS = 64;
        
        /// <summary>
        /// Used only by UploadIcon; FetchList sends to "files" instead.
        /// </summary>
        private const string endpoint = "file/image";

        public enum SortHeading
        {
            None,
            Order
        }

        public enum SortOrder
        {
            Ascending,
            Descending,
        }

        public override bool ShouldCache()
        {
            return false;
        }

        /// <summary>
        /// Any order value other than the two named ones sends no "order" parameter.
        /// </summary>
        public static void FetchList(Action<IEnumerable<ApiUserIcon>> successCallback, Action<string> errorCallback, int number = 10,
            int offset = 0, string userId = null, SortHeading heading = SortHeading.None, SortOrder order = SortOrder.Descending, bool disableCache = false)
        {
            var url = "files";

            var requestParameters = new Dictionary<string, Token>();
            requestParameters.Add("n", number);
            requestParameters.Add("offset", offset);

            // The enum name is lowercased, so SortHeading.Order becomes sort=order, and None adds
            // no sort key at all.
            if (heading != SortHeading.None)
            {
                requestParameters.Add("sort", heading.ToString().ToLower());
            }

            // With the default Descending, each call sends order=descending unless the caller
            // passes Ascending.
            if (order == SortOrder.Ascending)
            {
                requestParameters.Add("order", "ascending");
            }
            else if (order == SortOrder.Descending)
            {
                requestParameters.Add("order", "descending");
            }

            // Every list request carries tag=icon, the same tag UploadIcon puts on its form.
            requestParameters.Add("tag", "icon");
            // A null or empty userId leaves the key out rather than sending an empty value.
            if (!String.IsNullOrEmpty(userId))
            {
                requestParameters.Add("userId", userId);
            }

            var container = new ApiModelListContainer<ApiUserIcon>
            {
                OnSuccess = (c) =>
                {
                    // The cast back to the list container type exposes ResponseModels to the
                    // caller.
                    successCallback?.Invoke((c as ApiModelListContainer<ApiUserIcon>).ResponseModels);
                },
                OnError = (c) =>
                {
                    Logger.Log("Could not fetch user icons with error - " + c.Error);
                    errorCallback?.Invoke(c.Error);
                },
            };

            // disableCache is passed straight through from the caller.
            API.SendRequest(url, BestHTTP.HTTPMethods.Get, container, requestParameters, true, disableCache);
        }

        public static void UploadIcon(byte[] rawTextureData, Action<ApiModelContainer<ApiFile>> successCallback, Action<string> errorCallback)
        {
            var container = new ApiModelContainer<ApiFile>
            {
                OnSuccess = (c) =>
                {
                    successCallback?.Invoke(c as ApiModelContainer<ApiFile>);
                },
                OnError = (c) =>
                {
                    errorCallback?.Invoke(c.Error);
                },
            };

            var multipartForm = new HTTPMultiPartForm();
            // The bytes are labelled as a PNG with a fixed file name whatever they hold, so
            // callers must pass PNG-encoded data.
            multipartForm.AddBinaryData("file", rawTextureData, "camera_user_icon", "image/png");
            multipartForm.AddField("tag", "icon");
            
            API.SendPostFormRequest(endpoint, container, multipartForm);
        }
    }
}

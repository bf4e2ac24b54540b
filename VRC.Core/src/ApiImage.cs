/*
 * Lists and uploads gallery images through the API. FetchList puts paging, sort, order, tag and
 * optional owner or gallery filters into a query dictionary. It sends a GET to the files path and
 * passes the parsed image list or the error string to the callbacks. UploadImage wraps raw bytes
 * in a multipart form tagged gallery and posts it to file/image. It hands back the whole response
 * container rather than just the model.
 */
using System;
using BestHTTP.Forms;
using System.Collections.Generic;
using BestHTTP.JSON.LitJson;
using static BestHTTP.JSON.Json;
using BestHTTP;
using UnityEngine;

namespace VRC.Core
{
    [Serializable]
    public class ApiImage : ApiFile
    {
        public enum SortHeading
        {
            None,
            Order
        }

        public enum SortOrder
        {
            Ascending,
            Descending
        }

        public const int MAX_IMAGES = 64;
        private const string endpoint = "file/image";

        /// <summary>
        /// Returning false means no ApiImage instance asks the base class to cache it.
        /// </summary>
        public override bool ShouldCache()
        {
            return false;
        }

        /// <summary>
        /// With the defaults, the query holds n=10, offset=0, order=descending and tag=gallery, and
        /// has no sort, userId or galleryId entries. Either callback may be null.
        /// </summary>
        public static void FetchList(Action<IEnumerable<ApiImage>> successCallback, Action<string> errorCallback, int number = 10, int offset = 0, string userId = null, SortHeading heading = SortHeading.None, SortOrder order = SortOrder.Descending, bool disableCache = false, string tag="gallery", string galleryId = null)
        {
            // The list request goes to files, not to the file/image endpoint that uploads use.
            var url = "files";

            Dictionary<string, Token> queryParams = new Dictionary<string, Token>();
            queryParams.Add("n", number);
            queryParams.Add("offset", offset);
            if (heading != SortHeading.None)
            {
                // The enum name is lowercased, so heading Order gives sort=order; None adds no
                // sort entry.
                queryParams.Add("sort", heading.ToString().ToLower());
            }
            // Each named SortOrder value adds its own order entry, so a valid order is always
            // sent.
            if (order == SortOrder.Ascending)
            {
                queryParams.Add("order", "ascending");
            }
            else if (order == SortOrder.Descending)
            {
                queryParams.Add("order", "descending");
            }
            queryParams.Add("tag", tag);
            // Null and empty strings both skip this filter, and the same holds for galleryId
            // below.
            if (!String.IsNullOrEmpty(userId)) {
                queryParams.Add("userId", userId);
            }
            if (!String.IsNullOrEmpty(galleryId)) {
                queryParams.Add("galleryId", galleryId);
            }

            var container = new ApiModelListContainer<ApiImage>
            {
                OnSuccess = delegate(ApiContainer c)
                {
                    if (successCallback != null)
                    {
                        successCallback((c as ApiModelListContainer<ApiImage>).ResponseModels);
                    }
                },
                OnError = delegate(ApiContainer c)
                {
                    // The error is logged before the callback runs, so it is recorded even when
                    // errorCallback is null.
                    Logger.Log("Could not fetch images with error - " + c.Error, null, null);
                    if (errorCallback != null)
                    {
                        errorCallback(c.Error);
                    }
                }
            };

            // disableCache is forwarded unchanged from the caller.
            API.SendRequest(url, HTTPMethods.Get, container, queryParams, true, disableCache);
        }

        /// <summary>
        /// The caller receives the full ApiModelContainer&lt;ApiFile&gt;, not only the model.
        /// Errors arrive as the container's Error string.
        /// </summary>
        public static void UploadImage(byte[] rawTextureData, Action<ApiModelContainer<ApiFile>> successCallback, Action<string> errorCallback)
        {
            var container = new ApiModelContainer<ApiFile>
            {
                OnSuccess = delegate(ApiContainer response) {
                    if(successCallback != null) {
                        successCallback(response as ApiModelContainer<ApiFile>);
                    }
                },
                OnError  = delegate(ApiContainer response) {
                    if(errorCallback != null) {
                        errorCallback(response.Error);
                    }
                }
            };

            var formData = new HTTPMultiPartForm();
            // Field name file, file name image and content type image/png are fixed here, so every
            // upload carries this label.
            formData.AddBinaryData("file", rawTextureData, "image", "image/png");
            // Uploads are always tagged gallery, which matches FetchList's default tag.
            formData.AddField("tag", "gallery");

            API.SendPostFormRequest(endpoint, container, formData, null);
        }
    }
}

/*
 * Models a print (an image with a note, author, world and timestamp) and talks to the "prints"
 * endpoints. Static Upload, GetPrints and GetPrint each build a URL, wrap the caller's callbacks
 * in a response container and hand both to API. UpdatePrint posts to this instance's own id and
 * copies the returned note and files back onto it. GetImageURL derives sized image links from
 * files.image.
 */
using System;
using System.Collections.Generic;
using BestHTTP.Forms;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    public class ApiPrint : ApiModel
    {
        /// <summary>
        /// Upload passes this to its error callback so callers can tell a full print quota apart
        /// from other failures.
        /// </summary>
        public enum UploadFailureReason
        {
            Other,
            OutOfCapacity
        }

        public ApiPrint() : base("prints")
        {
        }

        public string GetFileURL()
        {
            return files.image;
        }

        public string GetImageURL(int size)
        {
            // If the file URL cannot be turned into a sized image API URL, the raw file URL is
            // returned unchanged.
            var fileUrl = GetFileURL();
            return ApiFile.TryGetImageAPIUrlFromFileAPIUrl(fileUrl, size, out var imageAPIUrl)
                ? imageAPIUrl
                : fileUrl;
        }

        public static void Upload(
            byte[] data,
            string note,
            string worldId,
            DateTime timestamp,
            Action<ApiPrint> successCallback,
            Action<UploadFailureReason, string> errorCallback)
        {
            string url = "prints";
            ApiModelContainer<ApiPrint> responseContainer = new ApiModelContainer<ApiPrint>
            {
                OnSuccess = c => successCallback?.Invoke(c.Model as ApiPrint),
                OnError = c =>
                {
                    // Starts as Other and becomes OutOfCapacity only for a 400 response whose
                    // error text contains "Prints capacity", in any letter case.
                    var reason = UploadFailureReason.Other;
                    // DONTLOC START
                    if (c.Code == 400 && c.Error.Contains("Prints capacity", StringComparison.OrdinalIgnoreCase))
                    // DONTLOC END
                        reason = UploadFailureReason.OutOfCapacity;

                    errorCallback?.Invoke(reason, c.Error);
                }
            };

            // The image is always sent as PNG under the "image" field, whatever the bytes actually
            // hold.
            HTTPMultiPartForm multiPartForm = new HTTPMultiPartForm();
            // DONTLOC START
            multiPartForm.AddBinaryData("image", data, "image", "image/png");
            multiPartForm.AddField("note", note);
            // When worldId is null or empty, the field is left out of the form rather than sent
            // blank.
            if (!string.IsNullOrEmpty(worldId))
                multiPartForm.AddField("worldId", worldId);
            // The "s" format gives a sortable yyyy-MM-ddTHH:mm:ss string with no time zone offset.
            multiPartForm.AddField("timestamp", timestamp.ToString("s"));
            // DONTLOC END
            
            API.SendPostFormRequest(
                url,
                responseContainer,
                multiPartForm,
                null,
                false,
                UpdateDelegator.JobPriority.ApiMetadata);
        }

        /// <summary>
        /// Posts to prints/{id}, so this instance must already carry a server id. On success only
        /// note and files are copied onto it, and its other fields keep their old values.
        /// </summary>
        public void UpdatePrint(byte[] data, string note, Action<ApiPrint> successCallback, Action<string> errorCallback)
        {
            string url = $"prints/{id}"; // DONTLOC
            ApiModelContainer<ApiPrint> responseContainer = new ApiModelContainer<ApiPrint>
            {
                OnSuccess = c =>
                {
                    if (c.Model is ApiPrint p)
                    {
                        this.note = p.note;
                        this.files = p.files;
                        successCallback?.Invoke(p);
                    }
                    else
                    {
                        // A success response whose model is not an ApiPrint goes to the error
                        // callback, so successCallback never receives null here.
                        errorCallback?.Invoke("Invalid object returned"); // DONTLOC
                    }
                },
                OnError = c => errorCallback?.Invoke(c.Error)
            };

            HTTPMultiPartForm multiPartForm = new HTTPMultiPartForm();
            // DONTLOC START
            multiPartForm.AddBinaryData("image", data, "image", "image/png");
            multiPartForm.AddField("note", note);
            // DONTLOC END
            
            API.SendPostFormRequest(
                url,
                responseContainer,
                multiPartForm,
                null,
                false,
                UpdateDelegator.JobPriority.ApiMetadata);
        }

        public static void GetPrints(string userId, int number, int offset, Action<List<ApiPrint>> successCallback, Action<string> errorCallback)
        {
            string url = $"prints/user/{userId}"; // DONTLOC
            var queryParams = new Dictionary<string, Token>(); // DONTLOC
            // n sets the page size and offset sets how many prints to skip. For example, n=10 and
            // offset=20 would ask for the third page of ten.
            queryParams.Add("n", number); // DONTLOC
            queryParams.Add("offset", offset); // DONTLOC
            ApiModelListContainer<ApiPrint> responseContainer = new ApiModelListContainer<ApiPrint>();
            // Reads the list from the captured container rather than from c, and casts it to
            // List<ApiPrint>.
            responseContainer.OnSuccess = c => successCallback?.Invoke(responseContainer.ResponseModels as List<ApiPrint>);
            responseContainer.OnError = c => errorCallback?.Invoke(c.Error);
            API.SendGetRequest(url, responseContainer, queryParams, true);
        }
        
        public static void GetPrint(string printId, Action<ApiPrint> successCallback, Action<string> errorCallback)
        {
            string url = $"prints/{printId}"; // DONTLOC
            ApiModelContainer<ApiPrint> responseContainer = new ApiModelContainer<ApiPrint>();
            responseContainer.OnSuccess = c => successCallback?.Invoke(responseContainer.Model as ApiPrint);
            responseContainer.OnError = c => errorCallback?.Invoke(c.Error);
            API.SendGetRequest(url, responseContainer, null, false);
        }

        /// <summary>
        /// The image field holds the URL that GetFileURL returns and GetImageURL works from.
        /// </summary>
        public class PrintFile : ApiModel
        {
            [ApiField]
            public string fileId { get; set; }
            
            [ApiField]
            public string image { get; set; }
        }

        /// <summary>
        /// Optional in responses, so MinValue marks a print whose creation time was not sent.
        /// </summary>
        [ApiField(required = false)]
        public DateTime createdAt { get; protected set; } = DateTime.MinValue;

        [ApiField]
        public string note { get; set; }

        [ApiField]
        public string authorId { get; set; } = null;

        [ApiField]
        public string authorName { get; set; } = null;

        /// <summary>
        /// Optional, so this stays null for prints that were uploaded without a world.
        /// </summary>
        [ApiField(required = false)]
        public string worldId { get; set; } = null;

        [ApiField(required = false)]
        public string worldName { get; set; } = null;

        [ApiField(required = false)]
        public string ownerId { get; set; } = null;

        [ApiField]
        public DateTime timestamp { get; set; }

        [ApiField]
        public PrintFile files { get; set; }
    }
}

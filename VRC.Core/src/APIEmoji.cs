/*
 * Uploads emoji images as multipart PNG forms to the "file/image" endpoint, and fetches an emoji
 * file record whose JSON is turned into an APIEmoji. Both upload overloads wrap the caller's
 * callbacks in an ApiModelContainer and post at ApiMetadata priority. They differ in the "tag"
 * field ("emoji" or "emojianimated"), and only the animated overload also sends frames, fps and
 * loop style. Fetch sends a GET to file/{id} and passes the response dictionary to
 * JsonObjectToAPIEmoji, which takes the image URL from the last entry in "versions" and fills
 * defaults for missing fields.
 */
using System;
using BestHTTP.Forms;
using BestHTTP.JSON;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace VRC.Core
{
    public class APIEmoji : ApiModel
    {
        private const string endpoint = "file/image";

        public const string LOOP_STYLE_LINEAR = "linear";
        public const string LOOP_STYLE_PINGPONG = "pingpong";

        [ApiField(required = false)] public string fileId { get; set; }
        [ApiField(required = false)] public string imageUrl { get; set; }
        [ApiField(required = false)] public string animationStyle { get; set; }
        [ApiField(required = false)] public string maskTag { get; set; }

        [ApiField(required = false)] public bool animated { get; set; }
        /// <summary>
        /// frames and framesOverTime start at 1, the same value the parser uses when a field is
        /// absent.
        /// </summary>
        [ApiField(required = false)] public int frames { get; set; } = 1;
        [ApiField(required = false)] public int framesOverTime { get; set; } = 1;
        [ApiField(required = false)] public string loopStyle { get; set; }

        [ApiField(required = false)] public string assetBundleId { get; set; }

        public static void UploadEmoji(byte[] rawTextureData, string animationStyle, string maskTag, Action<ApiModelContainer<APIEmoji>> successCallback,
                                       Action<string> errorCallback)
        {
            var httpContainer = new ApiModelContainer<APIEmoji>
            {
                OnSuccess = c => successCallback?.Invoke(c as ApiModelContainer<APIEmoji>),
                OnError = c => errorCallback?.Invoke(c.Error)
            };
            

            var form = new HTTPMultiPartForm();
            form.AddBinaryData("file", rawTextureData, "emoji", "image/png");
            form.AddField("tag", "emoji");
            form.AddField("animationStyle", animationStyle);
            form.AddField("maskTag", maskTag);

            API.SendPostFormRequest(endpoint, httpContainer, form, null, false, UpdateDelegator.JobPriority.ApiMetadata);
        }
        
        /// <summary>
        /// The fps argument is sent under the form field "framesOverTime", so a fetched record
        /// reports it back as framesOverTime.
        /// </summary>
        public static void UploadEmoji(byte[] rawTextureData, string animationStyle, string maskTag, int frames, int fps, string loopStyle,
                                       Action<ApiModelContainer<APIEmoji>> successCallback, Action<string> errorCallback)
        {
            var httpContainer = new ApiModelContainer<APIEmoji>
            {
                OnSuccess = c => successCallback?.Invoke(c as ApiModelContainer<APIEmoji>),
                OnError = c => errorCallback?.Invoke(c.Error)
            };

            var form = new HTTPMultiPartForm();
            form.AddBinaryData("file", rawTextureData, "emoji", "image/png");
            form.AddField("tag", "emojianimated");
            form.AddField("animationStyle", animationStyle);
            form.AddField("maskTag", maskTag);
            // The integers are sent as text, so 8 frames becomes the field value "8".
            form.AddField("frames", $"{frames}");
            form.AddField("framesOverTime", $"{fps}");
            form.AddField("loopStyle", loopStyle);

            API.SendPostFormRequest(endpoint, httpContainer, form, null, false, UpdateDelegator.JobPriority.ApiMetadata);
        }

        public static void Fetch(string emojiFileID, int version = -1, Action<APIEmoji> onSuccess = null, Action<string> onError = null)
        {
            var httpContainer = new ApiModelContainer<APIEmoji>
            {
                OnSuccess = c => onSuccess?.Invoke(JsonObjectToAPIEmoji(((Json.JObject)c.Data).ToLegacyDict())),
                OnError = c => onError?.Invoke(c.Error)
            };

            API.SendGetRequest($"file/{emojiFileID}", httpContainer);
        }

        internal static APIEmoji JsonObjectToAPIEmoji(Dictionary<string, object> jsonObject)
        {
            try
            {
                var versions = jsonObject["versions"] as List<object> ?? new List<object>();
                // This picks the newest version, the last entry, so three versions give index 2. A
                // missing "versions" key or an empty list throws, and the catch below handles it.
                var versionIndex = versions.Count > 0 ? versions.Count - 1 : 0;
                var version = versions[versionIndex] as Dictionary<string, object>;
                var file = version?["file"] as Dictionary<string, object>;

                var apiEmoji = new APIEmoji
                {
                    fileId = jsonObject.ContainsKey("id") ? jsonObject["id"]?.ToString() ?? "" : "",
                    imageUrl = file is not null && file.ContainsKey("url") ? file["url"]?.ToString() ?? "" : "",
                    animated = jsonObject.ContainsKey("tags") && (jsonObject["tags"] as List<object>)?.Any(x => x?.ToString() == "animated") == true,
                    animationStyle = jsonObject.ContainsKey("animationStyle") ? jsonObject["animationStyle"]?.ToString() ?? "aura" : "aura",
                    maskTag = jsonObject.ContainsKey("maskTag") ? jsonObject["maskTag"]?.ToString() ?? "square" : "square",
                    frames = jsonObject.ContainsKey("frames") ? Convert.ToInt32(jsonObject["frames"] ?? 1) : 1,
                    framesOverTime = jsonObject.ContainsKey("framesOverTime") ? Convert.ToInt32(jsonObject["framesOverTime"] ?? 1) : 1,
                    loopStyle = jsonObject.ContainsKey("loopStyle") ? jsonObject["loopStyle"]?.ToString() ?? LOOP_STYLE_LINEAR : LOOP_STYLE_LINEAR
                };

                return apiEmoji;
            }
            catch (Exception e)
            {
                Debug.LogError($"[APIEmoji] ParseData failed: {e}");
                // Any parse failure returns a default APIEmoji, with null strings and frames of 1,
                // instead of null.
                return new APIEmoji();
            }
        }
    }
}

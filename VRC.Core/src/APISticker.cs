/*
 * Uploads PNG image bytes to the "file/image" endpoint as a multipart form POST tagged "sticker",
 * and describes the sticker record the server can send back. The two UploadSticker overloads build
 * the same base form of file, tag and maskTag. One also sends animationStyle and reads the reply
 * as an APISticker. The other sends frame settings only for multi-frame images and reads the reply
 * as an ApiFile. Each overload wraps the caller's callbacks in a container: OnSuccess casts the
 * container to its model type, and OnError forwards only the error string.
 */
using BestHTTP;
using BestHTTP.Forms;
using UnityEngine;

namespace VRC.Core
{
	public class APISticker : ApiModel
	{
		/// <summary>
		/// Relative path that both overloads post their form to.
		/// </summary>
		private const string endpoint = "file/image";

		[ApiField(required = false)]
		public string fileId { get; set; }

		[ApiField(required = false)]
		public string imageUrl { get; set; }

		/// <summary>
		/// Stays 1 unless the response sets it; framesOverTime below has the same default.
		/// </summary>
		[ApiField(required = false)]
		public int frames { get; set; } = 1;

		[ApiField(required = false)]
		public int framesOverTime { get; set; } = 1;

		[ApiField(required = false)]
		public string specialEffect { get; set; }

		[ApiField(required = false)]
		public string animationStyle { get; set; }

		[ApiField(required = false)]
		public string maskTag { get; set; }

		[ApiField(required = false)]
		public bool animated { get; set; }

		[ApiField(required = false)]
		public string loopStyle { get; set; }

		[ApiField(required = false)]
		public string assetBundleId { get; set; }

		/// <summary>
		/// Uploads a new sticker to the server
		/// </summary>
		/// <param name="rawTextureData">The PNG-encoded sticker image data</param>
		/// <param name="maskTag">The mask that the sticker will be in the context of</param>
		/// <param name="successCallback">Action executed when successfully uploaded</param>
		/// <param name="errorCallback">Action executed when an error occurs while uploading</param>
		public static void UploadSticker(byte[] rawTextureData, string animationStyle, string maskTag, System.Action<ApiModelContainer<APISticker>> successCallback, System.Action<string> errorCallback)
		{
			// Either callback may be null; each is checked before it is called.
			ApiModelContainer<APISticker> apiModelContainer = new ApiModelContainer<APISticker>
			{
				OnSuccess = delegate (ApiContainer c)
				{
					// The `as` cast hands null to the callback if c is not an
					// ApiModelContainer<APISticker>.
					successCallback?.Invoke(c as ApiModelContainer<APISticker>);
				},
				OnError = delegate (ApiContainer c)
				{
					errorCallback?.Invoke(c.Error);
				}
			};
			HTTPMultiPartForm multipartForm = new HTTPMultiPartForm();
			// The binary part is sent with content type image/png and file name "sticker", so
			// rawTextureData must already be PNG-encoded.
			multipartForm.AddBinaryData("file", rawTextureData, "sticker", "image/png");
			multipartForm.AddField("tag", "sticker");
			multipartForm.AddField("animationStyle", animationStyle);
			multipartForm.AddField("maskTag", maskTag);
			API.SendPostFormRequest(endpoint, apiModelContainer, multipartForm, null, false, UpdateDelegator.JobPriority.ApiMetadata, null);
		}

		/// <summary>
		/// Overload for multi-frame uploads: success yields an ApiFile rather than an APISticker,
		/// and no animationStyle field is sent.
		/// </summary>
		public static void UploadSticker(byte[] rawTextureData, string maskTag, int frames, int fps, string loopStyle, System.Action<ApiModelContainer<ApiFile>> successCallback, System.Action<string> errorCallback)
		{
			ApiModelContainer<ApiFile> apiModelContainer = new ApiModelContainer<ApiFile>
			{
				OnSuccess = delegate (ApiContainer c)
				{
					successCallback?.Invoke(c as ApiModelContainer<ApiFile>);
				},
				OnError = delegate (ApiContainer c)
				{
					errorCallback?.Invoke(c.Error);
				}
			};
			HTTPMultiPartForm multipartForm = new HTTPMultiPartForm();
			multipartForm.AddBinaryData("file", rawTextureData, "sticker", "image/png");
			multipartForm.AddField("tag", "sticker");
			multipartForm.AddField("maskTag", maskTag);
			// With frames at 1 or below, only file, tag and maskTag are sent, and fps and
			// loopStyle are dropped.
			if (frames > 1)
			{
				multipartForm.AddField("frames", $"{frames}");
				// The fps argument goes out under the field name framesOverTime.
				multipartForm.AddField("framesOverTime", $"{fps}");
				multipartForm.AddField("loopStyle", loopStyle);
			}
			API.SendPostFormRequest(endpoint, apiModelContainer, multipartForm, null, false, UpdateDelegator.JobPriority.ApiMetadata, null);
		}
	}
}

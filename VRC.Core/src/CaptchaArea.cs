/*
 * Wraps the API's captcha endpoints as awaitable calls. Each method builds a callback-based
 * container, starts the request and awaits a TaskCompletionSource that the success or error
 * callback resolves, so failures come back as a false result rather than an exception.
 * GenerateCaptcha returns an id and a decoded texture; that id is what SolveCaptcha later sends
 * along with the user's answer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;

namespace VRC.Core
{
    public static class CaptchaArea
    {
        [PublicAPI]
        public static async ValueTask<(bool Success, string Id, Texture2D Image)> GenerateCaptcha()
        {
            var generateCaptchaRequestTaskCompletionSource = new TaskCompletionSource<(bool, string, string)>();
            // The key list names the response fields that the success callback reads from
            // ResponseDictionary.
            ApiDictContainer container = new ApiDictContainer(new string[] { "id", "rawImage" })
            {
                OnSuccess = delegate(ApiContainer reply)
                {
                    IReadOnlyDictionary<string, BestHTTP.JSON.Json.Token> responseData = ((ApiDictContainer)reply).ResponseDictionary;
                    generateCaptchaRequestTaskCompletionSource.TrySetResult((true, (string)responseData["id"], (string)responseData["rawImage"]));
                },
                OnError = delegate(ApiContainer reply)
                {
                    Logger.LogError($"Failed to generate captcha: {reply.Code} - {reply.Error}", "API");
                    generateCaptchaRequestTaskCompletionSource.TrySetResult((false, null, null));
                }
            };
            API.SendGetRequest("captcha/generate", container);
            (bool success, string id, string image) = await generateCaptchaRequestTaskCompletionSource.Task;

            if (!success)
                return (false, null, null);

            // rawImage must be the exact prefix "data:image/png;base64," followed by a single
            // space and then the payload; without that space, imageParts[0] is the whole string
            // and the check fails.
            var imageParts = image.Split(' ');
            if (imageParts[0] != "data:image/png;base64,")
            {
                Logger.LogError("Failed to decode captcha.", "API");
                return (false, null, null);
            }

            // 350x175 is only the initial size; LoadImage replaces it with the PNG's own
            // dimensions.
            var decodedImage = new Texture2D(350, 175, TextureFormat.RGBA32, true);
            // A malformed base64 payload makes FromBase64String throw, and this is reported as
            // failure instead of propagating.
            try
            {
                byte[] decodedImageData = Convert.FromBase64String(imageParts[1]);
                decodedImage.LoadImage(decodedImageData);
            }
            catch
            {
                Logger.LogError("Failed to decode captcha.", "API");
                return (false, null, null);
            }

            return (true, id, decodedImage);
        }
        
        [PublicAPI]
        public static async ValueTask<bool> SolveCaptcha(string id, string solution)
        {
            var solveCaptchaRequestTaskCompletionSource = new TaskCompletionSource<bool>();
            ApiContainer container = new ApiContainer
            {
                OnSuccess = delegate
                {
                    solveCaptchaRequestTaskCompletionSource.TrySetResult(true);
                },
                OnError = delegate(ApiContainer reply)
                {
                    Logger.LogError($"Failed Captcha: {reply.Code} - {reply.Error}", "API");
                    solveCaptchaRequestTaskCompletionSource.TrySetResult(false);
                }
            };
            // The PUT body pairs the captcha id from GenerateCaptcha with the answer; any reply
            // that is not an error counts as solved.
            API.SendPutRequest("captcha/solve", container, new Dictionary<string, BestHTTP.JSON.Json.Token>
            {
                { "captchaId", id },
                { "solution", solution }
            });
            return await solveCaptchaRequestTaskCompletionSource.Task;
        }
    }
}

/*
 * Fetches the platforms a user supports and keeps the latest result in a static property. Fetch
 * sends a GET to users/{userId}/platforms and receives a list of platform strings. Each known
 * string is ORed into a flag set on a new instance, which is then stored as CurrentUserPlatforms
 * and passed to onSuccess. The Supports properties test single flags, and Clear resets both the
 * instance flags and the static value.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace VRC.Core
{
    public class ApiUserPlatforms
    {
        /// <summary>
        /// Starts at the enum's zero value and gains bits only inside Fetch's success handler.
        /// </summary>
        public ApiModel.SupportedPlatforms platforms { get; private set; }

        [PublicAPI]
        public static ApiUserPlatforms CurrentUserPlatforms { get; private set; }

        [PublicAPI]
        public static void Fetch(string userId, Action<ApiUserPlatforms> onSuccess, Action<string> onError)
        {
            var container = new ApiModelContainer<ApiUserPlatformList>
            {
                OnSuccess = (c) =>
                {
                    var userPlatforms = new ApiUserPlatforms();

                    (c as ApiModelContainer<ApiUserPlatformList>).setFromContainer(c);

                    foreach (string platform in ((c as ApiModelContainer<ApiUserPlatformList>).Model as ApiUserPlatformList).platforms)
                    {
                        // The match is exact and case-sensitive, so ["android","ios"] gives
                        // Android|iOS, while "Android" or an unknown string adds nothing.
                        switch (platform)
                        {
                            case "standalonewindows":
                                userPlatforms.platforms |= ApiModel.SupportedPlatforms.StandaloneWindows;
                                break;
                            case "android":
                                userPlatforms.platforms |= ApiModel.SupportedPlatforms.Android;
                                break;
                            case "ios":
                                userPlatforms.platforms |= ApiModel.SupportedPlatforms.iOS;
                                break;
                        }
                    }

                    // Set before the callback runs, so onSuccess already sees the new value.
                    CurrentUserPlatforms = userPlatforms;
                    onSuccess?.Invoke(userPlatforms);
                },
                OnError = (c) =>
                {
                    if (c.Model != null)
                    {
                        int code = c.Code;
                        string error = c.Error;
                        Logger.LogError("Error obtaining user platforms - " + code + " " + error, "API");
                        onError?.Invoke(error);
                    }
                    else
                    {
                        onError?.Invoke("Error obtaining user platforms - {Unknown Reason}");
                    }
                }
            };

            // userId is concatenated unescaped, and a null userId yields "users//platforms".
            API.SendGetRequest("users/" + userId + "/platforms", container);
        }

        /// <summary>
        /// Nulls the shared static even when this instance is not the one stored there.
        /// </summary>
        public void Clear()
        {
            platforms = ApiModel.SupportedPlatforms.None;
            CurrentUserPlatforms = null;
        }

        [PublicAPI]
        public bool SupportsStandaloneWindows => platforms.HasFlag(ApiModel.SupportedPlatforms.StandaloneWindows);
        [PublicAPI]
        public bool SupportsAndroid => platforms.HasFlag(ApiModel.SupportedPlatforms.Android);
        [PublicAPI]
        public bool SupportsiOS => platforms.HasFlag(ApiModel.SupportedPlatforms.iOS);
    }

    public class ApiUserPlatformList : ApiModel
    {
        [ApiField(required = true)]
        public List<string> platforms { get; set; }
    }
}

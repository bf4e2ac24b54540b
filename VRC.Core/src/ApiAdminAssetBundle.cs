/*
 * Client for admin asset bundles under adminassetbundles. Static methods create, fetch, list and
 * delete bundles, and add a per-platform package with a PUT. SendPropertyUpdate pushes the edited
 * fields of a loaded instance. Create, add and get report a reply that does not parse as a bundle
 * through onError, and every error handler forwards the server's message string. A bundle keeps
 * its per-platform files in unityPackages. GetBundleLink picks the entry whose platform matches
 * the string GetPlatformString derives from the running Unity platform.
 */
using System;
using System.Collections.Generic;
using static BestHTTP.JSON.Json;
using UnityEngine;
using BestHTTP.Timings;
using JetBrains.Annotations;
using UpdateDelegator;

namespace VRC.Core
{
    public class ApiAdminAssetBundle : ApiModel
    {
        [ApiField(required = true)]
        public string name { get; set; }

        [ApiField(required = true)]
        public string description { get; set;}

        [ApiField(required = true)]
        public string imageUrl { get; set; }

        [ApiField(required = true)]
        public List<string> tags { get; set;}

        [ApiField(required = false)]
        public int assetVersion { get; set; }

        [ApiField(required = true)]
        public List<ApiAdminAssetBundleFile> unityPackages { get; set;}

        // Retrieve the current platform string which matches the unityPackages 
        public static string GetPlatformString()
        {
            // Delegates to the overload with the platform Unity reports for the running player or
            // editor.
            return GetPlatformString(Application.platform);
        }

        /// <summary>
        /// Maps a Unity platform to the platform string stored on packages. The macOS, Windows and
        /// Linux player and editor values all yield StandaloneWindows. IPhonePlayer, tvOS and
        /// VisionOS yield iOS, and Android yields Android. Anything else logs an error and returns
        /// unknown, which GetBundleLink matches only if a package carries that string.
        /// </summary>
        public static string GetPlatformString(RuntimePlatform platform)
        {
            switch (platform)
            {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.LinuxPlayer:
            case RuntimePlatform.LinuxEditor:
                return "StandaloneWindows";
            case RuntimePlatform.IPhonePlayer:
            case RuntimePlatform.tvOS:
            case RuntimePlatform.VisionOS:
                return "iOS";
            case RuntimePlatform.Android:
                return "Android";
            default:
                Debug.LogError("Unknown platform: " + platform);
                return "unknown";
            }
        }
        
        /// <summary>
        /// Returns the first package whose platform equals the current platform string, ignoring
        /// case. For example, on an OSXPlayer a package tagged standalonewindows is chosen. Returns
        /// null when none matches. unityPackages must be non-null, since foreach over null throws.
        /// </summary>
        public ApiAdminAssetBundleFile GetBundleLink()
        {
            string currentPlatformString = GetPlatformString();
            
            foreach ( ApiAdminAssetBundleFile package in unityPackages ) {
                if ( String.Equals(package.platform, currentPlatformString, StringComparison.CurrentCultureIgnoreCase) ) {
                    return package;
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// POSTs a new bundle. The string values are assigned as tokens directly, while the tag
        /// list goes through Token.FromObject.
        /// </summary>
        public static void CreateAdminAssetBundle(string name, string description, string imageUrl, string assetType,
            List<string> tags,
            Action<ApiAdminAssetBundle> onSuccess, Action<string> onError)
        {
            string url = $"adminassetbundles";

            var body = new Dictionary<string, Token>()
            {
                ["name"] = name,
                ["description"] = description,
                ["tags"] = Token.FromObject(tags),
                ["imageUrl"] = imageUrl,
                ["assetType"] = assetType
            };

            var container = new ApiModelContainer<ApiAdminAssetBundle>
            {
                OnSuccess = c =>
                {
                    // A successful reply that did not parse into this model type is reported
                    // through onError instead, so onSuccess never receives null.
                    if (c.Model is ApiAdminAssetBundle model)
                    {
                        onSuccess?.Invoke(model);
                    }
                    else
                    {
                        onError?.Invoke("Failed to parse response");
                    }
                },
                OnError = (c) =>
                {
                    onError?.Invoke(c.Error);
                }
            };
            
            API.SendPostRequest(url, container, body, null, false, 2, JobPriority.Normal, null);
        }

        /// <summary>
        /// PUTs one package onto the bundle with the given id. The reply is parsed as the updated
        /// bundle and handed to onSuccess.
        /// </summary>
        public static void AddPackageToBundle( string id, string assetUrl, string unityVersion, int version, string platform, Action<ApiAdminAssetBundle> onSuccess, Action<string> onError)
        {
            string url = $"adminassetbundles/{id}";

            var body = new Dictionary<string, Token>()
            {
                ["assetUrl"] = assetUrl,
                ["unityVersion"] = unityVersion,
                ["version"] = version,
                ["platform"] = platform
            };

            var container = new ApiModelContainer<ApiAdminAssetBundle>
            {
                OnSuccess = c =>
                {
                    if (c.Model is ApiAdminAssetBundle model)
                    {
                        onSuccess?.Invoke(model);
                    }
                    else
                    {
                        onError?.Invoke("Failed to parse response");
                    }
                },
                OnError = (c) =>
                {
                    onError?.Invoke(c.Error);
                }
            };
            
            API.SendPutRequest(url, container, body, null, false, JobPriority.Normal, 60, null);
        }
        
        /// <summary>
        /// Fetches one bundle by id with no query, applying the same model-type check as the create
        /// path.
        /// </summary>
        public static void GetAdminAssetBundle(string id, Action<ApiAdminAssetBundle> onSuccess, Action<string> onError)
        {
            string url = $"adminassetbundles/{id}";
            
            var container = new ApiModelContainer<ApiAdminAssetBundle>
            {
                OnSuccess = c =>
                {
                    if (c.Model is ApiAdminAssetBundle model)
                    {
                        onSuccess?.Invoke(model);
                    }
                    else
                    {
                        onError?.Invoke("Failed to parse response");
                    }
                },
                OnError = (c) =>
                {
                    onError?.Invoke(c.Error);
                }
            };
            
            API.SendGetRequest(url, container, null, false, 0f, null, false, JobPriority.Normal, null);
        }

        /// <summary>
        /// Lists bundles one page at a time: count is sent as n and offset as offset. For example,
        /// count 20 with offset 40 asks for the third page of 20. Results come from the list
        /// container's ResponseModels.
        /// </summary>
        public static void GetAllAdminAssetBundles(int count, int offset,  string name = null, List<string> tags = null, string authorId = null, Action<IEnumerable<ApiAdminAssetBundle>> onSuccess = null, Action<string> onError = null)        
        {

            var url = $"adminassetbundles";

            var container = new ApiModelListContainer<ApiAdminAssetBundle>
            {
                OnSuccess = c =>
                {
                    onSuccess?.Invoke(((ApiModelListContainer<ApiAdminAssetBundle>) c).ResponseModels);
                },
                OnError = (c) =>
                {
                    onError?.Invoke(c.Error);
                }
            };
            
            Dictionary<string, Token> query = new Dictionary<string, Token>()
            {
                ["n"] = count,
                ["offset"] = offset
            };
            
            // Optional filters are added only when set. An empty string or an empty tag list is
            // treated like null and sends no filter.
            if ( !string.IsNullOrEmpty( name) ) {
                query["name"] = name;
            }
            
            if ( !string.IsNullOrEmpty(authorId) ) {
                query["authorId"] = authorId;
            }
            
            if ( tags != null && tags.Count > 0) {
                query["tags"] = Token.FromObject(tags);
            }
                
            API.SendGetRequest(url, container, query, false, 0f, null, false, JobPriority.Normal, null);
        }
        
        /// <summary>
        /// Deletes by id. The response body is not passed on, so onSuccess takes no arguments.
        /// </summary>
        public static void RequestDeleteBundle(string id, Action onSuccess, Action<string> onError)
        {
            
            var url = $"adminassetbundles/{id}";

            var container = new ApiModelContainer<ApiAdminAssetBundle>
            {
                OnSuccess = c =>
                {
                    onSuccess?.Invoke();
                },
                OnError = (c) =>
                {
                    onError?.Invoke(c.Error);
                }
            };
            
            API.SendDeleteRequest(url, container, null, null, false, JobPriority.Normal, null);
        }
        
        /// <summary>
        /// Sends only the editable fields that are set, using the id from the base model.
        /// assetVersion and unityPackages are never included, so packages change only through
        /// AddPackageToBundle.
        /// </summary>
        public void SendPropertyUpdate(Action onSuccess, Action<string> onError)
        {
            string url = $"adminassetbundles/{id}";

            var body = new Dictionary<string, Token>();

            if (!string.IsNullOrEmpty(name))
            {
                body["name"] = name;
            }

            if (!string.IsNullOrEmpty(description))
            {
                body["description"] = description;
            }

            // Unlike the string fields, tags is sent whenever the list is non-null. An empty list
            // is therefore sent too, whereas the listing query would skip it.
            if (tags != null)
            {
                body["tags"] = Token.FromObject(tags);
            }

            if (!string.IsNullOrEmpty(imageUrl))
            {
                body["imageUrl"] = imageUrl;
            }

            var container = new ApiModelContainer<ApiAdminAssetBundle>
            {
                OnSuccess = c =>
                {
                    onSuccess?.Invoke();
                },
                OnError = (c) =>
                {
                    onError?.Invoke(c.Error);
                }
            };
            
            API.SendPutRequest(url, container, body, null, false, JobPriority.Normal, 60, null);
        }
    }
}

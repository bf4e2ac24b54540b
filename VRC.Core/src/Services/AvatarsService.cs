/*
 * Builds query-parameter dictionaries for avatar and avatar-style requests and sends them as GET
 * requests through API.SendRequest or API.Fetch. Each method creates a UniTaskCompletionSource,
 * hands callbacks to the request that complete it, and returns its task at once, so callers await
 * the network round trip. A success callback checks that the response has the expected container
 * type before reading models from it; any other type, or an error callback, faults the task with
 * an Exception. GetStyles also stores each fetched style in ApiCache before completing.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using static BestHTTP.JSON.Json;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;

namespace VRC.Core.Services
{
    [PublicAPI]
    public sealed class AvatarsService : IAvatarsService
    {
        /// <summary>
        /// Builds the avatar search query from the filter arguments. Only filters that are set add
        /// a key, except n, offset, releaseStatus and metadata, which are always present. Keys are
        /// added with TryAdd, so a key that is already in the dictionary keeps its first value,
        /// whether it came from the initial n/offset entries or from the base-parameter copy.
        /// </summary>
        public UniTask<IAvatarsService.GetAvatarsResult> GetAvatars(
            bool featured = false,
            ApiContentModel<ApiAvatar>.ReleaseStatus relStatus = ApiContentModel<ApiAvatar>.ReleaseStatus.All,
            string search = null,
            int number = 10,
            int offset = 0,
            ApiContentModel<ApiAvatar>.SortHeading heading = ApiContentModel<ApiAvatar>.SortHeading.None,
            ApiContentModel<ApiAvatar>.SortOrder order = ApiContentModel<ApiAvatar>.SortOrder.Descending,
            string includePlatforms = null,
            string excludePlatforms = null,
            string[] tags = null,
            bool compatibleVersionsOnly = true,
            string user = null,
            string marketplace = null,
            string[] styleIds = null,
            ApiContentModel<ApiAvatar>.PerformanceRank? performanceRankAtLeast = default,
            ApiContentModel<ApiAvatar>.PerformanceRank? performanceRank = default,
            IReadOnlyDictionary<string, Token> baseParameters = null,
            bool metadata = false)
        {
            // The task stays pending after this method returns until one of the container
            // callbacks below sets its result or exception.
            var tcs = new UniTaskCompletionSource<IAvatarsService.GetAvatarsResult>();
            var parameters = new Dictionary<string, Token>
            {
                {
                    "n",
                    number
                },
                {
                    "offset",
                    offset
                }
            };
            
            // The base parameters are copied before any argument-derived key, so under TryAdd any
            // base entry wins over the matching argument for the same key.
            if (baseParameters != null)
            {
                baseParameters.CopyQueryParametersTo(parameters);
            }

            // The status is sent as its lower-cased enum name, for example All becomes "all".
            parameters.TryAdd("releaseStatus", relStatus.ToString().ToLower());

            if (featured)
                parameters.TryAdd("featured", "true");
            if (search != null)
                parameters.TryAdd("search", search);

            // None sends no sort key. ListingDate is sent as the camel-case "listingDate", and
            // every other heading as its lower-cased name.
            if (heading != ApiContentModel<ApiAvatar>.SortHeading.None)
            {
                if (heading == ApiContentModel<ApiAvatar>.SortHeading.ListingDate)
                    parameters.TryAdd("sort", "listingDate");
                else
                    parameters.TryAdd("sort", heading.ToString().ToLower());
            }

            // Only Ascending and Descending produce an order key; any other value leaves the
            // server default in place.
            if (order == ApiContentModel<ApiAvatar>.SortOrder.Ascending)
                parameters.TryAdd("order", "ascending");
            else if (order == ApiContentModel<ApiAvatar>.SortOrder.Descending)
                parameters.TryAdd("order", "descending");

            // The tag array is sent as one comma-joined value, for example {"a", "b"} becomes
            // "a,b". A null or empty array adds nothing.
            if (tags is { Length: > 0 })
                parameters.TryAdd("tag", string.Join(",", tags));

            if (marketplace != null)
                parameters.TryAdd("marketplace", marketplace);

            // Performance ranks are sent as their enum names without lower-casing, unlike the
            // status and sort values.
            if (performanceRankAtLeast != null)
                parameters.TryAdd("performanceAtLeast", performanceRankAtLeast.Value.ToString());
            if (performanceRank != null)
                parameters.TryAdd("performance", performanceRank.Value.ToString());
            
            // Style ids use the same comma-joined form as tags, and a null or empty array is
            // skipped.
            if (styleIds != null && styleIds.Length > 0)
                parameters.TryAdd("style", string.Join(",", styleIds));
            
            // The compatibility window takes its upper bounds from VERSION and its lower bounds
            // from MIN_LOADABLE_VERSION, for both the Unity version and the asset version.
            if (compatibleVersionsOnly)
            {
                parameters.TryAdd("maxUnityVersion", ApiContentModel<ApiAvatar>.VERSION.UnityVersion);
                parameters.TryAdd("minUnityVersion", ApiContentModel<ApiAvatar>.MIN_LOADABLE_VERSION.UnityVersion);
                parameters.TryAdd("maxAssetVersion", ApiContentModel<ApiAvatar>.VERSION.ApiVersion);
                parameters.TryAdd("minAssetVersion", ApiContentModel<ApiAvatar>.MIN_LOADABLE_VERSION.ApiVersion);
            }
            
            if (includePlatforms != null || excludePlatforms != null)
            {
                if (includePlatforms != null)
                    parameters.TryAdd("platform", includePlatforms);
                if (excludePlatforms != null)
                    parameters.TryAdd("noplatform", excludePlatforms);
            }

            if (user != null)
                parameters.TryAdd("userId", user);

            // Metadata is always sent, so a false value is passed explicitly rather than omitted.
            parameters.TryAdd("metadata", metadata);

            // The success callback copies the models, the total count and the validation flag into
            // the result.
            var container = new ApiModelListContainer<ApiAvatar>
            {
                OnSuccess = c =>
                {
                    if (c is ApiModelListContainer<ApiAvatar> models)
                    {
                        var result = new IAvatarsService.GetAvatarsResult
                        {
                            Avatars = models.ResponseModels,
                            Total = models.TotalCount,
                            PassedValidation = c.PassedValidation
                        };
                        // TrySetResult and TrySetException ignore a second completion, so a late
                        // callback cannot throw once the task is already settled.
                        tcs.TrySetResult(result);
                    }
                    else
                        tcs.TrySetException(new Exception("Response was not a list"));
                },
                OnError = c => { tcs.TrySetException(new Exception(c.Error)); }
            };

            API.SendRequest("avatars",
                HTTPMethods.Get,
                container,
                parameters);

            return tcs.Task;
        }

        /// <summary>
        /// Builds a narrower query than GetAvatars and sends it to the favorites endpoint. It
        /// accepts no base parameters, marketplace, style, performance or metadata filters. Because
        /// the dictionary starts empty apart from its three fixed keys and each later key is added
        /// at most once, plain Add cannot hit a duplicate key here.
        /// </summary>
        public UniTask<IAvatarsService.GetAvatarsResult> GetFavoriteAvatars(
            bool featured = false,
            ApiContentModel<ApiAvatar>.ReleaseStatus relStatus = ApiContentModel<ApiAvatar>.ReleaseStatus.All,
            string search = null,
            int number = 10,
            int offset = 0,
            ApiContentModel<ApiAvatar>.SortHeading heading = ApiContentModel<ApiAvatar>.SortHeading.None,
            ApiContentModel<ApiAvatar>.SortOrder order = ApiContentModel<ApiAvatar>.SortOrder.Descending,
            string includePlatforms = null,
            string excludePlatforms = null,
            string[] tags = null,
            bool compatibleVersionsOnly = true,
            string user = null)
        {
            var tcs = new UniTaskCompletionSource<IAvatarsService.GetAvatarsResult>();
            var parameters = new Dictionary<string, Token>
            {
                {
                    "releaseStatus",
                    relStatus.ToString().ToLower()
                },
                {
                    "n",
                    number
                },
                {
                    "offset",
                    offset
                }
            };
            if (featured)
                parameters.Add("featured", "true");
            if (search != null)
                parameters.Add("search", search);

            // Every heading is sent as its lower-cased name, except ListingDate, which is sent as
            // the camel-case "listingDate".
            if (heading != ApiContentModel<ApiAvatar>.SortHeading.None)
                parameters.Add("sort", heading == ApiContentModel<ApiAvatar>.SortHeading.ListingDate ? "listingDate" : heading.ToString().ToLower());

            if (order == ApiContentModel<ApiAvatar>.SortOrder.Ascending)
                parameters.Add("order", "ascending");
            else if (order == ApiContentModel<ApiAvatar>.SortOrder.Descending)
                parameters.Add("order", "descending");
            if (compatibleVersionsOnly)
            {
                parameters.Add("maxUnityVersion", ApiContentModel<ApiAvatar>.VERSION.UnityVersion);
                parameters.Add("minUnityVersion", ApiContentModel<ApiAvatar>.MIN_LOADABLE_VERSION.UnityVersion);
                parameters.Add("maxAssetVersion", ApiContentModel<ApiAvatar>.VERSION.ApiVersion);
                parameters.Add("minAssetVersion", ApiContentModel<ApiAvatar>.MIN_LOADABLE_VERSION.ApiVersion);
            }

            if (includePlatforms != null || excludePlatforms != null)
            {
                if (includePlatforms != null)
                    parameters.Add("platform", includePlatforms);
                if (excludePlatforms != null)
                    parameters.Add("noplatform", excludePlatforms);
            }

            // Only null is skipped, so an empty array still sends tag as an empty string, unlike
            // GetAvatars.
            if (tags != null)
                parameters.Add("tag", string.Join(",", tags));
            if (user != null)
                parameters.Add("userId", user);

            var container = new ApiModelListContainer<ApiAvatar>
            {
                OnSuccess = c =>
                {
                    if (c is ApiModelListContainer<ApiAvatar> models)
                    {
                        var result = new IAvatarsService.GetAvatarsResult
                        {
                            Avatars = models.ResponseModels,
                            Total = models.TotalCount,
                            PassedValidation = c.PassedValidation
                        };
                        tcs.TrySetResult(result);
                    }
                    else
                        tcs.TrySetException(new Exception("Response was not a list"));
                },
                OnError = c => { tcs.TrySetException(new Exception(c.Error)); }
            };

            API.SendRequest("avatars/favorites",
                HTTPMethods.Get,
                container,
                parameters);

            return tcs.Task;
        }

        /// <summary>
        /// Requests licensed avatars with paging only. The result sets Avatars and PassedValidation
        /// but not Total, so Total keeps its default value.
        /// </summary>
        public UniTask<IAvatarsService.GetAvatarsResult> GetLicensedAvatars(int number = 10, int offset = 0)
        {
            var parameters = new Dictionary<string, Token>
            {
                {
                    "n", number
                },
                {
                    "offset",
                    offset
                }
            };
            var tcs = new UniTaskCompletionSource<IAvatarsService.GetAvatarsResult>();
            var container = new ApiModelListContainer<ApiAvatar>
            {
                OnSuccess = c =>
                {
                    if (c is ApiModelListContainer<ApiAvatar> models)
                    {
                        var result = new IAvatarsService.GetAvatarsResult
                        {
                            Avatars = models.ResponseModels,
                            PassedValidation = c.PassedValidation
                        };
                        tcs.TrySetResult(result);
                    }
                    else
                        tcs.TrySetException(new Exception("Response was not a list"));
                },
                OnError = c => { tcs.TrySetException(new Exception(c.Error)); }
            };

            API.SendRequest("avatars/licensed",
                HTTPMethods.Get,
                container,
                parameters);
            return tcs.Task;
        }
        
        /// <summary>
        /// Fetches one style by id through API.Fetch instead of a list request. The model is
        /// converted with as, so the task completes with null if the container holds a model of
        /// another type.
        /// </summary>
        public UniTask<ApiAvatarStyle> GetStyle(string id)
        {
            var tcs = new UniTaskCompletionSource<ApiAvatarStyle>();

            API.Fetch<ApiAvatarStyle>(
                id,
                c =>
                {
                    if (c is ApiModelContainer<ApiAvatarStyle> styleContainer)
                        tcs.TrySetResult(styleContainer.Model as ApiAvatarStyle);
                    else
                        tcs.TrySetException(new Exception("Response was not a list"));
                },
                c => { tcs.TrySetException(new Exception(c.Error)); });

            return tcs.Task;
        }

        /// <summary>
        /// Lists every avatar style with no query parameters.
        /// </summary>
        public UniTask<IReadOnlyList<ApiAvatarStyle>> GetStyles()
        {
            var tcs = new UniTaskCompletionSource<IReadOnlyList<ApiAvatarStyle>>();
            
            var container = new ApiModelListContainer<ApiAvatarStyle>
            {
                OnSuccess = c =>
                {
                    if (c is ApiModelListContainer<ApiAvatarStyle> models)
                    {
                        // Each style is saved in ApiCache under its id before the task completes,
                        // so code that resumes after awaiting can already read the styles from the
                        // cache.
                        for (int i = 0; i < models.ResponseModels.Count; i++)
                        {
                            var model = models.ResponseModels[i];
                            ApiCache.Save(model.id, model);
                        }
                        
                        tcs.TrySetResult(models.ResponseModels);
                    }
                    else
                    {
                        tcs.TrySetException(new Exception("Response was not a list of styles"));
                    }
                },
                OnError = c =>
                {
                    tcs.TrySetException(new Exception(c.Error));
                }
            };
            
            API.SendRequest("avatarStyles",
                HTTPMethods.Get,
                container,
                default);
            
            return tcs.Task;
        }
    }
}

/*
 * Models content entries fetched from the infoPush endpoint, together with the nested payload
 * types they carry. FetchList turns include and require tag sets into comma-joined query
 * parameters. It then issues a GET with a 180-second cache time and passes the parsed list, or the
 * error string, to the caller's callbacks. Each entry's data payload can hold content lists,
 * search and query settings, articles, marketplace categories and a promotion. A promotion's popup
 * recipes are built from pages of content blocks and buttons. Saving is refused: Save throws,
 * while GetLifeSpan reports the same 180 seconds used for the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP.JSON.LitJson;
using static BestHTTP.JSON.Json;
using BestHTTP;
using UnityEngine;

namespace VRC.Core
{
    [Serializable]
    public class ApiInfoPushSystem : ApiModel
    {
        /// <summary>
        /// 60 * 3 evaluates to 180. The same value is the model's lifespan and the cache time
        /// passed with the GET request, so changing it changes both.
        /// </summary>
        public const float CacheTime = 60 * 3;

        /// <summary>
        /// Used both as the base endpoint in the constructor and as the path of the list request.
        /// </summary>
        protected const string ENDPOINT = "infoPush";

        [ApiField]
        public bool isEnabled { get; set; }
        [ApiField]
        public string releaseStatus { get; set; }
        [ApiField]
        public List<string> tags { get; set; }
        /// <summary>
        /// Optional, unlike tags above, which is tagged without required = false.
        /// </summary>
        [ApiField(required = false)]
        public List<string> requireClientTags { get; set; }
        [ApiField]
        public int priority { get; set; }
        [ApiField(required = false)]
        public DateTime startDate { get; set; }
        [ApiField(required = false)]
        public DateTime endDate { get; set; }
        [ApiField(required = false)]
        public DateTime createdAt { get; set; }
        [ApiField(required = false)]
        public DateTime updatedAt { get; set; }
        [ApiField(required = false)]
        public string hash { get; set; }
        [ApiField(required = false)]
        public string originalManifestId { get; set; }
        /// <summary>
        /// data is tagged without required = false; its type and all nested payload types are
        /// declared below.
        /// </summary>
        [ApiField]
        public Data data { get; set; }

        public ApiInfoPushSystem() : base(ENDPOINT)
        {
        }
        /// <summary>
        /// Returns CacheTime, which is the same 180 seconds FetchList passes to the GET request.
        /// </summary>
        public override float GetLifeSpan() { return CacheTime; }

        /// <summary>
        /// Either tag argument may be null or empty, and then its query entry is left out. Each
        /// non-empty set is sent as one comma-separated string, so include tags a and b become
        /// include=a,b. Either callback may be null.
        /// </summary>
        public static void FetchList(IEnumerable<string> includeTags, IEnumerable<string> requireTags, Action<IEnumerable<ApiInfoPushSystem>> successCallback, Action<string> errorCallback)
        {
            var container = new ApiModelListContainer<ApiInfoPushSystem>
            {
                OnSuccess = delegate (ApiContainer c)
                {
                    // With no success callback there is nothing to deliver, so the response is
                    // ignored before any cast.
                    if (successCallback == null)
                    {
                        return;
                    }
                    // The null-conditional cast gives null if the container is not the list type.
                    // The ?? below turns either that or null ResponseModels into an empty
                    // sequence, so the callback never receives null.
                    IEnumerable<ApiInfoPushSystem> models = (c as ApiModelListContainer<ApiInfoPushSystem>)?.ResponseModels;
                    successCallback(models ?? Enumerable.Empty<ApiInfoPushSystem>());
                },
                OnError = delegate (ApiContainer c)
                {
                    // Logged before the callback runs, so the failure is recorded even when
                    // errorCallback is null.
                    Debug.LogError("Could not fetch IPS's with error - " + c.Error);
                    errorCallback?.Invoke(c.Error);
                }
            };

            var queryParams = new Dictionary<string, Token>();
            // Any() keeps an empty sequence from producing an empty include entry; string.Join
            // then enumerates the sequence a second time.
            if (includeTags != null && includeTags.Any())
            {
                queryParams["include"] = string.Join(",", includeTags);
            }
            if (requireTags != null && requireTags.Any())
            {
                queryParams["require"] = string.Join(",", requireTags);
            }
            // This check runs after include was set, so a require set containing
            // weldaria-store-banner overwrites any include value with an empty string. Example:
            // include [a, b] with require [weldaria-store-banner] leaves include as an empty
            // string and require=weldaria-store-banner.
            if (requireTags != null && requireTags.Contains("weldaria-store-banner"))
            {
                queryParams["include"] = string.Empty;
            }

            // The query dictionary may be empty when neither tag set was given. CacheTime is
            // passed along with the request.
            API.SendGetRequest(ENDPOINT, container, queryParams, false, CacheTime);
        }

        /// <summary>
        /// Any call throws, whatever callbacks are passed, so neither onSuccess nor onFailure is
        /// ever invoked.
        /// </summary>
        public override void Save(Action<ApiContainer> onSuccess = null, Action<ApiContainer> onFailure = null)
        {
            throw new Exception("ApiInfoPushSystem.Save not supported");
        }

        [Serializable]
        public class Data : ApiModel
        {
            [ApiField(required = false)]
            public ApiLocalizableString name { get; set; }
            [ApiField(required = false)]
            public ApiLocalizableString shortName { get; set; }
            [ApiField(required = false)]
            public string template { get; set; }
            [ApiField(required = false)]
            public string thumbnailImageUrl { get; set; }
            [ApiField(required = false)]
            public string imageUrl { get; set; }
            [ApiField(required = false)]
            public string iconImageUrl { get; set; }
            [ApiField(required = false)]
            public ApiLocalizableString description { get; set; }
            [ApiField(required = false)]
            public ApiLocalizableString tooltipDescription { get; set; }
            [ApiField(required = false)]
            public ApiLocalizableString taglineText { get; set; }
            [ApiField(required = false)]
            public string version { get; set; }
            [ApiField(required = false)]
            public bool isNew { get; set; }
            [ApiField(required = false)]
            public ApiBindingCommandReference onPressed { get; set; }
            [ApiField(required = false)]
            public string disclaimerText { get; set; }
            [ApiField(required = false)]
            public string worldTag { get; set; }
            [ApiField(required = false)]
            public ContentList contentList { get; set; }
            [ApiField(required = false)]
            public List<Domain> domainList { get; set; }
            [ApiField(required = false)]
            public SearchParams search { get; set; }
            [ApiField(required = false)]
            public IPSQuery ipsQuery { get; set; }
            [ApiField(required = false)]
            public Article article { get; set; }






            /// <summary>
            /// Every Data instance starts with the same id, its type's full name, not a per-entry
            /// value. ContentList and SearchParams do the same, while the other nested constructors
            /// do not assign id.
            /// </summary>
            public Data() { id = GetType().FullName;  }

            [ApiField(required = false)]
            public List<MarketplaceCategoryData> categories { get; set; }          
            [ApiField(required = false)]
            public string experimentKey { get; set; }

            
            [ApiField(required = false)]
            public string segment { get; set; }
            [ApiField(required = false)]
            public Promotion promotion { get; set; }
            [ApiField(required = false)]
            public string featuredAvatarCategoryId { get; set; }

            [Serializable]
            public class ContentList : ApiModel
            {
                [ApiField(required = false)]
                public ApiLocalizableString name { get; set; }
                [ApiField(required = false)]
                public ApiLocalizableString shortName { get; set; }
                [ApiField(required = false)]
                public string sortHeading { get; set; }
                [ApiField(required = false)]
                public string sortOwnership { get; set; }
                [ApiField(required = false)]
                public string sortOrder { get; set; }
                [ApiField(required = false)]
                public string platform { get; set; }
                /// <summary>
                /// Nullable, so an absent value stays null instead of collapsing to false.
                /// </summary>
                [ApiField(required = false)]
                public bool? avatarSpecific { get; set; }
                [ApiField(required = false)]
                public string tag { get; set; }
                [ApiField(required = false)]
                public string type { get; set; }
                [ApiField(required = false)]
                public string bannersTag { get; set; }
                [ApiField(required = false)]
                public string marketplace { get; set; }
                

                /// <summary>
                /// Not tagged with ApiField; it is set only by WriteField when a field named params
                /// arrives.
                /// </summary>
                public IReadOnlyDictionary<string, Token> queryParams { get; set; }

                /// <summary>
                /// The field named params has no matching property. Its token's object form is
                /// stored in queryParams, and the method returns true without calling the base
                /// implementation. Every other field name goes to base.WriteField unchanged.
                /// </summary>
                protected override bool WriteField(string fieldName, Token data)
                {
                    if (fieldName == "params")
                    {
                        queryParams = data.TryGetObject();
                        return true;
                    }

                    return base.WriteField(fieldName, data);
                }

                public ContentList() { id = GetType().FullName; }
            }

            [Serializable]
            public class Domain : ApiModel
            {
                [ApiField(required = false)]
                public string domain { get; set; }

                public Domain() { }
            }

            [Serializable]
            public class SearchParams : ApiModel
            {
                [ApiField(required = false)]
                public string searchQuery { get; set; }
                [ApiField(required = false)]
                public string searchTags { get; set; }
                [ApiField(required = false)]
                public string searchContent { get; set; }
                [ApiField(required = false)]
                public string searchInFields { get; set; }
                [ApiField(required = false)]
                public string sortBy { get; set; }

                public SearchParams() { id = GetType().FullName; }
            }

            [Serializable]
            public class IPSQuery : ApiModel
            {
                [ApiField(required = false)]
                public string require { get; set; }
                [ApiField(required = false)]
                public string include { get; set; }

                public IPSQuery() { }
            }
            [Serializable]
            public class Article : ApiModel
            {
                [ApiField(required = false)]
                public List<ArticleContent> content { get; set; }
                [ApiField(required = false)]
                public List<string> sectionLinks { get; set; }
                [ApiField(required = false)]
                public List<ApiBindingCommandReference> embeddedLinkData { get; set; }
                [ApiField(required = false)]
                public List<ApiBindingCommandReference> moreInfoLinks { get; set; }
                public Article() { }

                [Serializable]
                public class ArticleContent : ApiModel
                {
                    [ApiField(required = false)]
                    public string title { get; set; }
                    [ApiField(required = false)]
                    public string text { get; set; } // support text tags
                    [ApiField(required = false)]
                    public string imageUrl { get; set; }
                    [ApiField(required = false)]
                    public string videoUrl { get; set; }
                    [ApiField(required = false)]
                    public ApiBindingCommandReference onPressed { get; set; }

                    public ArticleContent() { }
                }
            }

            [Serializable]
            public class MarketplaceCategoryData : ApiModel
            {
                [ApiField(required = false)]
                public ApiLocalizableString name { get; set; }
                [ApiField(required = false)]
                public string type { get; set; }
                [ApiField(required = false)]
                public int maxCells { get; set; }
                [ApiField(required = false)]
                public List<string> ids { get; set; }
                [ApiField(required = false)]
                public ContentList contentList { get; set; }
                /// <summary>
                /// Initialized to true, so it stays true unless a value is written into the field.
                /// </summary>
                [ApiField(required = false)]
                public bool shuffle { get; set; } = true;

                public MarketplaceCategoryData() { }
            }
        }

        [Serializable]
        public class Promotion : ApiModel
        {
            [ApiField(required = false)]
            public string type { get; set; }
            [ApiField(required = false)]
            public string imageUrl { get; set; }
            [ApiField(required = false)]
            public int position { get; set; }
            [ApiField(required = false)]
            public int displayDelay { get; set; }
            [ApiField(required = false)]
            public int impressions { get; set; }
            /// <summary>
            /// Starts at 24 and keeps that value unless the field is written.
            /// </summary>
            [ApiField(required = false)]
            public int hoursBetweenImpressions { get; set; } = 24;
            [ApiField(required = false)]
            public string fallback { get; set; }
            [ApiField(required = false)]
            public int fallbackPosition { get; set; }
            [ApiField(required = false)]
            public string popupId { get; set; }
            [ApiField(required = false)]
            public ApiBindingCommandReference onPressed { get; set; }
            [ApiField(required = false)]
            public ApiBindingCommandReference popupCommand { get; set; }
            /// <summary>
            /// Each recipe holds a list of pages, and each page is an ApiPopupBuilderData, so a
            /// promotion can carry several multi-page popups.
            /// </summary>
            [ApiField(required = false)]
            public List<ApiPopupBuilderRecipe> recipes { get; set; }
            [ApiField(required = false)]
            public ApiPromotionNotification notification { get; set; }
        }
        [Serializable]
        public class ApiPromotionNotification : ApiModel
        {
            [ApiField(required = false)]
            public string title { get; set; }
            [ApiField(required = false)]
            public string body { get; set; }
            [ApiField(required = false)]
            public string imageUrl { get; set; }
            [ApiField(required = false)]
            public string command { get; set; }
            [ApiField(required = false)]
            public string parameter { get; set; }
        }

        [Serializable]
        public class ApiPopupBuilderRecipe : ApiModel
        {
            [ApiField(required = false)]
            public List<ApiPopupBuilderData> pages { get; set; }
        }

        [Serializable]
        public class ApiPopupBuilderData : ApiModel
        {
            [ApiField(required = false)]
            public string key { get; set; }
            [ApiField(required = false)]
            public ApiLocalizableString title { get; set; }
            [ApiField(required = false)]
            public List<ContentBlock> content { get; set; }
            [ApiField(required = false)]
            public float spacing { get; set; } = 10f; // Padding between each existing element

            [Serializable]
            public class ContentBlock : ApiModel
            {
                [ApiField(required = false)]
                public string type { get; set; } // Controls how this content block will be rendered
                [ApiField(required = false)]
                public ApiLocalizableString value { get; set; } // Text to display
                [ApiField(required = false)]
                public string capturedValue { get; set; } // Value resolved that this popup captures
                [ApiField(required = false)]
                public string textAlignment { get; set; }
                [ApiField(required = false)]
                public int fontSize { get; set; }
                /// <summary>
                /// Starts as true, so wrapping stays on unless the field is written.
                /// </summary>
                [ApiField(required = false)]
                public bool allowTextWrapping { get; set; } = true;
                /// <summary>
                /// A two-level structure: each inner list is its own sequence of localizable
                /// strings.
                /// </summary>
                [ApiField(required = false)]
                public List<List<ApiLocalizableString>> points { get; set; }
                [ApiField(required = false)]
                public string imageUrl { get; set; }
                [ApiField(required = false)]
                public string aspectMode { get; set; }
                [ApiField(required = false)]
                public int height { get; set; } // Height of the spacer
                [ApiField(required = false)]
                public int imageSize { get; set; } // Amount of space to occupy on the horizontal axis where 1200 is the maximum
                [ApiField(required = false)]
                public List<PopupButtonData> buttons { get; set; } // For buttons, button panel type
                [ApiField(required = false)]
                public string capture { get; set; } // Key to capture value, stored in capturedValue
                [ApiField(required = false)]
                public RequiredValue requiredFormat { get; set; } // see here below
            }

            [Serializable]
            public class PopupButtonData : ApiModel
            {
                [ApiField(required = false)]
                public ApiLocalizableString text { get; set; }
                [ApiField(required = false)]
                public Dictionary<string, string> capture { get; set; }
                [ApiField(required = false)]
                public List<RequiredValue> requiredCaptures { get; set; } // Structured array of values that are required
                [ApiField(required = false)]
                public bool completePromotionOnPress { get; set; } // Promotions hide on click
                [ApiField(required = false)]
                public string analyticsEventTag { get; set; } // A tag to apply in analytics to capture press 
                [ApiField(required = false)]
                public ApiBindingCommandReference onPressed { get; set; } // Command to run when pressed
            }

            [Serializable]
            public class RequiredValue : ApiModel
            {
                [ApiField(required = false)]
                public string value { get; set; } // Key of captured value
                [ApiField(required = false)]
                public ApiLocalizableString error { get; set; } // Message to show when missing
            }
        }
    }
}

/*
 * Represents a named favorites group of one content type owned by a user, and keeps a local copy
 * of its entries. The group record itself is read and written through the base model, at an
 * endpoint built from type, name and ownerId. Its entries are loaded page by page from the shared
 * favorites endpoint by FetchMembers and changed by Add and RemoveFavorite. ReadField and
 * WriteField convert type and visibility to and from API strings. SetNameAndPrivacy changes local
 * state before the PUT and restores it if the PUT fails.
 */
using System;
using System.Collections.Generic;
using static BestHTTP.JSON.Json;
using BestHTTP;

namespace VRC.Core
{
    public class FavoriteListModel : ApiModel
    {
        /// <summary>
        /// Display names longer than this are cut to their first 24 characters by
        /// TruncatedFavoriteListName.
        /// </summary>
        public const int MAX_GROUP_NAME_LENGTH = 24;
        /// <summary>
        /// Page size for FetchMembers: a page that returns this many items or more triggers a
        /// request for the next page.
        /// </summary>
        public const int MAX_PAGE_SIZE = 300;
        public string Endpoint => "favorites";

        [ApiField]
        public string ownerId { get; internal set; }

        [ApiField]
        public string ownerDisplayName { get; internal set; }

        [ApiField()]
        public string name { get; internal set; }

        [ApiField()]
        public string displayName { get; internal set; }

        [ApiField]
        public FavoriteType type { get; internal set; }

        [ApiField]
        public FavoritePrivacy visibility { get; internal set; }

        [ApiField]
        internal List<string> tags { get; set; }

        public bool requiresSubscription { get; internal set; }

        /// <summary>
        /// Exposed read-only. The backing list is replaced as a whole when a fetch completes, so a
        /// reference taken earlier keeps pointing at the old list.
        /// </summary>
        public IReadOnlyList<FavoriteModel> Favorites { get => _favorites; }
        private List<FavoriteModel> _favorites = new List<FavoriteModel>();

        protected override string MakeRequestEndpoint(HTTPMethods method)
        {
            // Addresses the group by type string, name and owner ID, in that order; changing any
            // of them before a call changes which record is targeted.
            return $"favorite/group/{type.ToApiString()}/{name}/{ownerId}";
        }

        /// <summary>
        /// type and visibility are sent as their API strings rather than enum values, and
        /// WriteField below parses them back. All other fields use the base mapping.
        /// </summary>
        protected override bool ReadField(string fieldName, out Token data)
        {
            switch (fieldName)
            {
                case "type":
                    data = type.ToApiString();
                    return true;
                case "visibility":
                    data = visibility.ToApiString();
                    return true;
                default:
                    return base.ReadField(fieldName, out data);
            }
        }

        protected override bool WriteField(string fieldName, Token data)
        {
            switch (fieldName)
            {
                case "type":
                    this.type = ((string)data).ToFavoriteType();
                    return true;
                case "visibility":
                    this.visibility = ((string)data).ToFavoritePrivacy();
                    return true;
                default:
                    return base.WriteField(fieldName, data);
            }
        }

        internal bool RemoveFavorite(FavoriteModel item)
        {
            return _favorites.Remove(item);
        }

        public override void Delete(Action<ApiContainer> onSuccess = null, Action<ApiContainer> onFailure = null, Dictionary<string, Token> requestParams = null)
        {
            // Local entries are cleared only after the server confirms the delete; on failure they
            // stay as they were.
            base.Delete(c =>
            {
                _favorites.Clear();
                onSuccess?.Invoke(c);
            }, onFailure, requestParams);
        }
        /// <summary>
        /// These lookups scan the local list in order, matching on contentId or on the favorite's
        /// own id. The Get variants return the first match, or null.
        /// </summary>
        public bool ContainsFavorite(string contentId)
        {
            return _favorites.Exists((f) =>
             {
                 return f.contentId == contentId;
             });
        }

        public bool ContainsFavoriteByFavoriteId(string favoriteId)
        {
            return _favorites.Exists((f) =>
            {
                return f.id == favoriteId;
            });
        }

        public FavoriteModel GetFavorite(string contentId)
        {
            return _favorites.Find((f) =>
            {
                return f.contentId == contentId;
            });
        }

        public FavoriteModel GetFavoriteByFavoriteId(string favoriteId)
        {
            return _favorites.Find((f) =>
            {
                return f.id == favoriteId;
            });
        }

        /// <summary>
        /// Handles fetching all member favorites and storing in .Favorites
        /// </summary>
        public void FetchMembers(Action OnSuccess = null, Action<string> OnFailure = null)
        {
            // The list's name is sent as the tag filter along with owner and type. This one
            // dictionary is shared and mutated across every page request.
            Dictionary<string, Token> parms = new Dictionary<string, Token>()
            {
                { "tag", this.name },
                { "ownerId", this.ownerId },
                { "type", type.ToApiString() },
            };
            FetchMembersInternal(MAX_PAGE_SIZE, 0, parms, OnSuccess, OnFailure);
        }

        /// <summary>
        /// Requests one page, appends it to batch, and recurses with the next offset until a page
        /// comes back with fewer than n items. Example with n = 300: pages of 300, 300 and 45 mean
        /// requests at offsets 0, 300 and 600, and 645 items end up in Favorites. If the total is
        /// an exact multiple of n, one extra request returns an empty page that ends the loop.
        /// </summary>
        private void FetchMembersInternal(int n, int offset, Dictionary<string, Token> requestParams, Action OnSuccess, Action<string> OnFailure, List<FavoriteModel> batch = null)
        {
            var container = new ApiModelListContainer<FavoriteModel>();

            requestParams["n"] = n;

            // Offset 0 is left out of the request. Once set, the shared offset key is overwritten
            // with each later page's value.
            if (offset > 0)
            {
                requestParams["offset"] = offset;
            }

            if (batch == null)
            {
                batch = new List<FavoriteModel>();
            }

            container.OnSuccess = c =>
            {
                if (container.ResponseModels.Count > 0)
                {
                    batch.AddRange(container.ResponseModels);
                }

                if (container.ResponseModels.Count >= n)
                {
                    offset += n;
                    FetchMembersInternal(n, offset, requestParams, OnSuccess, OnFailure, batch);
                }
                else
                {
                    // Favorites is replaced only after the last page arrives. A failure partway
                    // through leaves the previous list in place and drops the pages gathered so
                    // far.
                    _favorites = batch;
                    OnSuccess?.Invoke();
                }
            };

            container.OnError = c =>
            {
                OnFailure?.Invoke(c.Error);
            };

            API.SendGetRequest<ApiModelListContainer<FavoriteModel>>(Endpoint, container, requestParams);
        }

        /// <summary>
        /// Add a new member
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="OnSuccess"></param>
        /// <param name="onFailure"></param>
        public void Add(string contentId, Action OnSuccess = null, Action<string> onFailure = null)
        {
            // The new favorite is tagged with this list's name, the same tag FetchMembers filters
            // on, and contentId is sent as favoriteId.
            var parms = new Dictionary<string, Token>
            {
                { "type", type.ToApiString() },
                { "favoriteId", contentId },
                { "tags", new JArray(new Token[] { (Token)this.name }) }
            };

            var container = new ApiModelContainer<FavoriteModel>();
            container.OnSuccess = c =>
            {
                // The returned model is appended locally without a duplicate check, and the cast
                // assumes the response model is a FavoriteModel.
                _favorites.Add((FavoriteModel)c.Model);

                OnSuccess?.Invoke();
            };

            container.OnError = c =>
            {
                onFailure?.Invoke(c.Error);
            };

            API.SendPostRequest(Endpoint, container, parms);
        }

        /// <summary>
        /// Returns "" for null or empty input. Otherwise, a 30-character name is cut to its first
        /// 24 characters, and shorter names come back unchanged.
        /// </summary>
        public static string TruncatedFavoriteListName(string displayName)
        {
            if (!string.IsNullOrEmpty(displayName))
            {
                return displayName.Length > MAX_GROUP_NAME_LENGTH ? displayName.Substring(0, MAX_GROUP_NAME_LENGTH) : displayName;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Update name and privacy on the local instance and on the server
        /// </summary>
        /// <param name="newDisplayName"></param>
        /// <param name="newPrivacy"></param>
        /// <param name="OnSuccess"></param>
        /// <param name="OnFailure"></param>
        public void SetNameAndPrivacy(string newDisplayName, FavoritePrivacy newPrivacy, Action<ApiContainer> OnSuccess = null, Action<ApiContainer> OnFailure = null)
        {
            if (!string.IsNullOrWhiteSpace(newDisplayName))
            {
                newDisplayName = TruncatedFavoriteListName(newDisplayName);
            }

            // The old values are kept so the failure callback can restore them. The new values are
            // assigned before Put is called, and on success nothing is restored.
            string preDisplayName = displayName;
            var prePrivacy = visibility;

            displayName = newDisplayName;
            visibility = newPrivacy;

            Put(OnSuccess, c =>
            {
                displayName = preDisplayName;
                visibility = prePrivacy;
                OnFailure?.Invoke(c);

            });
        }
    }
}

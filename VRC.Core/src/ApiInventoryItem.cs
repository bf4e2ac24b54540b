/*
 * Models an inventory item returned by the API and wraps the inventory requests that act on it.
 * SetApiFieldsFromJson runs the base parse first and then reads itemType to choose which model
 * receives the nested metadata object. The boolean helpers read the flags list, and Equipped
 * builds on Equippable. Each request method builds a container whose callbacks forward the parsed
 * model or error string to the caller's delegates, then passes an endpoint path and parameter
 * dictionary to API. GetAttributes fills userAttributes from the defaults and keeps that instance,
 * and SaveUserAttributes encodes that same field and sends it.
 */
using System.Collections.Generic;

namespace VRC.Core
{
    public class ApiInventoryItem : ApiModel
    {
        /// <summary>
        /// Base path for every item request here; the constructor also passes it to the base model.
        /// </summary>
        private const string ENDPOINT = "inventory";
        /// <summary>
        /// The flag helpers below match these values against the flags list by exact,
        /// case-sensitive string equality.
        /// </summary>
        public const string FLAG_USER_GENERATED = "ugc";
        public const string FLAG_INSTANTIATABLE = "instantiatable";
        public const string FLAG_CONSUMABLE = "consumable";
        public const string FLAG_TRASHABLE = "trashable";
        public const string FLAG_ARCHIVEABLE = "archivable";
        public const string FLAG_CLONEABLE = "cloneable";
        public const string FLAG_EQUIPPABLE = "equippable";

        /// <summary>
        /// SetApiFieldsFromJson maps each of these itemType values to its own metadata model. Any
        /// other value leaves metadata null.
        /// </summary>
        public const string ITEM_TYPE_STICKER    = "sticker";
        public const string ITEM_TYPE_EMOJI      = "emoji";
        public const string ITEM_TYPE_BUNDLE     = "bundle";
        public const string ITEM_TYPE_DRONE_SKIN = "droneskin";

        /// <summary>
        /// Gives the base model the inventory endpoint.
        /// </summary>
        public ApiInventoryItem() : base(ENDPOINT)
        {

        }

        [ApiField(false)]
        public string templateId { get; set; }

        [ApiField(false)]
        public string name { get; set; }
        [ApiField(false)]
        public string description { get; set; }
        [ApiField(false)]
        public string imageUrl { get; set; }
        /// <summary>
        /// When this is null, every flag helper returns false, so a null list counts the same as an
        /// empty one.
        /// </summary>
        [ApiField(false)]
        public System.Collections.Generic.List<string> flags { get; set; }
        [ApiField(false)]
        public System.Collections.Generic.List<string> tags { get; set; }
        [ApiField(false)]
        public System.Collections.Generic.List<string> collections { get; set; }
        [ApiField(false)]
        public string itemType { get; set; }
        [ApiField(false)]
        public string holderId { get; set; }
        [ApiField(false)]
        public string firstAncestor { get; set; }
        [ApiField(false)]
        public string firstAncestorHolderId { get; set; }
        [ApiField(false)]
        public System.DateTime expiryDate { get; set; }
        [ApiField(false)]
        public System.DateTime created_at { get; set; }
        [ApiField(false)]
        public System.DateTime updated_at { get; set; }
        [ApiField(false)]
        public System.DateTime template_created_at { get; set; }
        [ApiField(false)]
        public System.DateTime template_updated_at { get; set; }
        [ApiField(false)]
        public bool isArchived { get; set; }
        [ApiField(false)]
        public bool isSeen { get; set; }

        /// <summary>
        /// Slots that Equip will accept. Equippable also needs at least one entry here.
        /// </summary>
        [ApiField(false)]
        public System.Collections.Generic.List<string> equipSlots { get; set; }

        /// <summary>
        /// Current slot. A non-empty value marks the item as Equipped, but only while Equippable
        /// holds.
        /// </summary>
        [ApiField(false)]
        public string equipSlot { get; set; }

        /// <summary>
        /// GetAttributes and GetDefaultAttributes read each entry's defaultValue from here. A null
        /// entry yields a null value.
        /// </summary>
        [ApiField(false)]
        public System.Collections.Generic.Dictionary<string, ItemAttribute> defaultAttributes { get; set; }

        /// <summary>
        /// Edited through the dictionary that GetAttributes returns, and sent by
        /// SaveUserAttributes.
        /// </summary>
        [ApiField(false)]
        public System.Collections.Generic.Dictionary<string, object> userAttributes { get; set; }

        [ApiField(false)]
        public bool validateUserAttributes { get; set; }

        [ApiField(false)]
        public ApiInventoryBundleDrop.ApiBundleDropNotificationDetails notificationDetails { get; set; }

        [ApiField(false)]
        public string status { get; set; }
        /// <summary>
        /// Has no ApiField attribute, so only the SetApiFieldsFromJson override below assigns it,
        /// based on itemType.
        /// </summary>
        public ApiModel metadata { get; set; }
        public bool   Instantiatable  => flags != null && flags.Contains(FLAG_INSTANTIATABLE);
        public bool   Consumable      => flags != null && flags.Contains(FLAG_CONSUMABLE);
        public bool   Archiveable     => flags != null && flags.Contains(FLAG_ARCHIVEABLE);
        public bool   Trashable       => flags != null && flags.Contains(FLAG_TRASHABLE);
        public bool   Cloneable       => flags != null && flags.Contains(FLAG_CLONEABLE);
        /// <summary>
        /// All three conditions must hold. For example, flags ["equippable"] with equipSlots null
        /// gives a lifted null &gt; 0 comparison, which is false, so the result is false.
        /// </summary>
        public bool   Equippable      => flags != null && flags.Contains(FLAG_EQUIPPABLE) && equipSlots?.Count > 0;
        public bool   Equipped        => Equippable && !string.IsNullOrEmpty(equipSlot);
        public bool   IsUserGenerated => flags != null && flags.Contains(FLAG_USER_GENERATED);

        /// <summary>
        /// Returns false, with error set by the failing parse, if either the base fields or the
        /// nested metadata fail to parse.
        /// </summary>
        public override bool SetApiFieldsFromJson(System.Collections.Generic.IReadOnlyDictionary<string, BestHTTP.JSON.Json.Token> fields, ref string error)
        {
            if (!base.SetApiFieldsFromJson(fields, ref error)) {
                return false;
            }

            // When the JSON has no metadata key, metadata keeps whatever value it already had.
            if (fields.TryGetValue(nameof(metadata), out var data)) {
                // Reads itemType only after the base call, so it sees the value that call left
                // there.
                switch (itemType) {
                    case ITEM_TYPE_STICKER:
                    {
                        metadata = new APISticker();
                        break;
                    }
                    case ITEM_TYPE_EMOJI:
                    {
                        metadata = new APIEmoji();
                        break;
                    }
                    case ITEM_TYPE_BUNDLE:
                    {
                        metadata = new ApiInventoryBundle();
                        break;
                    }
                    case ITEM_TYPE_DRONE_SKIN:
                    {
                        metadata = new ApiDroneSkin();
                        break;
                    }
                    // A null or unrecognised itemType drops the nested metadata and still returns
                    // true.
                    default:
                    {
                        metadata = null;
                        break;
                    }
                }

                // The nested token is parsed as an object into the chosen model. A failure there
                // fails the whole item parse.
                if (metadata != null && !metadata.SetApiFieldsFromJson(data.Object, ref error)) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// None leaves the sort parameter out of the request entirely.
        /// </summary>
        public enum SortHeading
        {
            None = 0,
            Order = 1
        }

        /// <summary>
        /// FetchList sends the value of this enum as the order parameter on every request.
        /// </summary>
        public enum SortOrder
        {
            Newest = 0,
            Oldest = 1
        }

        /// <summary>
        /// Requests one page of items. The include and exclude filters are sent only when given,
        /// and the request goes to the user-scoped path when userId is set.
        /// </summary>
        public static void FetchList(System.Action<ApiInventoryItemContainer> successCallback, System.Action<string> errorCallback,
            // modifiers
            string[] types = null,
            string[] flags = null,
            string[] collections = null,
            string[] notTypes = null,
            string[] notFlags = null,
            string[] notCollections = null,
            int number = 10,
            int offset = 0,
            string userId = null,
            ApiInventoryItem.SortHeading heading = ApiInventoryItem.SortHeading.None,
            ApiInventoryItem.SortOrder order = ApiInventoryItem.SortOrder.Newest,
            bool disableCache = false)
        {
            // Paging values are sent as JSON numbers. For example, number 10 with offset 20 asks
            // for items 21 to 30.
            Dictionary<string, BestHTTP.JSON.Json.Token> pData = new Dictionary<string, BestHTTP.JSON.Json.Token>
            {
                {"n", (double) number},
                {"offset", (double) offset}
            };

            if (heading != SortHeading.None) {
                // Sends the lowercased enum name, so Order becomes "order".
                pData.Add("sort", heading.ToString().ToLower());
            }

            // Both enum values are handled here, so an order parameter is always present.
            switch (order) {
                case SortOrder.Newest: pData.Add("order", "newest"); break;
                case SortOrder.Oldest: pData.Add("order", "oldest"); break;
            }

            // Each filter array is sent as one comma-joined string, for example
            // ["sticker","emoji"] becomes "sticker,emoji". Null and empty arrays are omitted.
            if (types != null && types.Length > 0) {
                pData.Add("types", string.Join(",", types));
            }

            if (flags != null && flags.Length > 0) {
                pData.Add("flags", string.Join(",", flags));
            }

            if (collections != null && collections.Length > 0) {
                pData.Add("collections", string.Join(",", collections));
            }

            if (notTypes != null && notTypes.Length > 0) {
                pData.Add("notTypes", string.Join(",", notTypes));
            }

            if (notFlags != null && notFlags.Length > 0) {
                pData.Add("notFlags", string.Join(",", notFlags));
            }

            if (notCollections != null && notCollections.Length > 0) {
                pData.Add("notCollections", string.Join(",", notCollections));
            }

            var Container = new ApiModelContainer<ApiInventoryItemContainer>()
            {
                OnSuccess = delegate(ApiContainer container) {
                    // A response that arrives as a success but carries an error string is routed
                    // to errorCallback instead.
                    if (container.Error != null || !string.IsNullOrEmpty(container.Error)) {
                        errorCallback?.Invoke(container.Error);
                        return;
                    }

                    // The model is cast with as, so a response of another type reaches
                    // successCallback as null.
                    successCallback?.Invoke(container?.Model as ApiInventoryItemContainer);
                },
                OnError = delegate(ApiContainer container) {
                    errorCallback?.Invoke(container.Error);
                }
            };

            // Sent as a GET to the bare endpoint, or to the user-scoped path when a user id is given;
            // disableCache is passed straight through to the request.
            API.SendRequest(string.IsNullOrEmpty(userId) ? ENDPOINT : $"user/{userId}/inventory", BestHTTP.HTTPMethods.Get, Container, pData, true, disableCache);
        }

        /// <summary>
        /// Fetches a single item by its id from the bare inventory path.
        /// </summary>
        public static void Fetch(string id, System.Action<ApiInventoryItem> onSuccess = null, System.Action<string> onError = null)
        {
            var container = new ApiModelContainer<ApiInventoryItem>()
            {
                OnSuccess = delegate(ApiContainer c) {
                    onSuccess?.Invoke(c.Model as ApiInventoryItem);
                },
                OnError = delegate(ApiContainer c) {
                    onError?.Invoke(c.Error);
                }
            };

            API.SendGetRequest($"{ENDPOINT}/{id}", container);
        }

        /// <summary>
        /// Sends the new archived state in a PUT. The local isArchived is not changed here; the
        /// updated model from the response is passed to onSuccess.
        /// </summary>
        public void SetIsArchived(bool state, System.Action<ApiInventoryItem> onSuccess = null, System.Action<string> onError = null)
        {
            var Container = new ApiModelContainer<ApiInventoryItem>()
            {
                OnSuccess = delegate(ApiContainer container) {
                    onSuccess?.Invoke(container.Model as ApiInventoryItem);
                },
                OnError = delegate(ApiContainer container) {
                    onError?.Invoke(container.Error);
                }
            };

            var rData = new Dictionary<string, BestHTTP.JSON.Json.Token>
            {
                {"isArchived", state}
            };

            API.SendPutRequest($"{ENDPOINT}/{id}", Container, rData);
        }

        /// <summary>
        /// Same pattern as SetIsArchived, but for the isSeen field. The local isSeen property is
        /// left unchanged.
        /// </summary>
        public void SetIsSeen(bool state, System.Action<ApiInventoryItem> onSuccess = null, System.Action<string> onError = null)
        {
            var Container = new ApiModelContainer<ApiInventoryItem>()
            {
                OnSuccess = delegate(ApiContainer container) {
                    onSuccess?.Invoke(container.Model as ApiInventoryItem);
                },
                OnError = delegate(ApiContainer container) {
                    onError?.Invoke(container.Error);
                }
            };

            var rData = new Dictionary<string, BestHTTP.JSON.Json.Token> {
                { "isSeen", state }
            };

            API.SendPutRequest($"{ENDPOINT}/{id}", Container, rData);
        }

        /// <summary>
        /// Consumes this item and parses the response as T, letting the caller choose which model
        /// the response holds.
        /// </summary>
        public void Consume<T>(System.Action<T> successCallback, System.Action<string> errorCallback) where T : ApiModel, new()
        {
            var container = new ApiModelContainer<T>()
            {
                OnSuccess = delegate(ApiContainer c) {
                    successCallback?.Invoke(c.Model as T);
                },
                OnError = delegate(ApiContainer c) {
                    errorCallback?.Invoke(c.Error);
                }
            };

            // Sent with no body at ApiMetadata priority.
            API.SendPutRequest($"{ENDPOINT}/{id}/consume", container, null, null, false, UpdateDelegator.JobPriority.ApiMetadata);
        }

        /// <summary>
        /// Uses the same consume endpoint but throws away the response model and only signals
        /// completion.
        /// </summary>
        public void Consume(System.Action successCallback, System.Action<string> errorCallback)
        {
            var container = new ApiModelContainer<ApiInventoryItem>()
            {
                OnSuccess = delegate {
                    successCallback?.Invoke();
                },
                OnError = delegate(ApiContainer c) {
                    errorCallback?.Invoke(c.Error);
                }
            };

            API.SendPutRequest($"{ENDPOINT}/{id}/consume", container, null, null, false, UpdateDelegator.JobPriority.ApiMetadata);
        }

        /// <summary>
        /// Fetches a template by id from the template sub-path rather than a held item.
        /// </summary>
        public static void FetchInventoryTemplate(string id, System.Action<ApiInventoryItem> successCallback, System.Action<string> errorCallback)
        {
            ApiModelContainer<ApiInventoryItem> container = new ApiModelContainer<ApiInventoryItem>
            {
                OnSuccess = delegate(ApiContainer c) {
                    successCallback?.Invoke(c.Model as ApiInventoryItem);
                },
                OnError = delegate(ApiContainer c) {
                    errorCallback?.Invoke(c.Error);
                }
            };

            API.SendGetRequest($"{ENDPOINT}/template/{id}", container, null, false, 0f, null, false, UpdateDelegator.JobPriority.ApiMetadata);
        }

        /// <summary>
        /// Wraps FetchInventoryTemplate for awaiting. An error completes with null instead of
        /// throwing, and the error text is lost, so callers must check for null.
        /// </summary>
        public static async Cysharp.Threading.Tasks.UniTask<ApiInventoryItem> FetchInventoryTemplateAsync(string id)
        {
            var completionSource = new System.Threading.Tasks.TaskCompletionSource<ApiInventoryItem>();
            FetchInventoryTemplate(id, template => completionSource.TrySetResult(template), error => completionSource.TrySetResult(null));
            return await completionSource.Task;
        }

        /// <summary>
        /// Fetches one item from another user's inventory through the user-scoped path.
        /// </summary>
        public static void FetchUserInventoryItem(string userId, string itemId, System.Action<ApiInventoryItem> successCallback, System.Action<string> errorCallback)
        {
            ApiModelContainer<ApiInventoryItem> container = new ApiModelContainer<ApiInventoryItem>
            {
                OnSuccess = delegate(ApiContainer c) {
                    successCallback?.Invoke(c.Model as ApiInventoryItem);
                },
                OnError = delegate(ApiContainer c) {
                    errorCallback?.Invoke(c.Error);
                }
            };

            API.SendGetRequest($"user/{userId}/inventory/{itemId}", container, null, false, 0f, null, false, UpdateDelegator.JobPriority.ApiMetadata);
        }

        /// <summary>
        /// The equipSlot parameter hides the property of the same name. The property is not updated
        /// locally; the item returned by the server carries the result.
        /// </summary>
        public void Equip(string equipSlot, System.Action<ApiInventoryItem> successCallback = null, System.Action<string> errorCallback = null)
        {
            // Checked before any request is made. Equippable guarantees equipSlots is non-null, so
            // Contains is reached only when the list exists. A failed check reports through
            // errorCallback and sends nothing.
            if (!Equippable || !equipSlots.Contains(equipSlot)) {
                errorCallback?.Invoke($"Item {id} cannot be equipped in slot {equipSlot}.");
                return;
            }

            ApiModelContainer<ApiInventoryItem> container = new ApiModelContainer<ApiInventoryItem>
            {
                OnSuccess = delegate(ApiContainer c) {
                    successCallback?.Invoke(c.Model as ApiInventoryItem);
                },
                OnError = delegate(ApiContainer c) {
                    errorCallback?.Invoke(c.Error);
                }
            };

            Dictionary<string, BestHTTP.JSON.Json.Token> data = new Dictionary<string, BestHTTP.JSON.Json.Token>
            {
                {"equipSlot", equipSlot}
            };

            API.SendPutRequest($"{ENDPOINT}/{id}/equip", container, data);
        }

        /// <summary>
        /// Static because it clears a slot by slot name, not by item id. It uses a plain
        /// ApiContainer because no model is read from the response.
        /// </summary>
        public static void ClearEquipSlot(string equipSlot, System.Action successCallback, System.Action<string> errorCallback)
        {
            ApiContainer container = new ApiContainer
            {
                OnSuccess = delegate {
                    successCallback?.Invoke();
                },
                OnError = delegate(ApiContainer c) {
                    errorCallback?.Invoke(c.Error);
                }
            };

            API.SendDeleteRequest($"{ENDPOINT}/{equipSlot}/equip", container);
        }

        /// <summary>
        /// Sends the whole userAttributes dictionary, encoded as JSON text, under the
        /// userAttributes key.
        /// </summary>
        public void SaveUserAttributes(System.Action<ApiInventoryItem> successCallback = null, System.Action<string> errorCallback = null)
        {
            ApiModelContainer<ApiInventoryItem> container = new ApiModelContainer<ApiInventoryItem>
            {
                OnSuccess = delegate(ApiContainer c) {
                    successCallback?.Invoke(c.Model as ApiInventoryItem);
                },
                OnError = delegate(ApiContainer c) {
                    errorCallback?.Invoke(c.Error);
                }
            };

            // GetAttributes can fill userAttributes from the defaults before this runs.
            Dictionary<string, BestHTTP.JSON.Json.Token> data = new Dictionary<string, BestHTTP.JSON.Json.Token>
            {
                {nameof(userAttributes), BestHTTP.JSON.Json.Encode(userAttributes)}
            };

            API.SendPutRequest($"{ENDPOINT}/{id}", container, data);
        }

        /// <summary>
        /// Fetches all equipped items in a given category for a given holder.
        /// </summary>
        /// <param name="holderId">The user ID.</param>
        /// <param name="equipSlot">The avatar category that the item can be equipped to.</param>
        /// <param name="onSuccess">The success callback.</param>
        /// <param name="onError">The error callback.</param>
        public static void FetchEquipped(string holderId, string equipSlot, System.Action<List<ApiInventoryItem>> onSuccess, System.Action<string> onError)
        {
            ApiModelContainer<ApiInventoryItemContainer> container = new ApiModelContainer<ApiInventoryItemContainer>
            {
                OnSuccess = delegate(ApiContainer c) {
                    // When the model is not an item container, the error is only logged, and
                    // neither onSuccess nor onError is called.
                    if (c.Model is ApiInventoryItemContainer itemContainer) {
                        onSuccess?.Invoke(itemContainer.data);
                    }
                    else {
                        UnityEngine.Debug.LogError($"Failed to parse {nameof(ApiInventoryItem)} from response: {c.Error} {c.Model.GetType()}");
                    }
                },
                OnError = delegate(ApiContainer c) {
                    onError?.Invoke(c.Error);
                }
            };

            Dictionary<string, BestHTTP.JSON.Json.Token> rData = new Dictionary<string, BestHTTP.JSON.Json.Token>
            {
                {nameof(holderId), holderId},
                {nameof(equipSlot), equipSlot}
            };

            // holderId and equipSlot go as parameters on the bare inventory endpoint, the same
            // path FetchList uses without a user id.
            API.SendGetRequest(ENDPOINT, container, rData);
        }

        /// <summary>
        /// Gets a valid user attributes dictionary.
        /// </summary>
        /// <returns>A dictionary containing all valid user attributes.</returns>
        public System.Collections.Generic.Dictionary<string, object> GetAttributes()
        {
            // Once the dictionary exists it is returned as-is, including any edits made to it.
            // Defaults are not merged in again.
            if (userAttributes != null) {
                return userAttributes;
            }

            Dictionary<string, object> newUserAttributes = new Dictionary<string, object>();

            // Fills from defaultAttributes (a null entry gives a null value) and caches the result in
            // userAttributes, so later calls return this same instance.
            foreach (KeyValuePair<string, ItemAttribute> userAttribute in defaultAttributes ?? new Dictionary<string, ItemAttribute>()) {
                newUserAttributes[userAttribute.Key] = userAttribute.Value?.defaultValue;
            }

            userAttributes = newUserAttributes;

            return newUserAttributes;
        }

        /// <summary>
        /// Gets the default attributes for this item.
        /// </summary>
        /// <returns>A dictionary containing all default attributes.</returns>
        public System.Collections.Generic.Dictionary<string, object> GetDefaultAttributes()
        {
            // Builds a new dictionary on every call without caching it, so edits to the result
            // never touch userAttributes.
            Dictionary<string, object> newDefaultAttributes = new Dictionary<string, object>();

            foreach (KeyValuePair<string, ItemAttribute> defaultAttribute in defaultAttributes ?? new Dictionary<string, ItemAttribute>()) {
                newDefaultAttributes[defaultAttribute.Key] = defaultAttribute.Value?.defaultValue;
            }

            return newDefaultAttributes;
        }

        /// <summary>
        /// Gathers every template by requesting pages of 100 until a page comes back short. For
        /// example, 230 templates arrive as pages of 100, 100 and 30. The last page has 30, not
        /// 100, so onSuccess receives all 230.
        /// </summary>
        public static void FetchAllTemplates(System.Action<List<ApiInventoryItem>> onSuccess, System.Action<string> onError)
        {
            int start = 0;
            int n = 100;
            Dictionary<string, BestHTTP.JSON.Json.Token> parameters = new Dictionary<string, BestHTTP.JSON.Json.Token> {
                {"n", n},
                {"offset", start}
            };
            // Shared by every page request and handed to onSuccess once the paging ends.
            List<ApiInventoryItem> allTemplates = new List<ApiInventoryItem>();
            // One container is reused for every page, so its OnSuccess handler runs again for each
            // new response.
            ApiModelListContainer<ApiInventoryItem> responseContainer = new ApiModelListContainer<ApiInventoryItem> {
                OnError = c => onError?.Invoke(c.Error)
            };
            // An error on any page goes to onError, and the templates gathered so far are not
            // delivered.
            responseContainer.OnSuccess += c =>
            {
                // When ResponseModels is not a List, paging stops and onSuccess gets whatever has
                // been gathered so far.
                if (responseContainer.ResponseModels is List<ApiInventoryItem> responseModels) {
                    allTemplates.AddRange(responseModels);
                    // A full page may mean more remain. With exactly 200 templates, a third
                    // request returns 0 items, which ends the loop.
                    if (responseModels.Count == n) {
                        start += n;
                        // Changes the same dictionary that the next request sends.
                        parameters["offset"] = start;
                        API.SendGetRequest($"{ENDPOINT}/template", responseContainer, parameters);
                        return;
                    }
                }
                onSuccess?.Invoke(allTemplates);
            };
            API.SendGetRequest($"{ENDPOINT}/template", responseContainer, parameters);
        }

        /// <summary>
        /// Describes one configurable attribute. Only defaultValue is read by the attribute methods
        /// above; validator is not read anywhere in this file.
        /// </summary>
        public class ItemAttribute : ApiModel
        {
            [VRC.Core.ApiField(false)]
            public object defaultValue { get; set; }

            [VRC.Core.ApiField(false)]
            public ItemAttributeValidation validator { get; set; }

            public class ItemAttributeValidation : ApiModel
            {
                [VRC.Core.ApiField(true)]
                public string type { get; set; }
            }
        }
    }
}

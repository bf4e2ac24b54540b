/*
 * Models a store product or listing from the API and sends the requests that buy or load it. Its
 * fields map to response names through ApiField, and the constructor passes the path "products" to
 * the base model. Purchase builds a POST body from its arguments and returns an ApiPurchase. The
 * Fetch methods send GET requests and return one ApiProduct or a list. ReadField and WriteField
 * convert productType and durationType between enum values and lowercase strings, and check that
 * "products" is an array of objects before the base class gets it. Results go through the caller's
 * onSuccess or onError delegates, and either of them may be null.
 */
using System;
using System.Collections.Generic;
using static BestHTTP.JSON.Json;
using UnityEngine;

namespace VRC.Core
{
    public class ApiProduct : ApiModel
    {
        #region Model Fields
        /// <summary>
        /// Starts as Months. WriteField sets it to Undefined when the field arrives as null.
        /// </summary>
        [ApiField(required = false, name = "durationType")]
        public TimeInterval DurationType { get; set; } = TimeInterval.Months;
        #endregion

        public ApiProduct() : base("products")
        {
        }

        /// <summary>
        /// Set through the WriteField override: null becomes ProductType.unknown, and any other
        /// string goes through ParseEnumValue.
        /// </summary>
        [ApiField(required = false, name = "productType")]
        public ProductType Type { get; set; }

        [ApiField(required = false, name = "created")]
        public DateTime CreatedAt { get; set; }

        [ApiField(required = false, name = "updated")]
        public DateTime UpdatedAt { get; set; }

        [ApiField(required = false, name = "sellerId")]
        public string SellerId { get; set; }

        [ApiField(required = false, name = "avatarId")]
        public string AvatarId { get; set; }

        [ApiField(required = false, name = "sellerDisplayName")]
        public string SellerDisplayName { get; set; }

        [ApiField(required = false, name = "displayName")]
        public string Name { get; set; }

        [ApiField(required = false, name = "description")]
        public string Description { get; set; }

        [ApiField(required = false, name = "subtitle")]
        public string Subtitle { get; set; }

        [ApiField(required = false, name = "imageId")]
        public string ProductImageId { get; set; }

        /// <summary>
        /// Derived, not mapped. It is an empty string when ProductImageId is null or empty.
        /// Otherwise it is whatever ApiFile.GetFileApiURL returns for the id and 1.
        /// </summary>
        public string ProductImageUrl => !string.IsNullOrEmpty(ProductImageId) ? ApiFile.GetFileApiURL(ProductImageId, 1) : string.Empty;

        [ApiField(required = false, name = "licenseId")]
        public string LicenseId { get; set; }

        [ApiField(required = false, name = "tags")]
        public List<string> Tags { get; set; }

        [ApiField(required = false, name = "soldByVrc")]
        public bool SoldByVrc { get; set; }

        [ApiField(required = false, name = "untilDate")]
        public DateTime UntilDate { get; set; }

        /// <summary>
        /// Has no ApiField attribute, unlike the properties around it, so no response field name is
        /// tied to it here.
        /// </summary>
        public Dictionary<string, object> PurchaseToken { get; set; }

        [ApiField(required = false, name = "voided")]
        public bool IsVoided { get; set; }
        
        [ApiField(required = false, name = "parentListings")]
        public List<string> ParentListings { get; set; }

        [ApiField(required = false, name = "productTypeLabel")]
        public string ProductTypeLabel { get; set; }

        [ApiField(required = false, name = "quantifiable")]
        public bool Quantifiable { get; set; }

        [ApiField(required = false, name = "groupId")]
        public string GroupId { get; set; }

        [ApiField(required = false, name = "groupRoleId")]
        public string GroupRoleId { get; set; }

        [ApiField(required = false, name = "groupAccess")]
        public bool GroupAccess { get; set; }
        
        [ApiField(required = false, name = "groupAccessRemove")]
        public bool GroupAccessRemove { get; set; }
        
        [ApiField(required = false, name = "inventoryItemTemplateId")]
        public string InventoryItemTemplateId { get; set; }

        [ApiField(required = false, name = "inventoryItemType")]
        public string InventoryItemType { get; set; }

        [ApiField(required = false, name = "assetDisabled")]
        public bool AssetDisabled { get; set; }

        [ApiField(required = false, name = "listingId")]
        public string ListingID { get; set; }

        [ApiField(required = false, name = "listingType")]
        public ListingType ListingType { get; set; }

        /// <summary>
        /// WriteField accepts this only as an array whose every element is an object. Any other
        /// shape makes WriteField return false before the base class sees it.
        /// </summary>
        [ApiField(required = false, name = "products")]
        public List<ApiProduct> Products { get; set; }

        [ApiField(required = false, name = "productIds")]
        public List<string> ProductIDs { get; set; }
        
        /// <summary>
        /// Named hydratedProducts. FetchFullListing sends hydrateProducts, while FetchListing sends
        /// hydrate.
        /// </summary>
        [ApiField(required = false, name = "hydratedProducts")]
        public List<ApiProduct> HydratedProducts { get; set; }

        [ApiField(required = false, name = "active")]
        public bool Active { get; set; }

        /// <summary>
        /// Read from priceTokens. Purchase uses this value when its totalPrice argument is
        /// negative.
        /// </summary>
        [ApiField(required = false, name = "priceTokens")]
        public int Price { get; set; }
        
        [ApiField(required = false, name = "vrcPlusDiscountPrice")]
        public int VrcPlusDiscountPrice { get; set; }

        [ApiField(required = false, name = "whenToExpire")]
        public DateTime AvailableToPurchaseUntilDate { get; set; }

        [ApiField(required = false, name = "collabUserId")]
        public string CollaboratorUserId { get; set; }

        [ApiField(required = false, name = "collabUserDisplayName")]
        public string CollaboratorUserDisplayName { get; set; }

        /// <summary>
        /// Nullable, unlike the other counts, so "no stock value" can be held apart from zero.
        /// </summary>
        [ApiField(required = false, name = "stock")]
        public int? Stock { get; set; }

        [ApiField(required = false, name = "storeIds")]
        public List<string> StoreIDs { get; set; }

        [ApiField(required = false, name = "duration")]
        public int Duration { get; set; }

        [ApiField(required = false, name = "archived")]
        public bool Archived { get; set; }

        [ApiField(required = false, name = "permanent")]
        public bool Permanent { get; set; }

        [ApiField(required = false, name = "instant")]
        public bool Instant { get; set; }

        [ApiField(required = false, name = "stackable")]
        public bool Stackable { get; set; }

        [ApiField(required = false, name = "recurrable")]
        public bool Recurrable { get; set; }
        
        [ApiField(required = false, name = "refundable")]
        public bool Refundable { get; set; }

        [ApiField(required = false, name = "buyerRefundable")]
        public bool BuyerRefundable { get; set; }

        [ApiField(required = false, name = "contextPreventsPurchase")]
        public bool ContextPreventsPurchase { get; set; }

        [ApiField(required = false, name = "listingVariants")]
        public List<ApiProductVariant> ListingVariants { get; set; }

        /// <summary>
        /// Posts to economy/purchase/listing for this listing's id and reports an ApiPurchase or an
        /// error string. Only listingId and totalPrice are always sent. Each other key is added
        /// only when its argument is set, so a caller leaves one out by passing a negative quantity
        /// or a null or empty string.
        /// </summary>
        public void Purchase(int totalPrice, int quantity, string variantId, Action<ApiPurchase> onSuccess, Action<string> onError, bool localInstance, string analyticsLocationType, string analyticsStoreId, string analyticsWorldId, string analyticsGroupId, string analyticsCreatorId, string giftingUserId, string discountType)
        {
            // A negative totalPrice falls back to Price. With totalPrice -1 and Price 150 the body
            // carries 150, while a totalPrice of 0 is sent as 0.
            Dictionary<string, Token> values = new Dictionary<string, Token>
            {
                ["listingId"] = id,
                ["totalPrice"] = totalPrice >= 0 ? totalPrice : Price
            };

            if (localInstance)
                values.Add("isUnityLocalTest", true);

            // Zero is sent as a quantity; only a negative value leaves the key out.
            if (quantity >= 0)
                values.Add("quantity", quantity);

            if (!string.IsNullOrEmpty(variantId))
                values.Add("listingVariantId", variantId);

            if (!string.IsNullOrEmpty(analyticsLocationType))
                values.Add("locationType", analyticsLocationType);
            if (!string.IsNullOrEmpty(analyticsStoreId))
                values.Add("storeId", analyticsStoreId);
            if (!string.IsNullOrEmpty(analyticsWorldId))
                values.Add("worldId", analyticsWorldId);
            if (!string.IsNullOrEmpty(analyticsGroupId))
                values.Add("groupId", analyticsGroupId);
            if (!string.IsNullOrEmpty(analyticsCreatorId))
                values.Add("creatorId", analyticsCreatorId);

            // A gift adds both keys together: isGift as true and receiverId as the given user id.
            if (!string.IsNullOrEmpty(giftingUserId))
            {
                values.Add("isGift", true);
                values.Add("receiverId", giftingUserId);
            }

            if (!string.IsNullOrEmpty(discountType))
                values.Add("discountType", discountType);

            // OnSuccess casts the model with as, so a model that is not an ApiPurchase reaches
            // onSuccess as null.
            ApiContainer callbackContainer = new ApiModelContainer<ApiPurchase>
            {
                OnSuccess = delegate (ApiContainer c)
                {
                    onSuccess?.Invoke(c.Model as ApiPurchase);
                },
                OnError = delegate (ApiContainer c)
                {
                    //If it's a normal error, then just show the error
                    if (c.Code < 500)
                    {
                        onError?.Invoke(c.Error);
                    }
                    else //If it's a Critical Server Error, show a different message and the error code
                    {
                        // For codes of 500 and above, the server's message is replaced. A 503, for
                        // example, gives "Purchase Error.", two newlines, then "Error Code: 503".
                        string errString = "Purchase Error.\n\nError Code: " + c.Code;
                        onError?.Invoke(errString); 
                    }
                }
            };

            // Sends the body built above at ApiMetadata job priority. Results come back only
            // through callbackContainer.
            API.SendPostRequest("economy/purchase/listing", callbackContainer, values, null, false, 0, UpdateDelegator.JobPriority.ApiMetadata, null);
        }

        /// <summary>
        /// Gives productType and durationType as the lowercase names of their enum values, so
        /// Months becomes "months". Every other field name goes to ApiModel.ReadField.
        /// </summary>
        protected override bool ReadField(string fieldName, out Token data)
        {
            switch (fieldName)
            {
                case "productType":
                {
                    data = Type.ToString().ToLower();
                    return true;
                }
                case "durationType":
                {
                    data = DurationType.ToString().ToLower();
                    return true;
                }
            }

            return base.ReadField(fieldName, out data);
        }

        /// <summary>
        /// Handles an incoming value by field name and returns true when it consumes the value
        /// itself. productType and durationType are parsed here and never reach the base class.
        /// products is only checked here and, if valid, is passed on to base.WriteField.
        /// </summary>
        protected override bool WriteField(string fieldName, Token data)
        {
            switch (fieldName)
            {
                case "products":
                {
                    if (data.Type != TokenType.Array)
                        return false;

                    // A single non-object element rejects the whole array; an array holding an
                    // object and the number 5 returns false.
                    foreach (var product in data.Array)
                    {
                        if (product.Type != TokenType.Object)
                            return false;
                    }
                    // break, not return, so a valid array still reaches base.WriteField below.
                    break;
                }
                case "productType":
                {
                    Type = data.IsNull ? ProductType.unknown : ParseEnumValue<ProductType>(data.String);
                    return true;
                }
                case "durationType":
                {
                    // Null becomes Undefined, not the Months value the property starts with.
                    DurationType = data.IsNull ? TimeInterval.Undefined : ParseEnumValue<TimeInterval>(data.String);
                    return true;
                }
            }
            return base.WriteField(fieldName, data);
        }

        /// <summary>
        /// Loads one listing by id with hydrate set to true, plus the current world id when one is
        /// given, and reads the response as a single ApiProduct.
        /// </summary>
        public static void FetchListing(string id, Action<ApiProduct> onSuccess = null, Action<string> onError = null, string currentWorldId = null)
        {
            var url = $"listing/{id}";
            var values = new Dictionary<string, Token>
            {
                {"hydrate", Token.FromObject(true)},
            };
            // worldId is left out when currentWorldId is null or empty.
            if (!string.IsNullOrEmpty(currentWorldId))
            {
                values.Add("worldId", Token.FromObject(currentWorldId));
            }
            var callbackContainer = new ApiModelContainer<ApiProduct>();
            callbackContainer.OnSuccess = delegate(ApiContainer c) { onSuccess?.Invoke(c.Model as ApiProduct); };
            callbackContainer.OnError = delegate(ApiContainer c) { onError?.Invoke(c.Error); };
            API.SendGetRequest(url, callbackContainer, values, true, 0f, null, false, UpdateDelegator.JobPriority.ApiMetadata, null);
        }
        
        /// <summary>
        /// Same request to listing/{id} as FetchListing, but flagged with hydrateProducts instead
        /// of hydrate.
        /// </summary>
        public static void FetchFullListing(string id, Action<ApiProduct> onSuccess = null, Action<string> onError = null, string currentWorldId = null)
        {
            var url = $"listing/{id}";
            var values = new Dictionary<string, Token>
            {
                {"hydrateProducts", Token.FromObject(true)},
            };
            if (!string.IsNullOrEmpty(currentWorldId))
            {
                values.Add("worldId", Token.FromObject(currentWorldId));
            }
            var callbackContainer = new ApiModelContainer<ApiProduct>();
            callbackContainer.OnSuccess = delegate(ApiContainer c) { onSuccess?.Invoke(c.Model as ApiProduct); };
            callbackContainer.OnError = delegate(ApiContainer c) { onError?.Invoke(c.Error); };
            API.SendGetRequest(url, callbackContainer, values, true, 0f, null, false, UpdateDelegator.JobPriority.ApiMetadata, null);
        }

        /// <summary>
        /// When no user is logged in, this calls onError with a message at once and sends no
        /// request. Otherwise it requests the current user's listings with hydrate set to true and
        /// returns the parsed list.
        /// </summary>
        public static void FetchOwnListings(Action<IEnumerable<ApiProduct>> onSuccess = null, Action<string> onError = null)
        {
            if (!APIUser.IsLoggedIn)
            {
                onError?.Invoke("Cannot fetch own listings, user is not logged in.");
                return;
            }

            // The path depends on APIUser.CurrentUser, which the login check above guards.
            var url = $"user/{APIUser.CurrentUser.id}/listings";
            var values = new Dictionary<string, Token>
            {
                {"hydrate", Token.FromObject(true)},
            };
            var callbackContainer = new ApiModelListContainer<ApiProduct>
            {
                OnSuccess = delegate (ApiContainer c) { onSuccess?.Invoke((c as ApiModelListContainer<ApiProduct>).ResponseModels); },
                OnError = delegate (ApiContainer e) { onError?.Invoke(e.Error); }
            };

            API.SendGetRequest(url, callbackContainer, values, false, 0f, null, false, UpdateDelegator.JobPriority.ApiMetadata, null);
        }
        
        /// <summary>
        /// Uses the same login guard as FetchOwnListings, then sends a GET to user/{id}/products
        /// with no query values. On success it passes ResponseModels cast as
        /// List&lt;ApiProduct&gt;.
        /// </summary>
        public static void FetchOwnProducts(Action<IEnumerable<ApiProduct>> onSuccess = null, Action<string> onError = null)
        {
            if (!APIUser.IsLoggedIn)
            {
                onError?.Invoke("Cannot fetch own products, user is not logged in.");
                return;
            }

            var url = $"user/{APIUser.CurrentUser.id}/products";
            var callbackContainer = new ApiModelListContainer<ApiProduct>
            {
                OnSuccess = delegate (ApiContainer c) { onSuccess?.Invoke((c as ApiModelListContainer<ApiProduct>).ResponseModels as List<ApiProduct>); },
                OnError = delegate (ApiContainer c) { onError?.Invoke(c.Error); }
            };

            API.SendGetRequest(url, callbackContainer, null, false, 0f, null, false, UpdateDelegator.JobPriority.ApiMetadata, null);
        }
    }
}

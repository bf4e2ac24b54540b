using BestHTTP;
using BestHTTP.JSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using VRC.Core;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    /// <summary>Model for storing information about a purchase, stack, or pin.</summary>
    public class ApiPurchase : ApiModel
    {

        #region Bootstrap

        /// <summary>What the listing identifier is for this purchase.</summary>
        [ApiField(required = true, name = "listingId")]
        public string ListingId { get; set; }

        /// <summary>What the listing name is for this purchase.</summary>
        [ApiField(required = true, name = "listingDisplayName")]
        public string ListingDisplayName { get; set; }

        /// <summary>What the Listing image identifier is for this purchase.</summary>
        [ApiField(required = false, name = "listingImageId")] 
        public string ListingImageId { get; set;}

        /// <summary>What the Listing image URL is for this purchase.</summary>
        public string ListingImageUrl
        {
            // An empty image id yields an empty string rather than a URL, so callers can test for
            // empty before loading.
            get {
                if (string.IsNullOrEmpty(ListingImageId))
                    return string.Empty;
                // The URL always points at file version 1 of the image.
                return ApiFile.GetFileApiURL(fileId: ListingImageId, versionId: 1);
            }
        }
        
        /// <summary>What the product type is for this purchase.</summary>
        [ApiField(required = false, name = "listingType")]
        public ListingType ListingType { get; set; }

        /// <summary>What the variant identifier is for this purchase.</summary>
        [ApiField(required = false, name = "listingVariantId")]
        public string ListingVariantId { get; set; }

        /// <summary>Who the seller to this product is.</summary>
        [ApiField(required = true, name = "sellerId")]
        public string SellerId { get; set; }

        /// <summary>The display name of the person who is selling this product.</summary>
        [ApiField(required = true, name = "sellerDisplayName")]
        public string SellerDisplayName { get; set; }

        /// <summary>Who the buyer of this product is. Typically the <see cref="ReceiverId" />.</summary>
        [ApiField(required = true, name = "buyerId")]
        public string BuyerId { get; set; }

        /// <summary>The display name of the person who purchased this product.</summary>
        [ApiField(required = true, name = "buyerDisplayName")]
        public string BuyerDisplayName { get; set; }

        /// <summary>Who is receiving the product.</summary>
        [ApiField(required = false, name = "receiverId")]
        public string ReceiverId { get; set; }

        /// <summary>The display name of the person who received the product.</summary>
        [ApiField(required = false, name = "receiverDisplayName")]
        public string ReceiverDisplayName { get; set; }

        /// <summary>What the purchase identifier is for this object.</summary>
        [ApiField(required = true, name = "purchaseId")]
        public override string id { get => base.id; set => base.id = value; }

        /// <summary>How much the price is for this purchase.</summary>
        [ApiField(required = false, name = "purchasePrice")]
        public int Price { get; set; }

        /// <summary>How many stacks are purchased.</summary>
        [ApiField(required = true, name = "purchaseQuantity")]
        public int Quantity { get; set; }

        /// <summary>Duration of the purchase.</summary>
        [ApiField(required = false, name = "purchaseDuration")]
        public int Duration { get; set; }

        /// <summary>When this purchase was made. Almost identical to <see cref="PurchaseStartDate" />.</summary>
        [ApiField(required = true, name = "purchaseDate")]
        public DateTime PurchaseDate { get; set; }

        /// <summary>When this purchase was started.</summary>
        [ApiField(required = false, name = "purchaseStartDate")]
        public DateTime PurchaseStartDate { get; set; }

        /// <summary>When this purchase will end.</summary>
        [ApiField(required = false, name = "purchaseEndDate")]
        public DateTime PurchaseEndDate { get; set; }
        
        /// <summary>Time interval of <see cref="Duration" />.</summary>
        [ApiField(required = false, name = "purchaseDurationType")]
        public TimeInterval DurationType { get; set; } = TimeInterval.Months;

        /// <summary>Whether the purchase is active or not.</summary>
        [ApiField(required = false, name = "purchaseActive")]
        public bool PurchaseActive { get; set; }

        /// <summary>If this is the latest purchase.</summary>
        [ApiField(required = false, name = "purchaseLatest")]
        public bool PurchaseLatest { get; set; }

        /// <summary>A list of all the products that were purchased.</summary>
        [ApiField(required = true, name = "products")]
        public List<ApiProduct> Products { get; set; }

        /// <summary>
        /// Whether the listing allows more than one stack to be bought.
        /// </summary>
        [ApiField(required = false, name = "stackable")]
        public bool IsStackable { get; set; }

        /// <summary>
        /// Whether the listing can be bought on a recurring basis.
        /// </summary>
        [ApiField(required = false, name = "recurrable")]
        public bool IsRecurrable { get; set; }

        /// <summary>Token that expires and is required for some purchases.</summary>
        [ApiField(required = false, name = "purchaseToken")]
        public Dictionary<string,object> PurchaseToken { get; set; }
        
        /// <summary>If the purchase has been voided.</summary>
        [ApiField(required = false, name = "voided")]
        public bool IsVoided { get; set; }

        /// <summary>If this purchase is a gift.</summary>
        [ApiField(required = false, name = "isGift")]
        public bool IsGift { get; set; }

        /// <summary>How much the purchase was priced initially.</summary>
        [ApiField(required = false, name = "purchaseUnitPrice")]
        public int PurchaseUnitPrice { get; set; }

        /// <summary>If the purchase is refundable.</summary>
        [ApiField(required = false, name = "refundable")]
        public bool IsRefundable { get; set; }

        /// <summary>How long the product is available for at a time. Usually <see cref="VRC.Core.TimeInterval.Months" />.</summary>
        [ApiField(required = false, name = "stackDurationType")]
        public string StackDurationType { get; set; }

        /// <summary>Duration for that particular stack.</summary>
        [ApiField(required = false, name = "stackDuration")]
        public int StackDuration { get; set; }

        /// <summary>How much that particular stack cost.</summary>
        [ApiField(required = false, name = "stackPrice")]
        public int StackPrice { get; set; }

        /// <summary>How many stacks are available in total.</summary>
        [ApiField(required = false, name = "stackQuantity")]
        public int StackQuantity { get; set; }

        /// <summary>How many stacks in this stack are consumed.</summary>
        [ApiField(required = false, name = "stackQuantityConsumed")]
        public int StackQuantityConsumed { get; set; }

        /// <summary>How many stacks were consumed at the time of purchase.</summary>
        [ApiField(required = false, name = "stackQuantityConsumedAtPurchase")]
        public int StackQuantityConsumedAtPurchase { get; set; }

        /// <summary>How many stacks in this stack are not consumed.</summary>
        [ApiField(required = false, name = "stackQuantityUnconsumed")]
        public int StackQuantityUnconsumed { get; set; }

        /// <summary>How many stacks were not consumed at the time of purchase.</summary>
        [ApiField(required = false, name = "stackQuantityUnconsumedAtPurchase")]
        public int StackQuantityUnconsumedAtPurchase { get; set; }

        /// <summary>Identifier for this transaction.</summary>
        [ApiField(required = false, name = "tiliaTransactionId")]
        public string TiliaTransactionId { get; set; }

        /// <summary>If the purchase/subscription will recur in the future.</summary>
        [ApiField(required = false, name = "willRecur")]
        public bool WillRecur { get; set; }

        /// <summary>If a new purchase of this item is for sale.</summary>
        [ApiField(required = false, name = "listingCurrentlyAvailable")]
        public bool ListingCurrentlyAvailable { get; set; }

        /// <summary>When this model was created.</summary>
        [ApiField(required = false, name = "_created_at")]
        public DateTime CreatedAtDate { get; set; }

        /// <summary>The ID for this purchase database.</summary>
        [ApiField(required = false, name = "_id")]
        public string PurchaseID { get; set; }

        /// <summary>When this model was updated last.</summary>
        [ApiField(required = false, name = "_updated_at")]
        public DateTime UpdatedAtDate { get; set; }

        /// <summary>The original end date for this purchase.</summary>
        [ApiField(required = false, name = "purchaseOriginalEndDate")]
        public DateTime PurchaseOriginalEndDate { get; set; }

        /// <summary>The IP address of the buyer.</summary>
        [ApiField(required = false, name = "buyerIp")]
        public string BuyerIP { get; set; }

        /// <summary>If this purchase is recurring in the future.</summary>
        [ApiField(required = false, name = "isRecur")] 
        public bool IsRecur { get; set; }

        /// <summary>If this purchase was made as a local Unity test.</summary>
        [ApiField(required = false, name = "isUnityLocalTest")]
        public bool IsUnityLocalTest { get; set; }

        /// <summary>The license identifier for this purchase.</summary>
        [ApiField(required = false, name = "licenseId")]
        public string LicenseID { get; set; }

        /// <summary>A list of all the different stack identifiers for this purchase.</summary>
        [ApiField(required = false, name = "purchaseStacks")]
        public List<string> PurchaseStacks { get; set; }
        
        /// <summary>How much fee there was for this purchase.</summary>
        [ApiField(required = false, name = "purchaseTiliaFee")]
        public int PurchaseTiliaFee { get; set; }

        /// <summary>What type this purchase is.</summary>
        [ApiField(required = false, name = "purchaseType")]
        public string PurchaseType { get; set; }

        /// <summary>How much this purchase was valued at.</summary>
        [ApiField(required = false, name = "purchaseValue")]
        public int PurchaseValue { get; set; }

        /// <summary>How much WeldaRia's fee for supporting the purchase is.</summary>
        [ApiField(required = false, name = "purchaseVrcFee")]
        public int PurchaseVrcFee { get; set; }

        /// <summary>What the refund status was.</summary>
        [ApiField(required = false, name = "refundStatus")]
        public string RefundStatus { get; set; }

        /// <summary>The IP address of the seller.</summary>
        [ApiField(required = false, name = "sellerIp")]
        public string SellerIP { get; set; }

        /// <summary>The fee for Tilia in this transaction.</summary>
        [ApiField(required = false, name = "stackTiliaFee")]
        public int StackTiliaFee { get; set; }

        /// <summary>How much value this stack is.</summary>
        [ApiField(required = false, name = "stackValue")]
        public int StackValue { get; set; }

        /// <summary>How much fee WeldaRia takes for selling this item.</summary>
        [ApiField(required = false, name = "stackVrcFee")]
        public int StackVrcFee { get; set; }

        /// <summary>If this purchase's stack was voided.</summary>
        [ApiField(required = false, name = "stackQuantityVoided")]
        public bool StackQuantityVoided { get; set; }

        /// <summary>Who the purchase's stack was voided by.</summary>
        [ApiField(required = false, name = "VoidedBy")]
        public string VoidedBy { get; set; }

        /// <summary>If the product was voided by an administrative action.</summary>
        [ApiField(required = false, name = "voidedByAdmin")]
        public bool VoidedByAdmin { get; set; }

        /// <summary>The date and time that this product is voided.</summary>
        [ApiField(required = false, name = "voidedOn")]
        public DateTime VoidedOnDate { get; set; }

        /// <summary>What the Tilia fee is based on the stacks.</summary>
        [ApiField(required = false, name = "purchaseTiliaFeeBasedOnStack")]
        public int PurchaseTiliaFeeBasedOnStack { get; set; }

        /// <summary>How much Tilia fee drifted from this purchase.</summary>
        [ApiField(required = false, name = "purchaseTiliaFeeDrift")]
        public int PurchaseTiliaFeeDrift { get; set; }

        /// <summary>How much WeldaRia's cut was based on the amount of stacks.</summary>
        [ApiField(required = false, name = "purchaseVrcFeeBasedOnStack")]
        public int PurchaseVrcFeeBasedOnStack { get; set; }

        /// <summary>If this product was refunded.</summary>
        [ApiField(required = false, name = "refunded")] 
        public bool Refunded { get; set; }

        /// <summary>Who the refund was made by.</summary>
        [ApiField(required = false, name = "refundedBy")]
        public string RefundedBy { get; set; }

        /// <summary>If the refund was an administrative action.</summary>
        [ApiField(required = false, name = "refundedByAdmin")]
        public bool RefundedByAdmin { get; set; }

        /// <summary>The date and time that the refund happened.</summary>
        [ApiField(required = false, name = "refundedOn")]
        public DateTime RefundedOnDate { get; set; }

        /// <summary>The stacks that were refunded.</summary>
        [ApiField(required = false, name = "refundedStacks")]
        public List<string> RefundedStacks { get; set; }

        /// <summary>The reason that this purchase was refunded.</summary>
        [ApiField(required = false, name = "refundReason")]
        public string RefundReason { get; set; }

        /// <summary>The "category" of refund type is this refund.</summary>
        [ApiField(required = false, name = "refundReasonType")]
        public string RefundReasonType { get; set; }

        /// <summary>The identifier for the refund in the database.</summary>
        [ApiField(required = false, name = "refundTiliaTransactionId")]
        public string RefundTiliaTransactionId { get; set; }

        /// <summary>What the refund token components are.</summary>
        [ApiField(required = false, name = "refundTokenComponents")]
        public object RefundTokenComponents { get; set; } 

        /// <summary>The amount of tokens that were refunded.</summary>
        [ApiField(required = false, name = "refundTokens")]
        public int RefundTokens { get; set; }
        
        /// <summary>The sources of the refunded tokens.</summary>
        [ApiField(required = false, name = "refundTokenSources")]
        public object RefundTokenSources { get; set; }

        /// <summary>The type of refund that was requested.</summary>
        [ApiField(required = false, name = "refundType")]
        public string RefundType { get; set; }

        /// <summary>Which stacks were voided in this purchase.</summary>
        [ApiField(required = false, name = "voidedStacks")]
        public List<string> VoidedStacks { get; set; }

        /// <summary>If all the stacks of the product was voided.</summary> 
        [ApiField(required = false, name = "voidedCompletely")]
        public bool VoidedCompletely { get; set; }

        #endregion


        #region API Fill

        /// <summary>Reads a field's value into Json data.</summary>
        protected override bool ReadField(string fieldName, out BestHTTP.JSON.Json.Token data)
        {
            // The duration type is sent as the lower-case enum name, for example
            // TimeInterval.Months becomes "months"; every other field uses the base serialisation.
            if (fieldName == "purchaseDurationType")
            {
                data = DurationType.ToString().ToLower(); return true;
            }

            // Fields not handled above fall through to the attribute-driven default.
            return base.ReadField(fieldName, out data);
        }

        /// <summary>Writes Json data into a field.</summary>
        protected override bool WriteField(string fieldName, Token data)
        {
            // Must stay symmetric with ReadField so the duration type survives a round trip.
            if (fieldName == "purchaseDurationType")
            {
                // A JSON null means the purchase has no end, so it maps to Forevers instead of
                // keeping the Months default.
                DurationType = data.IsNull ? TimeInterval.Forevers : ParseEnumValue<TimeInterval>(data.String);
                return true;
            }

            return base.WriteField(fieldName, data);
        }

        #endregion


        #region Subscription Specific

        /// <summary>Gets all cancellation data. Requires subscription purchases.</summary>
        public void GetCancelInformation(Action<ApiPurchaseCancelSubscriptionInfo> onSuccess = null, Action<string> onError = null)
        {
            // With execute false the server reports what cancelling would do without cancelling,
            // so this call changes nothing.
            var cancelData = new Dictionary<string, Token>
            {
                { "buyerId", APIUser.CurrentUser.id },
                { "execute", false },
                { "reason", "client get cancel info" },
                { "listingId", ListingId }
            };

            // The reply is parsed into the info model; a malformed reply arrives through OnError.
            var request = new ApiModelContainer<ApiPurchaseCancelSubscriptionInfo>
            {
                OnSuccess = c =>
                {
                    onSuccess?.Invoke(c.Model as ApiPurchaseCancelSubscriptionInfo);
                },
                OnError = c =>
                {
                    onError?.Invoke(c.Error);
                }
            };

            // Uses the same endpoint as Cancel; only the execute flag tells the two apart.
            API.SendPostRequest("economy/subscription/cancel", request, cancelData, null, false, 2, UpdateDelegator.JobPriority.ApiMetadata);
        }

        /// <summary>Cancels a purchase. Requires subscription purchases.</summary>
        public void Cancel(Action<ApiPurchaseSubscriptionCancelledInfo> onSuccess = null, Action<string> onError = null, string reason = "user client cancellation", bool cancelImmediately = false)
        {
            // With execute true the cancellation is carried out. If immediate is false, the server
            // decides when it takes effect.
            var cancelData = new Dictionary<string, Token>
            {
                { "buyerId", APIUser.CurrentUser.id },
                { "listingId", ListingId },
                { "reason", reason },
                { "execute", true },
                { "immediate", cancelImmediately }
            };

            // The reply is filled into the cancelled-info model and saved in the cache if it
            // carries an id.
            var request = new ApiModelContainer<ApiPurchaseSubscriptionCancelledInfo>
            {
                OnSuccess = c =>
                {
                    onSuccess?.Invoke(c.Model as ApiPurchaseSubscriptionCancelledInfo);
                },
                OnError = c =>
                {
                    onError?.Invoke(c.Error);
                }
            };

            // Shares its endpoint with GetCancelInformation, so the body flags must stay as they
            // are.
            API.SendPostRequest("economy/subscription/cancel", request, cancelData, null, false, 2, UpdateDelegator.JobPriority.ApiMetadata);
        }

        #endregion


        #region Static

        /// <summary>
        ///     Fetch a list of purchases.
        /// </summary>
        public static void FetchList(Action<IEnumerable<ApiPurchase>> successCallback, Action<string> errorCallback, int number = 10, int offset = 0, SortHeading heading = SortHeading.None,
            SortOrder order = SortOrder.Descending, Type type = Type.All, bool disableCache = true, string userId = null, ListingType listingType = ListingType.Unknown, bool mostRecent = false)
        {
            // Requires a signed-in user when no userId is given, since CurrentUser.id is read.
            var url = "economy/purchases";
            // n is the page size and offset the number of records to skip; for example, n 10 and
            // offset 20 returns the third page.
            var queryParams = new Dictionary<string, Token>
            {
                { "buyerId", userId ?? APIUser.CurrentUser.id },
                { "n", number },
                { "offset", offset },
                { "mostRecent", mostRecent },
            };
            // With no heading, no sort key is sent and the server picks the order.
            if (heading != SortHeading.None)
            {
                // Any heading other than Name or ExpirationDate sorts by purchase date.
                queryParams.Add("sort", heading == SortHeading.Name ? "name" : heading == SortHeading.ExpirationDate ? "expireDate" : "purchaseDate");
            }
            // Unknown means no filter, so the listingType key is left out.
            if (listingType != ListingType.Unknown)
            {
                queryParams.Add("listingType", listingType.ToString().ToLower());
            }
            // Order is always sent, because both enum values are handled.
            if (order == SortOrder.Ascending)
            {
                queryParams.Add("order", "asc");
            }
            else if (order == SortOrder.Descending)
            {
                queryParams.Add("order", "desc");
            }
            // All sends no active flag, so both active and expired purchases come back.
            if (type == Type.Active)
            {
                queryParams.Add("active", "true");
            }
            if (type == Type.Expired)
            {
                queryParams.Add("active", "false");
            }

            // The list container checks that every item has the model's required fields before
            // OnSuccess runs.
            var request = new ApiModelListContainer<ApiPurchase>
            {
                OnSuccess = c =>
                {
                    if (successCallback != null)
                    {
                        successCallback((c as ApiModelListContainer<ApiPurchase>).ResponseModels);
                    }
                },
                OnError = c =>
                {
                    // The failure is logged even when no error callback is given.
                    Logger.Log($"Could not fetch purchases. Error - {c.Error}");
                    if (errorCallback != null)
                    {
                        errorCallback(c.Error);
                    }
                }
            };
            
            API.SendRequest(url, HTTPMethods.Get, request, queryParams, disableCache: disableCache);
        }

        /// <summary>
        /// Looks up the single newest active purchase where the user is the receiver, not the
        /// buyer, so gifts received are included.
        /// </summary>
        public static void FetchMostRecentActivePurchase(Action<ApiPurchase> successCallback, Action<string> errorCallback,
            string listingId = null, string userId = null)
        {
            // Same endpoint as FetchList, with fixed filters and caching always off.
            var url = "economy/purchases";
            var queryParams = new Dictionary<string, Token>
            {
                {"receiverId", userId ?? APIUser.CurrentUser.id},
            };

            // A null listing id leaves out the filter and matches any listing.
            if (listingId != null)
                queryParams.Add("listingId", listingId);

            // With mostRecent, active and n of 1 the server returns at most one current purchase.
            queryParams.Add("mostRecent", true);
            queryParams.Add("active", "true");
            queryParams.Add("n", 1);

            var request = new ApiModelListContainer<ApiPurchase>
            {
                OnSuccess = c =>
                {
                    if (successCallback != null)
                    {
                        // Stays null when nothing matches, so success with null means no active
                        // purchase, not an error.
                        ApiPurchase result = null;
                        var objects = (c as ApiModelListContainer<ApiPurchase>).ResponseModels;

                        // ResponseModels is never null after success, so Count is safe to check
                        // here.
                        if (objects.Count > 0)
                            result = objects[0];

                        successCallback(result);
                    }
                },
                OnError = c =>
                {
                    // The log says there is no recent purchase, but this path is for request
                    // errors only; an empty result goes to success.
                    Logger.Log($"No recent active purchase for {listingId}. Error - {c.Error}");
                    if (errorCallback != null)
                    {
                        errorCallback(c.Error);
                    }
                }
            };

            API.SendRequest(url, HTTPMethods.Get, request, queryParams, disableCache: true);
        }
        #endregion


        #region Enumerators

        /// <summary>Enumerator for what to sort fetched list by.</summary>
        public enum SortHeading
        {
            /// <summary>
            /// None leaves out the sort parameter completely.
            /// </summary>
            None,
            Name,
            PurchaseDate,
            ExpirationDate
        }

        /// <summary>Enumerator for what order to list.</summary>
        public enum SortOrder
        {
            Ascending,
            Descending
        }

        /// <summary>Enumerator for which type of result to fetch.</summary>
        public enum Type
        {
            /// <summary>
            /// All sends no active filter; Active and Expired send "true" and "false".
            /// </summary>
            All,
            Active,
            Expired
        }

        #endregion
    }
}

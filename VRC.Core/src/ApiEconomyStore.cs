using static BestHTTP.JSON.Json;
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace VRC.Core
{
    [PublicAPI]
    public class ApiEconomyStore : ApiModel
    {        
        /// <summary>
        /// Constructor
        /// </summary>
        public ApiEconomyStore()
        { }

        /// <summary>
        /// The owner of this store.
        /// </summary>
        [ApiField(required = true, name = "sellerId")]
        public string SellerId { get; set; }

        /// <summary>
        /// The display name of the user who owns this store.
        /// </summary>
        [ApiField(required = true, name = "sellerDisplayName")]
        public string SellerDisplayName { get; set; }

        /// <summary>
        /// The Id of the world where the in-ground sign will display this store's listings.
        /// </summary>
        [ApiField(required = false, name = "worldId")]
        public string WorldId { get; set; }

        /// <summary>
        /// The Id of the group to authorize for this store listing.
        /// </summary>
        [ApiField(required = false, name = "groupId")]
        public string GroupId { get; set; }

        /// <summary>
        /// Whether or not this store is currently visible in-world.
        /// </summary>
        [ApiField(required = false, name = "status")]
        public ApiEconomyStore.Status StoreStatus { get; set; }

        /// <summary>
        /// The name of this store displayed in-world
        /// </summary>
        [ApiField(required = false, name = "displayName")]
        public String DisplayName { get; set; }

        /// <summary>
        /// A short description of this store displayed in-world.
        /// </summary>
        [ApiField(required = false, name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Tags defining this store.
        /// </summary>
        [ApiField(required = false, name = "tags")]
        public List<string> Tags { get; set; }

        /// <summary>
        /// Hydrated listings added to this store.
        /// </summary>
        [ApiField(required = true, name = "listings")]
        public List<ApiProduct> Listings { get; set; }

        /// <summary>
        /// Listing Ids added to this store.
        /// </summary>
        [ApiField(required = true, name = "listingIds")]
        public List<string> ListingIDs { get; set; }

        /// <summary>
        /// Returns whether or not this store is a group store.
        /// </summary>
        public bool IsGroupStore
        {
            get
            {
                // The group and world checks are independent, so a store can be both. An empty id
                // counts as unset.
                return !String.IsNullOrEmpty(GroupId);
            }
        }

        /// <summary>
        /// Returns whether or not this store is a world store.
        /// </summary>
        public bool IsWorldStore
        {
            get
            {
                return !String.IsNullOrEmpty(WorldId);
            }
        }

        /// <inheritdoc />
        protected override bool ReadField(string fieldName, out Token data)
        {
            if (fieldName == "status")
            {
                // Written as the lowercased enum name, e.g. Unpublished becomes "unpublished".
                // Renaming a member changes the value sent.
                data = StoreStatus.ToString().ToLower();
                return true;
            }

            return base.ReadField(fieldName, out data);
        }

        /// <inheritdoc />
        protected override bool WriteField(string fieldName, Token data)
        {
            if (fieldName == "status")
            {
                // Must stay the reverse of ReadField, so that a written status reads back as the
                // same member.
                StoreStatus = ParseEnumValue<ApiEconomyStore.Status>(data.String);
                return true;
            }

            return base.WriteField(fieldName, data);
        }

        /// <summary>
        /// Fetch's a EconomyStore via an API request.
        /// </summary>
        /// <param name="storeId">The economy store to fetch</param>
        /// <param name="successCallback">Called when the store is received</param>
        /// <param name="errorCallback">Called if there is an error</param>
        public static void FetchStore(string storeId, Action<ApiEconomyStore> successCallback, Action<string> errorCallback)
        {
            var endPoint = "economy/store";
            var dataContainer = new Dictionary<string, Token>();
            // A null storeId leaves the parameter out of the request entirely, rather than sending
            // it empty.
            if (storeId != null)
            {
                dataContainer.Add("storeId", storeId);
            }
            // Both hydrate flags are always sent, so Listings can be filled alongside ListingIDs.
            dataContainer.Add("hydrateListings", true);
            dataContainer.Add("hydrateProducts", true);
            ApiModelContainer<ApiEconomyStore> apiModelContainer = new ApiModelContainer<ApiEconomyStore>()
            {
                OnSuccess = (c) =>
                {
                    // The cast yields null if the model is not an ApiEconomyStore, so
                    // successCallback may receive null. Both callbacks may themselves be null.
                    successCallback?.Invoke(c.Model as ApiEconomyStore);
                },
                OnError = (c) =>
                {
                    // A null storeId shows as blank in this message.
                    Logger.Log($"No store found with id {storeId}. Error - {c.Error}");
                    errorCallback?.Invoke(c.Error);
                },
            };

            API.SendRequest(endPoint, BestHTTP.HTTPMethods.Get, apiModelContainer, dataContainer, true);
        }

        /// <summary>
        /// Describes the status of a given store.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Means the Store should show in game.
            /// </summary>
            Published,

            /// <summary>
            /// Means the Store should not show in game.
            /// </summary>
            Unpublished,

            /// <summary>
            /// Means that the Store is archived.
            /// </summary>
            Archived,
        }
    }
}

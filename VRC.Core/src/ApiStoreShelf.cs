/*
 * Models a store shelf: a titled set of product listings with a layout, tied to a store and a
 * seller. Each property maps to an explicitly named API field, so the C# names differ in case from
 * the JSON keys. shelfTitle, shelfLayout, updatedAt and listingIds are required, and the rest are
 * optional. listingIds holds only IDs, while listings and highlightListing carry full product
 * objects when the response includes them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VRC.Core
{
    public class ApiStoreShelf : ApiModel
    {
        [ApiField(name = "shelfTitle", required = true)]
        public string ShelfTitle { get; set; }

        [ApiField(name = "shelfDescription", required = false)]
        public string ShelfDescription { get; set; }

        [ApiField(name = "shelfLayout", required = true)]
        public string ShelfLayout { get; set; }

        [ApiField(name = "updatedAt", required = true)]
        public DateTime UpdatedAt { get; set; }

        [ApiField(name = "createdAt", required = false)]
        public DateTime CreatedAt { get; set; }

        [ApiField(name = "listingIds", required = true)]
        public List<string> ListingIds { get; set; }

        [ApiField(name = "shelfVisibility", required = false)]
        public string ShelfVisibility { get; set; }
        
        [ApiField(name = "storeId", required = false)]
        public string StoreId { get; set; }
        
        [ApiField(name = "sellerId", required = false)]
        public string SellerId { get; set; }
        
        [ApiField(name = "highlightListingId", required = false)]
        public string HighlightListingId { get; set; }
        
        [ApiField(name = "listings", required = false)]
        public List<ApiProduct> Listings { get; set; }
        
        [ApiField(name = "highlightListing", required = false)]
        public ApiProduct HighlightListing { get; set; }

        /// <summary>
        /// The EnumMember values give each filter's wire string; for example, PublicPreview maps to
        /// "publicPreview" when a serializer honours that attribute.
        /// </summary>
        public enum ShelfVisibilityFilter
        {
            [EnumMember(Value = "all")] All,
            [EnumMember(Value = "publicPreview")] PublicPreview,
            [EnumMember(Value = "public")] Public,
            [EnumMember(Value = "preview")] Preview,
            [EnumMember(Value = "draft")] Draft,
        }
    }
}

/*
 * Describes a purchasable product. It carries an enabled flag, a product type string that is
 * parsed lazily into an enum, plan ids keyed by store, and optional info blocks for subscriptions,
 * gifts and tokens. Info uses the same lazy parsing for its period string. GiftInfo and TokenInfo
 * extend Info, so they inherit period and periodAmount.
 */
using System;
using System.Collections.Generic;

namespace VRC.Core
{
	public class ApiWeldaRiaProductDetails : ApiModel
	{
		/// <summary>
		/// Stays null until Product is first read, then caches the parse; changing productType
		/// after that does not change Product.
		/// </summary>
		private ProductType? productTypeEnum;
		
		[ApiField(required = false)] public bool enabled { get; set; }
		[ApiField(required = false)] public string productType { get; set; }
		public ProductType Product
		{
			get
			{
				if (productTypeEnum != null) return productTypeEnum.Value;
				// The parse ignores case, so "gift" gives Gift and null or unknown text gives
				// None. A numeric string also parses: "3" gives GiftDrop, and "9" gives an unnamed
				// value 9.
				productTypeEnum = Enum.TryParse(productType, true, out ProductType e) ? e : ProductType.None;
				return productTypeEnum.Value;
			}
		}
		
		[ApiField(required = false)] public string endpoint { get; set; }
		/// <summary>
		/// Each key is a store name mapped to that store's plan id.
		/// </summary>
		[ApiField(required = false)] public Dictionary<string, ApiWeldaRiaProductStore> stores { get; set; }
		[ApiField(required = false)] public Info subscriptionInfo { get; set; }
		[ApiField(required = false)] public Info.GiftInfo giftInfo { get; set; }
		[ApiField(required = false)] public Info.TokenInfo tokenInfo { get; set; }
		[ApiField(required = false)] public string description { get; set; }
		
		#region Subscription Structure Classes
		
		public class Info : ApiModel
		{
			/// <summary>
			/// Same caching as productTypeEnum: the first read of Period fixes the result.
			/// </summary>
			private SubscriptionPeriodType? periodEnum;
			
			[ApiField(required = false)] public string period { get; set; }
			public SubscriptionPeriodType Period
			{
				get
				{
					if (periodEnum != null) return periodEnum.Value;
					// "month" or "MONTH" gives Month, while "weekly" or null gives None.
					periodEnum = Enum.TryParse(period, true, out SubscriptionPeriodType e) ? e : SubscriptionPeriodType.None;
					return periodEnum.Value;
				}
			}

			[ApiField(required = false)] public int periodAmount { get; set; }

			public enum SubscriptionPeriodType
			{
				None,
				Month,
				Year,
			}
			
			#region Gift Structure Classes

			public class GiftInfo : Info
			{
				[ApiField(required = false)] public int bulkSize { get; set; }
				[ApiField(required = false)] public bool isBulkGift { get; set; }
			}

			#endregion Gift Structure Classes
			
			#region Tokens Structure Classes
			
			public class TokenInfo : Info
			{
				[ApiField(required = false)] public int tokens { get; set; }
				[ApiField(required = false)] public int amount { get; set; }
				[ApiField(required = false)] public string imageUrl { get; set; }
			}
			
			#endregion Tokens Structure Classes
		}
		
		public class ApiWeldaRiaProductStore : ApiModel
		{
			[ApiField(required = false)] public string planId { get; set; }
		}

		public enum ProductType
		{
			None,
			Subscription,
			Gift,
			GiftDrop,
			Token
		}
		#endregion	
	}
}

/*
 * Describes a pending purchase between a user and a target user as a flat set of API fields, all
 * marked not required. Store-specific detail sits in three nested types: Pico and GPlay hold
 * per-store purchase records, and Subscription holds the product description with one product
 * identifier per store. The top-level isGift and isTokens flags sit beside that detail to mark
 * what kind of purchase it is. The code does no parsing or checking; every value is kept as
 * received.
 */
namespace VRC.Core
{
	public class ApiPendingTransaction : ApiModel
	{
		[ApiField(required = false)] public string userId { get; set; }
		[ApiField(required = false)] public string userDisplayName { get; set; }
		[ApiField(required = false)] public string targetUserId { get; set; }
		[ApiField(required = false)] public string targetDisplayName { get; set; }
		/// <summary>
		/// Status is raw text, and no set of values is enforced here.
		/// </summary>
		[ApiField(required = false)] public string status { get; set; }
		[ApiField(required = false)] public Pico pico { get; set; }
		[ApiField(required = false)] public GPlay gplay { get; set; }
		[ApiField(required = false)] public Subscription subscription { get; set; }
		/// <summary>
		/// Both timestamps stay strings, so any date comparison needs parsing by the caller first.
		/// </summary>
		[ApiField(required = false)] public string created_at { get; set; }
		[ApiField(required = false)] public string updated_at { get; set; }

		/// <summary>
		/// As non-nullable bools these read false unless a value is assigned, so a missing flag
		/// looks the same as an explicit false.
		/// </summary>
		[ApiField(required = false)] public bool isGift { get; set; }
		[ApiField(required = false)] public bool isTokens { get; set; }
			
		public class Subscription : ApiModel
		{
			[ApiField(required = false)] public string steamItemId { get; set; }
			[ApiField(required = false)] public string oculusSku { get; set; }
			[ApiField(required = false)] public string googleProductId { get; set; }
			[ApiField(required = false)] public string picoSku { get; set; }
			/// <summary>
			/// The int fields read 0 when unset, so 0 cannot be told apart from absent.
			/// </summary>
			[ApiField(required = false)] public int amount { get; set; }
			[ApiField(required = false)] public string description { get; set; }
			[ApiField(required = false)] public string interval { get; set; }
			[ApiField(required = false)] public int periodAmount { get; set; }
			[ApiField(required = false)] public int tier { get; set; }
		}

		/// <summary>
		/// Unlike Subscription and Pico, GPlay derives from no base class.
		/// </summary>
		public class GPlay
		{
			[ApiField(required = false)] public int acknowledgementState { get; set; }
			[ApiField(required = false)] public bool autoRenewing { get; set; }
			[ApiField(required = false)] public string countryCode { get; set; }
			/// <summary>
			/// Time and price values in this record are strings, not numbers, so callers must parse
			/// them before doing arithmetic.
			/// </summary>
			[ApiField(required = false)] public string expiryTimeMillis { get; set; }
			[ApiField(required = false)] public string kind { get; set; }
			[ApiField(required = false)] public string orderId { get; set; }
			[ApiField(required = false)] public int paymentState { get; set; }
			[ApiField(required = false)] public string priceAmountMicros { get; set; }
			[ApiField(required = false)] public string priceCurrencyCode { get; set; }
			[ApiField(required = false)] public int purchaseType { get; set; }
			[ApiField(required = false)] public string startTimeMillis { get; set; }
		}
		
		public class Pico : ApiModel
		{
			[ApiField(required = false)] public string sku { get; set; }
			[ApiField(required = false)] public string user_id { get; set; }
			[ApiField(required = false)] public string subscription_start_time { get; set; }
			/// <summary>
			/// The start time is text while the end time is an int, so comparing the two needs a
			/// conversion on one side.
			/// </summary>
			[ApiField(required = false)] public int subscription_end_time { get; set; }
			[ApiField(required = false)] public int subscription_type { get; set; }
			[ApiField(required = false)] public int status { get; set; }
			[ApiField(required = false)] public bool free_trial { get; set; }
			[ApiField(required = false)] public string next_period { get; set; }
		}
	}
}

/*
 * Holds one subscription record as received from the API, covering store, period, status, gift
 * details, license groups and vendor data. ToString lists most of the fields in one bracketed line
 * for logging.
 */
using System.Collections.Generic;

namespace VRC.Core
{
    public class ApiWeldaRiaSubscription : ApiModel
    {
		[ApiField(required = false)] public string transactionId { get; set; }
		[ApiField(required = false)] public string steamItemId { get; set; }
		/// <summary>
		/// Unsigned, so it is never negative, and its default is 0.
		/// </summary>
		[ApiField(required = false)] public ulong amount { get; set; }
		[ApiField(required = false)] public string description { get; set; }
		[ApiField(required = false)] public string store { get; set; }
		[ApiField(required = false)] public string period { get; set; }
		[ApiField(required = false)] public bool active { get; set; }
		[ApiField(required = false)] public string status { get; set; }
		[ApiField(required = false)] public int tier { get; set; }
		[ApiField(required = false)] public string starts { get; set; }
		[ApiField(required = false)] public string expires { get; set; }
		[ApiField(required = false)] public string created_at { get; set; }
		[ApiField(required = false)] public string updated_at { get; set; }
		[ApiField(required = false)] public bool isGift { get; set; }
		[ApiField(required = false)] public bool isBulkGift { get; set; }
		[ApiField(required = false)] public string giftedBy { get; set; }
		[ApiField(required = false)] public string giftedByDisplayName { get; set; }
		/// <summary>
		/// Whether this is null or empty when the field is absent depends on the deserializer, so
		/// check for both.
		/// </summary>
		[ApiField(required = false)] public List<string> licenseGroups { get; set; }
		[ApiField(required = false)] public VendorData vendorData { get;set; }

		/// <summary>
		/// Holds the purchase token apart from the other fields, and ToString leaves it out.
		/// </summary>
		public class VendorData : ApiModel {
			[ApiField(required = false)] public string purchaseToken { get; set; }
		}
		
		/// <summary>
		/// Leaves out starts, isBulkGift, licenseGroups and vendorData, so the purchase token never
		/// reaches this string.
		/// </summary>
		public override string ToString()
		{
			return $"[transactionId: {transactionId}; steamItemId: {steamItemId}; amount: {amount}; description: {description}; store: {store}; period: {period}; active: {active}; status: {status}; tier: {tier}; expires: {expires}; created_at: {created_at}; updated_at: {updated_at}; isGift: {isGift}; giftedBy: {giftedBy}; giftedByDisplayName: {giftedByDisplayName}; ]";
		}
	}
}

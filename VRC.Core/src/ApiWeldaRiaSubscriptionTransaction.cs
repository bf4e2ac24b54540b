/*
 * Response shapes for a store transaction flow. The finalize response and the transaction response
 * both inherit the optional error field, so either can arrive with error set next to its status.
 * The transaction response nests the subscription record and the store transaction, which in turn
 * nests wallet details.
 */
using System;

namespace VRC.Core
{
    public class ApiSteamWeldaRiaFinalizeTransactionResponse : ApiWeldaRiaSubscriptionBaseResponse
    {
		/// <summary>
		/// Raw status text, with no enum mapping here.
		/// </summary>
		[ApiField(required = false)] public string status { get; set; }
    }

	public class ApiSteamWeldaRiaSubscriptionWalletInformation : ApiModel
	{
		[ApiField(required = false)] public string state { get; set; }
		[ApiField(required = false)] public string country { get; set; }
		[ApiField(required = false)] public string currency { get; set; }
		[ApiField(required = false)] public string status { get; set; }
	}

	public class ApiSteamWeldaRiaSubscriptionSteamTransaction : ApiModel
	{
		[ApiField(required = false)] public ApiSteamWeldaRiaSubscriptionWalletInformation walletInfo { get; set; }
		[ApiField(required = false)] public string steamId { get; set; }
		[ApiField(required = false)] public string orderId { get; set; }
		[ApiField(required = false)] public string steamUrl { get; set; }
		[ApiField(required = false)] public string transId { get; set; }
	}

	public class ApiSteamWeldaRiaSubscriptionTransaction : ApiWeldaRiaSubscriptionBaseResponse
    {
		[ApiField(required = false)] public string status { get; set; }
		[ApiField(required = false)] public ApiWeldaRiaSubscription subscription { get; set; }
		/// <summary>
		/// Boolean is the same type as bool, so this reads false when unset.
		/// </summary>
		[ApiField(required = false)] public Boolean sandbox { get; set; }
		[ApiField(required = false)] public string created_at { get; set; }
		[ApiField(required = false)] public string updated_at { get; set; }
		/// <summary>
		/// Nests the store-side transaction with its wallet information.
		/// </summary>
		[ApiField(required = false)] public ApiSteamWeldaRiaSubscriptionSteamTransaction steam { get; set; }
    }
}

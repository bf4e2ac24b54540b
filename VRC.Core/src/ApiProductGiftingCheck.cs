/*
 * Asks the server whether a listing can be gifted to a given receiver and unpacks the answer into
 * plain callback arguments. Check posts listingId and receiverId to economy/gift/check and reads
 * the response as an APIProductGiftingCheck. It then passes its four fields to successCallback in
 * this order: eligibility, reason, eligible product ids, ineligible product ids. On error it logs
 * the code and message.
 */
using System;
using System.Collections.Generic;
using static BestHTTP.JSON.Json;
using UnityEngine;

namespace VRC.Core
{
    public class APIProductGiftingCheck : ApiModel
    {
        /// <summary>
        /// The only field in this class marked required; the others may be absent.
        /// </summary>
        [ApiField(required = true, name = "eligible")]
        public bool Eligible { get; set; }

        [ApiField(required = false, name = "reason")]
        public string Reason { get; set; }

        [ApiField(required = false, name = "eligibleProducts")]
        public List<string> EligibleProducts { get; set; }

        [ApiField(required = false, name = "ineligibleProducts")]
        public List<string> IneligibleProducts { get; set; }
        
        public static void Check(string listingId, string receiverId,
                                 Action<bool, string, List<string>, List<string>> successCallback,
                                 Action<string> errorCallback = null)
        {
            var url = $"economy/gift/check";
            var callbackContainer = new ApiModelContainer<APIProductGiftingCheck>
            {
                OnSuccess = delegate (ApiContainer c) 
                {
                    var productResponse = c.Model as APIProductGiftingCheck;
                    successCallback?.Invoke(productResponse.Eligible,productResponse.Reason,productResponse.EligibleProducts,productResponse.IneligibleProducts);
                },
                OnError = delegate (ApiContainer c)
                {
                    // The code goes only into the log; errorCallback receives just the message
                    // string.
                    int errorCode = c.Code;
                    string errorMessage = c.Error;
                    Logger.LogError($"Could not get Unused Purchased Gift Bundle Details - {errorCode.ToString()} {errorMessage}");
                    errorCallback?.Invoke(errorMessage);
                }
            };

            var valueDict = new Dictionary<string, Token>
            {
                {"listingId", Token.FromObject(listingId)},
                {"receiverId", Token.FromObject(receiverId)}
            };
            API.SendPostRequest(url, callbackContainer, valueDict, null, false, 2, UpdateDelegator.JobPriority.Normal, null);
        }
    }
}

using System.Collections.Generic;
using System.Globalization;
using BestHTTP.JSON;
using static BestHTTP.JSON.Json;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace VRC.Core
{
    /// <summary>
    /// Wraps the token string the server returns for spawning or cloning an item.
    /// </summary>
    public class ApiInventoryJweToken : ApiModel
    {
        private const string ENDPOINT_SPAWN = "inventory/spawn";
        private const string ENDPOINT_CLONE_DIRECT = "inventory/cloning/direct";
        private const string ENDPOINT_CLONE_PEDESTAL = "inventory/cloning/pedestal";
        private const string ENDPOINT_CLONE_TOKEN = "inventory/cloning/use";

        [ApiField(true)]
        public string token { get; set; }

        /// <summary>
        /// Retrieves a JWE token for use with other systems.
        /// </summary>
        /// <param name="id">The inventory item ID.</param>
        /// <param name="onSuccess">Invoked on success with JWE token.</param>
        /// <param name="onError">Invoked on failure with error string.</param>
        public static void RequestSpawnToken(string id, System.Action<ApiInventoryJweToken> onSuccess = null, System.Action<string> onError = null)
        {
            Dictionary<string, BestHTTP.JSON.Json.Token> rData = new Dictionary<string, BestHTTP.JSON.Json.Token>
            {
                {nameof(id), id}
            };

            ApiModelContainer<ApiInventoryJweToken> container = new ApiModelContainer<ApiInventoryJweToken>
            {
                OnSuccess = c => onSuccess?.Invoke(c.Model as ApiInventoryJweToken),
                OnError = c => onError?.Invoke(c.Error)
            };

            // The item id is sent as a query parameter on a GET request.
            API.SendGetRequest(ENDPOINT_SPAWN, container, rData, true);
        }

        /// <summary>
        /// Shares an item with a list of users.
        /// </summary>
        /// <param name="id">inventory item ID</param>
        /// <param name="userIds">List of user IDs to share the item with</param>
        /// <param name="onSuccess">Invoked on success.</param>
        /// <param name="onError">Invoked on failure with error string.</param>
        public static void RequestDirectShareToken(string id, List<string> userIds, System.Action onSuccess = null, System.Action<string> onError = null)
        {
            Dictionary<string, Token> rData = new Dictionary<string, Token>
            {
                {"itemId", id},
                {"users", Token.FromObject(userIds)}
            };

            ApiModelContainer<ApiInventoryJweToken> container = new ApiModelContainer<ApiInventoryJweToken>
            {
                OnSuccess = _ => onSuccess?.Invoke(),
                OnError = c => onError?.Invoke(c.Error)
            };

            API.SendPostRequest(ENDPOINT_CLONE_DIRECT, container, rData, null, false, 2);
        }

        /// <summary>
        /// Retrieves a JWE token for use with other systems.
        /// </summary>
        /// <param name="id">inventory item ID</param>
        /// <param name="duration">Time in seconds for the item to exist on the world.</param>
        /// <param name="onSuccess">Invoked on success with JWE token.</param>
        /// <param name="onError">Invoked on failure with error string.</param>
        public static void RequestPedestalShareToken(string id, int duration, System.Action<ApiInventoryJweToken> onSuccess = null, System.Action<string> onError = null)
        {
            // Only 0 and 90 are accepted; 0 is sent as "43200" and 90 as "90". Any other value
            // fails on the spot with no request sent.
            switch (duration) {
            case 0:
            case 90:
                Dictionary<string, Token> rData = new() {
                    { "itemId", id },
                    { "duration", duration == 0 ? "43200" : duration.ToString(CultureInfo.InvariantCulture) }
                };

                ApiModelContainer<ApiInventoryJweToken> container = new() {
                    OnSuccess = c => onSuccess?.Invoke(c.Model as ApiInventoryJweToken),
                    OnError = c => onError?.Invoke(c.Error)
                };

                API.SendGetRequest(ENDPOINT_CLONE_PEDESTAL, container, rData);
                break;
            default:
                onError?.Invoke($"Invalid duration:{duration}");
                break;
            }
        }

        /// <summary>
        /// Invokes clone of this token to a user inventory.
        /// </summary>
        /// <param name="onSuccess">Invoked on success.</param>
        /// <param name="onError">Invoked on failure with error string.</param>
        public void RequestClone(System.Action onSuccess = null, System.Action<string> onError = null)
        {
            ApiModelContainer<ApiInventoryJweToken> container = new ApiModelContainer<ApiInventoryJweToken>
            {
                OnSuccess = c => onSuccess?.Invoke(),
                OnError = c => onError?.Invoke(c.Error)
            };

            Dictionary<string, Token> rData = new Dictionary<string, Token>
            {
                { nameof(token), token }
            };

            // Posts this instance's token; it must already hold the token from an earlier
            // response.
            API.SendPostRequest(ENDPOINT_CLONE_TOKEN, container, rData, null, false, 2);
        }
    }
}

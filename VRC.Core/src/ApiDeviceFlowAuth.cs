/*
 * Defines two ApiModel shapes for a device-authorization login: the first gives a device code, a
 * user code to enter at a verification address, its lifetime and a polling interval; the second
 * carries the resulting access and refresh tokens.
 */
using VRC.Core;

namespace VRC.Core
{
    public class DiscordDeviceCodeResponse : ApiModel
    {
        [ApiField(required = false)]
        public string device_code { get; set; }
        [ApiField(required = false)]
        public string user_code { get; set; }
        [ApiField(required = false)]
        public string verification_uri { get; set; }
        [ApiField(required = false)]
        public string verification_uri_complete { get; set; }
        /// <summary>
        /// In the OAuth device flow these names follow, expires_in and interval are whole seconds.
        /// </summary>
        [ApiField(required = false)]
        public int expires_in { get; set; }
        [ApiField(required = false)]
        public int interval { get; set; }
    }
    public class DiscordAccessTokenResponse : ApiModel
    {
        [ApiField(required = false)]
        public string access_token { get; set; }
        [ApiField(required = false)]
        public string token_type { get; set; }
        [ApiField(required = false)]
        public int expires_in { get; set; }
        [ApiField(required = false)]
        public string refresh_token { get; set; }
        [ApiField(required = false)]
        public string scope { get; set; }
    }
}

/*
 * Models a user's pending request or invite for a group. Its static CancelRequest withdraws a join
 * request by sending DELETE to the group's requests route.
 */
using System;

namespace VRC.Core
{
    public class APIGroupInvite : ApiModel
    {
        [ApiField(required = false)]
        public string groupId { get; set; }
        [ApiField(required = false)]
        public string userId { get; set; }
        [ApiField(required = false)]
        public string state { get; set; }
        
        public static void CancelRequest(string userId, string groupId, Action onSuccess = null, Action<string> onError = null)
        {
            var route = $"groups/{groupId}/requests";

            var container = new ApiContainer
            {
                OnSuccess = _ => onSuccess?.Invoke(),
                OnError = c => onError?.Invoke(c.Error),
            };
            // Success and failure are reported only through the optional callbacks, and the
            // response body is not passed on.
            API.SendDeleteRequest(route, container, null);
        }
    }
}

/*
 * Models a group announcement post from the API and lets the caller mark it as read for the
 * current member. SetLastPostReadAt needs both groupId and the inherited id to be set. It then
 * builds the route from them and sends a PUT with no body. The outcome is passed on through the
 * optional callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRC.Core
{
    public class APIGroupAnnouncement : ApiModel
    {
        [ApiField(required = false)]
        public string groupId { get; set; }

        [ApiField(required = false)]
        public string authorId { get; set; }

        [ApiField(required = false)]
        public string title { get; set; }

        [ApiField(required = false)]
        public string text { get; set; }

        [ApiField(required = false)]
        public string imageUrl { get; set; }

        [ApiField(required = false)]
        public string visibility { get; set; }

        [ApiField(required = false)]
        public DateTime createdAt { get; set; }

        [ApiField(required = false)]
        public DateTime updatedAt { get; set; }

        [ApiField(required = false)]
        public List<string> roleIds { get; set; }
        
        public void SetLastPostReadAt(Action onSuccess = null, Action<string> onError = null)
        {
            // Both guards log and return without calling onError, so a caller waiting on a
            // callback hears nothing when an ID is missing.
            if (string.IsNullOrEmpty(groupId))
            {
                Debug.LogError("This group doesn't have an ID");
                return;
            }

            if (string.IsNullOrEmpty(id))
            {
                Debug.LogError("This announcement doesn't have an ID");
                return;
            }

            var container = new ApiContainer
            {
                OnSuccess = _ => onSuccess?.Invoke(),
                OnError = c => onError?.Invoke(c.Error),
            };
            API.SendPutRequest<ApiContainer>($"groups/{groupId}/member/post/{id}", container);
        }
    }
}

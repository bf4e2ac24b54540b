/*
 * Represents one user's membership in a group. It carries member data (roles, visibility,
 * subscription and read markers) and group summary fields, plus optional nested user and group
 * objects. Static calls list a user's memberships and fetch the one they represent. Instance calls
 * change this membership's visibility and load the full group, building their routes from groupId
 * and userId, so those must be set first. Results come back only through optional callbacks.
 */
using System;
using System.Collections.Generic;
using static BestHTTP.JSON.Json;
using UnityEngine;

namespace VRC.Core
{
    public class APIGroupMember : ApiModel
    {
        public APIGroupMember()
        {
        }
        
        /// <summary>
        /// Starts as true on construction, while every other flag here starts false.
        /// </summary>
        [ApiField(required = false)]
        public bool isSubscribedToEventAnnouncements { get; set; } = true;
        
        [ApiField(required = false)]
        public string groupId { get; set; }

        [ApiField(required = false)]
        public string userId { get; set; }

        [ApiField(required = false)]
        public List<string> roleIds { get; set; }

        [ApiField(required = false)]
        public List<string> mRoleIds { get; set; }

        [ApiField(required = false)]
        public List<string> permissions { get; set; }

        [ApiField(required = false)]
        public string memberVisibility { get; set; }

        [ApiField(required = false)]
        public string membershipStatus { get; set; }

        [ApiField(required = false)]
        public bool isRepresenting { get; set; }

        [ApiField(required = false)]
        public bool mutualGroup { get; set; }

        [ApiField(required = false)]
        public string name { get; set; }

        [ApiField(required = false)]
        public string ownerId { get; set; }

        [ApiField(required = false)]
        public string shortCode { get; set; }

        [ApiField(required = false)]
        public string discriminator { get; set; }

        [ApiField(required = false)]
        public string iconUrl { get; set; }

        [ApiField(required = false)]
        public string bannerUrl { get; set; }

        [ApiField(required = false)]
        public string privacy { get; set; }

        [ApiField(required = false)]
        public string visibility { get; set; }
        
        [ApiField(required = false)]
        public bool isSubscribedToAnnouncements { get; set; }

        [ApiField(required = false)]
        public int memberCount { get; set; }

        [ApiField(required = false)]
        public DateTime joinedAt { get; set; }

        [ApiField(required = false)]
        public DateTime bannedAt { get; set; }

        [ApiField(required = false)]
        public DateTime lastPostReadAt { get; set; }

        [ApiField(required = false)]
        public DateTime lastPostCreatedAt { get; set; }

        [ApiField(required = false)]
        public APIUser user { get; set; }

        [ApiField(required = false)]
        public APIGroup group { get; set; }

        public static void GetMemberships(string userId, Action<APIGroupMemberList> onSuccess = null, Action<string> onError = null)
        {
            // A null or empty user ID is rejected locally with a log entry, and neither callback
            // fires.
            if (string.IsNullOrEmpty(userId))
            {
                Debug.LogError("No user ID supplied, cancelling request");
                return;
            }
            var route = $"users/{userId}/groups";
            var container = new ApiModelListContainer<APIGroupMember>();
            container.OnSuccess = c =>
            {
                // The models are read from the container captured by the closure, not from the
                // callback argument. If ResponseModels is not a List<APIGroupMember>, the cast
                // gives null and the wrapper's members is null.
                var memberList = new APIGroupMemberList { members = container.ResponseModels as List<APIGroupMember> };
                onSuccess?.Invoke(memberList);
            };
            container.OnError = c => onError?.Invoke(c.Error);
            API.SendGetRequest<ApiModelListContainer<APIGroupMember>>(route, container);
        }
        
        public void SetVisibility(string state, Action<APIGroupMember> onSuccess = null, Action<string> onError = null)
        {
            // The route uses this member's groupId and userId. The new visibility travels in the
            // PUT body under "visibility". The updated member is passed back, or null if the
            // response model is of another type.
            var route = $"groups/{groupId}/members/{userId}";
            var data = new Dictionary<string, Token>()
            {
                {"visibility", Token.FromObject<string>(state) },
            };
            var container = new ApiModelContainer<APIGroupMember>();
            container.OnSuccess = _ => onSuccess?.Invoke(container.Model as APIGroupMember);
            container.OnError = c => onError?.Invoke(c.Error);
            API.SendPutRequest(route, container, data);
        }
        
        public void FetchGroup(Action<APIGroup> onSuccess = null, Action<string> onError = null, bool disableCache = false)
        {
            // includeRoles=true is part of the query string, and disableCache is forwarded
            // unchanged to SendGetRequest.
            var route = $"groups/{groupId}?includeRoles=true";
            var container = new ApiModelContainer<APIGroup>
            {
                OnSuccess = c => onSuccess?.Invoke(c.Model as APIGroup),
                OnError = c => onError?.Invoke(c.Error),
            };
            API.SendGetRequest(route, container, null, disableCache);
        }
     
        public static void GetRepresentation(string userId, Action<APIGroupMember> onSuccess = null, Action<string> onError = null)
        {
            // Fetches the single membership the user represents. Unlike GetMemberships, there is
            // no local check for an empty userId, so the request is sent with whatever route
            // results.
            var route = $"users/{userId}/groups/represented";
            var container = new ApiModelContainer<APIGroupMember>
            {
                OnSuccess = c => onSuccess?.Invoke(c.Model as APIGroupMember),
                OnError = c => onError?.Invoke(c.Error),
            };
            API.SendGetRequest(route, container);
        }
    }
}

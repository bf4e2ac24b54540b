using System;
using System.Collections.Generic;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    public class APIGroupLocations : ApiModel
    {
        /// <summary>
        /// Fetches group instances for a user and indexes them by owner ID before handing them
        /// back.
        /// </summary>
        public static void GetLocations(string userId, Action<APIGroupLocations> success, Action<string> error = null)
        {
            var c = new ApiModelContainer<APIGroupLocations>
            {
                OnSuccess = c =>
                {
                    var location = c.Model as APIGroupLocations;
                    if (location != null)
                    {
                        // Rebuilt on every successful fetch, so it always matches the instances
                        // just received.
                        location.sortedLocations = new Dictionary<string, IList<ApiWorldInstance>>();
                        if (location.instances != null)
                            foreach (var apiWorldInstance in location.instances)
                            {
                                var instance = apiWorldInstance;
                                // Groups instances by ownerId; an instance with a null ownerId
                                // would throw from the dictionary.
                                if (location.sortedLocations.TryGetValue(instance.ownerId, out var value))
                                    value.Add(instance);
                                else
                                    location.sortedLocations.Add(instance.ownerId, new List<ApiWorldInstance> {instance});
                            }

                        success?.Invoke(location);
                    }
                    else
                    {
                        // A response that is not an APIGroupLocations reports an empty error
                        // string.
                        error?.Invoke("");
                    }
                },
                OnError = c => error?.Invoke(c.Error)
            };
            API.SendGetRequest($"users/{userId}/instances/groups", c);
        }

        [ApiField]
        public DateTime fetchedAt { get; set; }
        [ApiField]
        public List<ApiWorldInstance> instances { get; set; }
        /// <summary>
        /// Not an ApiField, so it is only filled by GetLocations.
        /// </summary>
        public Dictionary<string, IList<ApiWorldInstance>> sortedLocations;
    }
}

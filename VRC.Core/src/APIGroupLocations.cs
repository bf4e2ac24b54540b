/*
 * Fetches the group instances visible to a user and indexes them by owner. GetLocations sends the
 * GET request. On success it rebuilds sortedLocations from the mapped instances list before
 * handing the model to the success callback. sortedLocations is not an API field and is filled
 * only here.
 */
using System;
using System.Collections.Generic;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    public class APIGroupLocations : ApiModel
    {
        public static void GetLocations(string userId, Action<APIGroupLocations> success, Action<string> error = null)
        {
            var container = new ApiModelContainer<APIGroupLocations>
            {
                OnSuccess = c =>
                {
                    var locations = c.Model as APIGroupLocations;
                    // If the response model is not an APIGroupLocations, the error callback gets
                    // an empty message and success is never called.
                    if (locations != null)
                    {
                        // A new dictionary is made on every success, so a missing instances list
                        // gives an empty map rather than null.
                        locations.sortedLocations = new Dictionary<string, IList<ApiWorldInstance>>();
                        if (locations.instances != null)
                            foreach (var instance in locations.instances)
                            {
                                // Grouping example: instances i1, i2, i3 owned by A, B, A give {A:
                                // [i1, i3], B: [i2]}, keeping arrival order within each owner.
                                if (locations.sortedLocations.TryGetValue(instance.ownerId, out var ownerInstances))
                                    ownerInstances.Add(instance);
                                else
                                    locations.sortedLocations.Add(instance.ownerId, new List<ApiWorldInstance> {instance});
                            }

                        success?.Invoke(locations);
                    }
                    else
                    {
                        error?.Invoke("");
                    }
                },
                OnError = c => error?.Invoke(c.Error)
            };
            API.SendGetRequest($"users/{userId}/instances/groups", container);
        }

        [ApiField]
        public DateTime fetchedAt { get; set; }
        [ApiField]
        public List<ApiWorldInstance> instances { get; set; }
        public Dictionary<string, IList<ApiWorldInstance>> sortedLocations;
    }
}

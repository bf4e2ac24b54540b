/*
 * Joins and leaves a server-side queue for a world instance, and remembers which instance the
 * queue belongs to. JoinQueue posts to the queue endpoint of whatever location it is given.
 * SetQueue stores the instance in queueInstance, either fetched by ID or passed in directly.
 * LeaveQueue builds its DELETE path from queueInstance, so one of the SetQueue overloads must run
 * before it; JoinQueue does not set that field.
 */
using System;

namespace VRC.Core
{
    public class APIQueue
    {
        public ApiWorldInstance queueInstance;

        public void JoinQueue(string location, Action onSuccess)
        {
            var joinAction = new ApiContainer
            {
                OnSuccess = c =>
                    {
                        onSuccess.Invoke();
                    }
            };

            // Only success is reported back, because the container sets only OnSuccess.
            API.SendPostRequest($"instances/{location}/queue", joinAction, null, null, false, 2, UpdateDelegator.JobPriority.ApiMetadata);
        }

        public void SetQueue(string instanceID, Action<APIQueue> onSuccess, Action<string> onError)
        {
            ApiWorldInstance.CreateOrFetch(instanceID, w =>
            {
                // The field is assigned before the callback runs, so the callback can read
                // this.queueInstance at once.
                queueInstance = w;
                onSuccess.Invoke(this);
            },
            e =>
            {
                // The caller gets a fixed message; the fetch error passed in as e is not
                // forwarded.
                onError.Invoke("Failed loading world instance in OnQueueReceived!");
            });
        }

        public void SetQueue(ApiWorldInstance instance)
        {
            queueInstance = instance;
        }

        public void LeaveQueue(Action onSuccess = null)
        {
            ApiContainer leaveAction = new ApiContainer
            {
                OnSuccess = (c) =>
                {
                    onSuccess?.Invoke();
                }
            };

            // The location comes from the stored instance, not from an argument; queueInstance
            // must be non-null here.
            API.SendDeleteRequest($"instances/{queueInstance.location}/queue", leaveAction, null, null, false, UpdateDelegator.JobPriority.ApiMetadata);
        }
    }
}

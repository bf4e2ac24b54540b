/*
 * Loads the config from the API's "config" endpoint. On success the response is flattened into the
 * base class's dictionary and onFetched runs. On failure the error is logged, onError runs and any
 * config loaded earlier stays as it was.
 */
#nullable enable

using System;
using System.Linq;
using VRC.Core;

namespace VRC.Core
{
public class RemoteConfig : BaseConfig
{
    protected override void FetchConfig(Action? onFetched = null, Action? onError = null)
    {
        API.SendRequest("config",
            BestHTTP.HTTPMethods.Get, new ApiDictContainer {
            OnSuccess = c =>
            {
                var resultDict = (c as ApiDictContainer).ResponseDictionary;
                // Each entry's wrapped node is unwrapped to its raw Value, and the result replaces
                // the whole previous dictionary.
                config = resultDict.ToDictionary(kv => kv.Key, kv => kv.Value.Value);
                onFetched?.Invoke();
            },
            OnError = c =>
            {
                Logger.LogError($"Could not fetch fresh config file. Using cached if available.");
                onError?.Invoke();
            },
        });
    }
}
}

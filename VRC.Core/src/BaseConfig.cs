/*
 * Read-only access to a key/value configuration held in one dictionary, which a subclass fills
 * through FetchConfig when Init runs for the first time or with reload set. Every getter first
 * checks that the dictionary exists. If it does not, the getter logs an error and returns its
 * default value, an empty collection or false; only GetObjectAtPath throws instead. The typed
 * getters expect JSON-style values with numbers stored as double, and they fall back to the
 * caller's default when a key is missing.
 */
#nullable enable

using System;
using System.Collections.Generic;
using BestHTTP.JSON;
using static BestHTTP.JSON.Json;
using UnityEngine.Assertions;
using VRC.Core.Config.Interfaces;

namespace VRC.Core;

public abstract class BaseConfig : IReadOnlyConfig
{
    /// <summary>
    /// Shared empty results for a missing key or an unloaded config, so GetList and GetDictionary
    /// return an empty collection rather than null in those cases.
    /// </summary>
    private static readonly IReadOnlyList<object>             EmptyList       = new List<object>().AsReadOnly();
    private static readonly IReadOnlyDictionary<string,object> EmptyDictionary = new Dictionary<string,object>();

    /// <summary>
    /// Null until a subclass's FetchConfig assigns it; IsInitialized treats null as not loaded.
    /// </summary>
    protected Dictionary<string, object>? config;

    protected abstract void FetchConfig(Action? onFetched = null, Action? onError = null);

    /// <summary>
    /// Precondition: config must be non-null, so every caller checks IsInitializedInternal first. A
    /// key stored with a null value gives the same null as a missing key.
    /// </summary>
    private object? GetValue(string key)
    {
        if (config.ContainsKey(key)) return config[key];

        return null;
    }

    /// <summary>
    /// Fetches when nothing is loaded or reload is set; otherwise onInit runs immediately. When a
    /// fetch happens, the callbacks run whenever FetchConfig invokes them.
    /// </summary>
    public void Init(Action? onInit = null, Action? onError = null, bool reload = false)
    {
        if (!IsInitialized() || reload)
        {
            FetchConfig(onInit, onError);
        }
        else
        {
            onInit?.Invoke();
        }
    }

    public bool HasKey(string key)
    {
        var value = false;
        // A key that is present but mapped to null counts as absent.
        if (IsInitializedInternal()) value = GetValue(key) != null;

        return value;
    }

    public object? GetObject(string key)
    {
        object? value = null;
        if (IsInitializedInternal() && HasKey(key)) value = GetValue(key);

        return value;
    }

    public string? GetString(string key, string? defaultVal = null)
    {
        var value = defaultVal;
        // Any stored value is turned into text with ToString, so numbers or bools are returned as
        // strings rather than rejected.
        if (IsInitializedInternal() && HasKey(key)) value = GetValue(key).ToString();

        return value;
    }

    public int GetInt(string key, int defaultVal = 0)
    {
        var value = defaultVal;
        if (IsInitializedInternal() && HasKey(key))
        {
            var configValue = GetValue(key);
            // Numbers arrive as double, and only whole values convert. Example: 3.0 gives 3, while
            // 3.5 or the string "3" logs an error and keeps defaultVal.
            if (!(configValue is double d) || (int) d != d)
            {
                UnityEngine.Debug.LogError($"Config: {key} is not an int");
            }
            else
            {
                value = (int) d;
            }
        }

        return value;
    }

    public bool GetBool(string key, bool defaultVal = false)
    {
        var value = defaultVal;
        if (IsInitializedInternal() && HasKey(key))
        {
            var configValue = GetValue(key);
            if (!(configValue is bool b))
            {
                UnityEngine.Debug.LogError($"Config: {key} is not a bool");
            }
            else
            {
                value = b;
            }
        }

        return value;
    }

    public float GetFloat(string key, float defaultVal = 0)
    {
        var value = defaultVal;
        if (IsInitializedInternal() && HasKey(key))
        {
            var configValue = GetValue(key);
            // Unlike GetInt and GetBool, a value that is not a double is ignored without logging,
            // and defaultVal is returned.
            if (configValue is double d) value = (float) d;
        }

        return value;
    }

    public IReadOnlyList<object> GetList(string key)
    {
        if (IsInitializedInternal())
        {
            var list = GetValue(key);
            // A non-null value is cast directly, so a stored value that is not a list throws here
            // instead of falling back to EmptyList.
            if (list != null) return (IReadOnlyList<object>)list;
        }
        return EmptyList;
    }

    public IReadOnlyDictionary<string, object> GetDictionary(string key)
    {
        if (IsInitializedInternal())
        {
            // The as cast makes a value of any other type fall back to EmptyDictionary.
            var dict = GetValue(key) as IReadOnlyDictionary<string, object>;
            if (dict != null) return dict;
        }

        return EmptyDictionary;
    }

    public List<Dictionary<string, string>> GetListOfDictionaries(string key)
    {
        var result = new List<Dictionary<string, string>>();

        if (IsInitializedInternal())
        {
            var listOfDicts = GetValue(key);
            if (listOfDicts != null)
            {
                // Null entries are skipped. If a cast fails partway, the error is logged and the
                // dictionaries converted before the failure are still returned.
                try
                {
                    var listOfObject = (IReadOnlyList<object>)listOfDicts;
                    if (listOfObject != null)
                    {
                        foreach (var dict in listOfObject)
                        {
                            if (dict != null)
                            {
                                var strDict = Tools.ObjDictToStringDict((IReadOnlyDictionary<string,object>)dict);
                                
                                result.Add(strDict);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError("Failed casting type from Config - " + e);
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// Walks slash-separated keys through nested JObjects. For "a/b/c", the top-level "a" must be a
    /// non-empty JObject and "b" an object inside it; the value of "c" in that object is returned.
    /// A single segment returns the JObject itself. An empty path or an unloaded config throws, and
    /// any lookup failure is logged and then rethrown.
    /// </summary>
    public object? GetObjectAtPath(string path)
    {
        if (path == "")
        {
            throw new ArgumentException("The path argument is empty");
        }
        if (!IsInitializedInternal())
        {
            throw new InvalidOperationException("The config is not initialized");
        }
        var elements = path.Split('/');
        try
        {
            var jObj = GetObject(elements[0]) as JObject;
            if (jObj == null || jObj.Equals(JObject.Empty))
            {
                throw new InvalidOperationException("\"" + elements[0] + "\" is not a valid JObject in the path");
            }

            if (elements.Length == 1)
            {
                return jObj;
            }
            
            for (var i = 1; i < elements.Length - 1; i++)
            {
                jObj = jObj[elements[i]].TryGetObject();
                if (jObj == null)
                {
                    throw new InvalidOperationException("\"" + elements[i] + "\" is not a valid JObject in the path");
                }
            }

            return jObj[elements[elements.Length - 1]].Value;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"Failed getting value from path: {path} with error: {e}");
            throw;
        }
    }

    /// <summary>
    /// Gives the same answer as IsInitialized, but also logs an error naming the concrete config
    /// type, so a getter called before Init leaves a trace.
    /// </summary>
    private bool IsInitializedInternal()
    {
        if (config == null)
        {
            UnityEngine.Debug.LogError($"Tried querying config {GetType().FullName} before init");
        }
        return IsInitialized();
    }
    
    public bool IsInitialized()
    {
        return config != null;
    }

    /// <summary>
    /// Returns false with default(T) when the config is unloaded, the key is missing or null, or
    /// the stored value is not a T. No conversion is tried, so asking for an int fails for a value
    /// stored as double.
    /// </summary>
    public bool TryGet<T>(string key, out T value)
    {
        if (IsInitializedInternal())
        {
            var configValue = GetValue(key);
            if (configValue != null && configValue is T typedValue)
            {
                value = typedValue;
                return true;
            }
        }

        value = default;
        return false;
    }
}

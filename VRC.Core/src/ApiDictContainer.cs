using BestHTTP;
using BestHTTP.JSON;
using System;
using System.Collections.Generic;
using System.Linq;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    /// <summary>
    /// A basic container that will cache anything cachable in the response.
    /// </summary>
    public class ApiDictContainer : ApiContainer, ApiCacheObject
    {
        /// <summary>
        /// The generic dictionary for the response data.
        /// </summary>
        public IReadOnlyDictionary<string, Token> ResponseDictionary => Data as IReadOnlyDictionary<string, Token> ?? EmptyDictionary;
        
        /// <summary>
        /// Shared and read-only, so a non-object Data gives an empty view instead of null.
        /// </summary>
        static readonly IReadOnlyDictionary<string, Token> EmptyDictionary = new Dictionary<string, Token>();
        

        #region Cacheability Variables
        /// <summary>
        ///     If this object will be cached, how long should the cache live in seconds.<br/>
        ///     If this number is 0 or below, the object will not be cached.<br/>
        /// </summary>
        public float cacheLifetime { get; set; }

        /// <summary>
        /// When the cache should be invalided, only used on objects created locally not via a seperate API request.
        /// </summary>
        public long? ExpiryTime { get; set; }

        /// <summary>
        /// Kept so Clone can build a copy with the same checks.
        /// </summary>
        private string[] requiredFields { get; set; }

        #endregion


        /// <summary>
        /// The enum's member names become the required keys.
        /// </summary>
        public ApiDictContainer(Enum requiredFields) : this(System.Enum.GetNames(requiredFields.GetType()))
        {
        }

        public ApiDictContainer(params string[] requiredFields)
        {
            this.requiredFields = requiredFields;
        }

        /// <summary>
        ///     Makes sure the response decodes to a dictionary and contains every required field.
        /// </summary>
        protected override bool Validate(bool success, Func<byte[]> readData, Func<string> readTextData)
        {
            //Only continue if super validation succeeds
            if (!base.Validate(success, readData, readTextData))
            {
                return false;
            }

            //Validate data as a json dictionary
            string text = readTextData();
            // Anything but a JSON object, including an array or null, fails.
            var dict = Decode(text);
            if (dict.Type != TokenType.Object)
            {
                Error = "Could not decode dictionary from:\n" + text;
                return false;
            }
            // Data must be set before the missing-field check, because ResponseDictionary reads
            // it.
            Data = dict.Object;

            //Check for any missing properties based on the provided required fields
            var missingFields = requiredFields.Where(f => !ResponseDictionary.ContainsKey(f)).ToArray();
            // All missing keys are listed at once, for example "Response was missing id, name."
            if (missingFields.Length > 0)
            {
                Error = $"Response was missing {string.Join(", ", missingFields)}.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// A lifetime of 0 or less turns caching off.
        /// </summary>
        public bool ShouldCache() => cacheLifetime > 0;

        /// <summary>
        /// Cached entries stay across level loads.
        /// </summary>
        public bool ShouldClearOnLevelLoad() => false;

        public float GetLifeSpan() => cacheLifetime;

        /// <summary>
        /// Copies with the same required fields so the clone checks the same keys.
        /// </summary>
        public ApiCacheObject Clone()
        {
            var container = new ApiDictContainer(requiredFields);
            container.setFromContainer(this);
            return container;
        }
    }
}

/*
 * Describes one platform's build of an admin asset bundle and derives a cache id from its asset
 * URL and version.
 */
using static BestHTTP.JSON.Json;
using UnityEngine;
using BestHTTP.Timings;
using JetBrains.Annotations;

namespace VRC.Core
{
    public class ApiAdminAssetBundleFile : ApiModel
    {
        [ApiField(required = true)]
        public string assetUrl { get; set; }

        [ApiField(required = true)]
        public string unityVersion { get; set; }

        [ApiField(required = true)]
        public string platform { get; set;}
        
        [ApiField(required = false)]
        public int assetVersion { get; set; }
        
        /// <summary>
        /// Hashes the URL with the version appended. For example, URL x with version 3 hashes the
        /// string x3, so bumping the version changes the id. A null or empty URL yields an empty
        /// id.
        /// </summary>
        public override string GetCacheId(string cacheCalculationAssetUrl)
        {
            if ( string.IsNullOrEmpty(cacheCalculationAssetUrl) )
            {
                return string.Empty;
            }

            return (cacheCalculationAssetUrl + assetVersion).GetHashCode().ToString();
        }
    }
}

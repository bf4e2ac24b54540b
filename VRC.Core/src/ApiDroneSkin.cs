/*
 * Names a drone skin and the two asset bundle ids it uses, one of them for the viewfinder.
 */
using JetBrains.Annotations;

namespace VRC.Core
{
    [PublicAPI]
    public class ApiDroneSkin : ApiModel
    {
        [ApiField]
        public string name { get; set; }
        [ApiField]
        public string assetBundleId { get; set; }
        [ApiField]
        public string viewfinderAssetBundleId { get; set; }
    }
}

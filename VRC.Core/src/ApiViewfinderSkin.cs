/*
 * Pairs a viewfinder skin's name with its asset bundle id.
 */
namespace VRC.Core
{
    public class ApiViewfinderSkin : ApiModel
    {
        [ApiField] public string name { get; set; }
        [ApiField] public string assetBundleId { get; set; }
    }
}

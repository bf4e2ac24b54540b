using System;

namespace VRC.Core
{
    public static class NetworkRegionExtensions
    {
        /// <summary>
        /// Reads the value of a location's region tag, e.g. "eu" from "~region(eu)". Any other text
        /// throws.
        /// </summary>
        public static NetworkRegion ToNetworkRegion(this string value)
        {
            switch (value)
            {
                case "us":
                    return NetworkRegion.US;

                case "use":
                    return NetworkRegion.USEast;

                case "eu":
                    return NetworkRegion.Europe;

                case "jp":
                    return NetworkRegion.Japan;

                default:
                    throw new Exception("Argument not handled in switch: " + value);
            }
        }

        /// <summary>
        /// Produces exactly the text ToNetworkRegion accepts, so the two round-trip.
        /// </summary>
        public static string ToApiString(this NetworkRegion value)
        {
            switch (value)
            {
                case NetworkRegion.US:
                    return "us";

                case NetworkRegion.USEast:
                    return "use";

                case NetworkRegion.Europe:
                    return "eu";

                case NetworkRegion.Japan:
                    return "jp";

                default:
                    throw new Exception("Argument not handled in switch: " + value.ToString());
            }
        }
    }
}

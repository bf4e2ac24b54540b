/*
 * Converts favorite privacy values to and from their lowercase API strings, so ToApiString undoes
 * ToFavoritePrivacy for the three handled values; anything else throws.
 */
using System;

namespace VRC.Core
{
    public static class FavoritePrivacyExtensions
    {
        public static FavoritePrivacy ToFavoritePrivacy(this string value)
        {
            // Matching is exact and case-sensitive, so "Friends", an empty string or null falls to
            // the default and throws instead of returning a fallback.
            switch (value)
            {
                case "friends":
                    return FavoritePrivacy.Friends;

                case "private":
                    return FavoritePrivacy.Private;

                case "public":
                    return FavoritePrivacy.Public;

                default:
                    throw new Exception("Argument not handled in switch: " + value);
            }
        }

        public static string ToApiString(this FavoritePrivacy value)
        {
            switch (value)
            {
                case FavoritePrivacy.Friends:
                    return "friends";

                case FavoritePrivacy.Private:
                    return "private";

                case FavoritePrivacy.Public:
                    return "public";

                default:
                    // Reached for any enum value not listed above, such as one cast from an
                    // unlisted integer.
                    throw new Exception("Argument not handled in switch: " + value.ToString());
            }
        }
    }
}

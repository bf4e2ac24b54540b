/*
 * Maps favorite types to and from their lowercase API strings, each direction inverting the other
 * for avatar, world and friend.
 */
using System;

namespace VRC.Core
{
    public static class FavoriteTypeExtensions
    {
        public static FavoriteType ToFavoriteType(this string value)
        {
            // Comparison is exact and case-sensitive, so "World", an empty string or null throws
            // instead of mapping.
            switch (value)
            {
                case "avatar":
                    return FavoriteType.Avatar;

                case "world":
                    return FavoriteType.World;

                case "friend":
                    return FavoriteType.Friend;

                default:
                    throw new Exception("Argument not handled in switch: " + value);
            }
        }

        public static string ToApiString(this FavoriteType value)
        {
            switch (value)
            {
                case FavoriteType.Avatar:
                    return "avatar";

                case FavoriteType.World:
                    return "world";

                case FavoriteType.Friend:
                    return "friend";

                default:
                    // Any enum value without a case here throws, so an added member needs a case
                    // in both methods.
                    throw new Exception("Argument not handled in switch: " + value.ToString());
            }
        }
    }
}

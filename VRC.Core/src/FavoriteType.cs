/*
 * What a favorite refers to; Avatar is the zero value.
 */
namespace VRC.Core
{
    public enum FavoriteType
    {
        Avatar,
        World,
        Friend
    }
}

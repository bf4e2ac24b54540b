/*
 * Privacy levels for favorites; Friends is the zero value, so default is Friends.
 */
namespace VRC.Core
{
    public enum FavoritePrivacy
    {
        Friends,
        Private,
        Public
    }
}

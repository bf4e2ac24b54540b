using System;

namespace VRC.Core
{
    public static class InstanceAccessTypeExtensions
    {
        /// <summary>
        /// Reads the access tags of a location ("hidden", "friends", "private", "group") and
        /// "public". Invite-plus has no text of its own: it is "private" plus a canRequestInvite
        /// flag. Any other text throws.
        /// </summary>
        public static InstanceAccessType ToInstanceAccessType(this string value)
        {
            switch (value)
            {
                case "public":
                    return InstanceAccessType.Public;

                case "hidden":
                    return InstanceAccessType.FriendsOfGuests;

                case "friends":
                    return InstanceAccessType.FriendsOnly;

                case "private":
                    return InstanceAccessType.InviteOnly;

                case "group":
                    return InstanceAccessType.Group;

                default:
                    throw new Exception("Argument not handled in switch: " + value);
            }
        }

        /// <summary>
        /// Inverse of ToInstanceAccessType; InvitePlus gives "private", like InviteOnly.
        /// </summary>
        public static string ToApiString(this InstanceAccessType value)
        {
            switch (value)
            {
                case InstanceAccessType.Public:
                    return "public";

                case InstanceAccessType.FriendsOfGuests:
                    return "hidden";

                case InstanceAccessType.FriendsOnly:
                    return "friends";

                case InstanceAccessType.InviteOnly:
                case InstanceAccessType.InvitePlus:
                    return "private";

                case InstanceAccessType.Group:
                    return "group";

                default:
                    throw new Exception("Argument not handled in switch: " + value.ToString());
            }
        }
    }
}

/*
 * Turns a group access string into a display label, falling back to plain "Group" for anything
 * unmatched.
 */
namespace VRC.Core
{
    public static class GroupInstanceAccessType
    {
        public const string Public = "public";
        public const string Plus = "plus";
        public const string Members = "members";

        public static string GetInstanceWithAccessType(string groupAccessType)
        {
            switch (groupAccessType)
            {
                case Public:
                    return "Group Public";
                case Plus:
                    return "Group+";
                // Members, null and unknown strings all land here and yield "Group".
                default:
                    return "Group";
            }
        }
    }
}

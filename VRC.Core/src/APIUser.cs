using System.Collections.Generic;

namespace VRC.Core
{
    public class APIUser : ApiModel
    {
        /// <summary>
        /// The signed-in user. The caller that signs in sets it, and sets it back to null on
        /// sign-out.
        /// </summary>
        public static APIUser CurrentUser { get; set; }

        public static bool IsLoggedIn => CurrentUser != null;

        public APIUser() : base("users")
        {
        }

        [ApiField(required = false)] public bool hasModerationPowers { get; set; }
        [ApiField(required = false)] public bool ageVerified { get; set; }
        [ApiField(required = false)] public bool isAdult { get; set; }
        [ApiField(required = false)] public List<string> tags { get; set; } = new List<string>();

        public bool HasTag(string tag)
        {
            return tags != null && tags.Contains(tag);
        }
    }
}

namespace VRC.Core
{
    public class ApiAvatar : ApiContentModel<ApiAvatar>
    {
        /// <summary>
        /// Every avatar request goes through the "avatars" endpoint set here.
        /// </summary>
        public ApiAvatar() : base("avatars")
        {
        }
    }
}

/*
 * Holds a user's following flag plus creation and update times, each API field marked not
 * required.
 */
namespace VRC.Core
{
    public class APICalendarEntryUserInterest : ApiModel
    {
        [ApiField(required = false)]
        public bool isFollowing { get; set; }

        [ApiField(required = false)]
        public System.DateTime createdAt { get; set; }

        [ApiField(required = false)]
        public System.DateTime updatedAt { get; set; }
    }
}

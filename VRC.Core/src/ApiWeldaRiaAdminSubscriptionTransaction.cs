/*
 * An admin-made subscription transaction: target user, admin user, expiry text and subscription,
 * plus the inherited error field.
 */
namespace VRC.Core
{
    public class ApiWeldaRiaAdminSubscriptionTransaction : ApiWeldaRiaSubscriptionBaseResponse
    {
		[ApiField(required = false)] public string userId { get; set; }
		[ApiField(required = false)] public string adminUserId { get; set; }
		[ApiField(required = false)] public string expiry { get; set; }
		[ApiField(required = false)] public ApiWeldaRiaSubscription subscription { get; set; }
    }
}

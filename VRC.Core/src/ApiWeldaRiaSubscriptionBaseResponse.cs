/*
 * An error payload with a status code and message, and a base response type that lets any derived
 * response carry one.
 */
namespace VRC.Core
{
	public class ApiWeldaRiaSubscriptionError
	{
		[ApiField] public int status_code { get; set; }
		[ApiField] public string message { get; set; }
	}
	
	public class ApiWeldaRiaSubscriptionBaseResponse : ApiModel
	{
		[ApiField(required = false)] public ApiWeldaRiaSubscriptionError error { get; set; }
	}
}

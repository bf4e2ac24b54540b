/*
 * Holds a user search response: the matching users and a total count.
 */
namespace VRC.Core
{
	public class ApiSearchUserResults : ApiModel
	{
		[ApiField]
		public System.Collections.Generic.List<APIUser> results { get; protected set; }

		[ApiField]
		public int totalCount { get; protected set; }
	}
}

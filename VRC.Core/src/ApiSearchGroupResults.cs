/*
 * Holds one group search response: the matching groups and a total count.
 */
namespace VRC.Core
{
	public class ApiSearchGroupResults : ApiModel
	{
		[ApiField]
		public System.Collections.Generic.List<APIGroup> results { get; protected set; }

		[ApiField]
		public int totalCount { get; protected set; }
	}
}

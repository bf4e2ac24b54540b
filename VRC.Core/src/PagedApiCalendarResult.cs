/*
 * Holds a list of calendar entries with an optional cursor string instead of a total count.
 */
namespace VRC.Core
{
	public class PagedApiCalendarResult : ApiModel
	{
		[ApiField]
		public System.Collections.Generic.List<APICalendarEntry> results { get; protected set; }

		[ApiField(required = false)]
		public string nextCursor { get; protected set; }
	}
}

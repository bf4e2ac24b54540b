/*
 * Keeps a subscription response as an optional loose key-value dictionary.
 */
using System.Collections.Generic;

namespace VRC.Core
{
	public class APISubscription : ApiModel
	{
		[ApiField(required = false)]
		public Dictionary<string, object> response { get; protected set; }
	}
}

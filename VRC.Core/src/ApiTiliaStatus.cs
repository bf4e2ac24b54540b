/*
 * Holds the economy service's online flag, an offline reason and a planned offline window, each
 * read from the field named in its attribute.
 */
using System;

namespace VRC.Core
{
	public class ApiTiliaStatus : ApiModel
	{
		public ApiTiliaStatus()
		{

		}

		/// <summary>
		/// The attribute maps the camelCase response key onto this PascalCase property.
		/// </summary>
		[ApiField(required = false, name = "economyOnline")]
		public bool EconomyOnline { get; set; }

		[ApiField(required = false, name = "offlineReason")]
		public string OfflineReason { get; set; }

		[ApiField(required = false, name = "plannedOfflineWindowStart")]
		public DateTime PlannedOfflineWindowStart { get; set; }

		[ApiField(required = false, name = "plannedOfflineWindowEnd")]
		public DateTime PlannedOfflineWindowEnd { get; set; }

		public override string ToString()
		{
			// Prints "-" in place of a null OfflineReason.
			return $"[Online: {EconomyOnline}; Offline Start: {PlannedOfflineWindowStart}; Offline End: {PlannedOfflineWindowEnd}; Offline Reason: {OfflineReason ?? "-"};]";
		}
	}
}

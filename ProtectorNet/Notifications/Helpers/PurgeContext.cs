/*
 * Progress of one purge run for its log lines: how many of the notification ids have been
 * processed since StartedOn, as a percentage and as an estimated time of completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Notifications.Helpers;

public class PurgeContext
{
	public DateTime StartedOn { get; set; }
	public IEnumerable<long> NotificationIds { get; set; }
	public int Processed { get; set; }

	public int Percent => NotificationIds.Any() ? (int)(Processed * 100L / NotificationIds.Count()) : 100;

	/// <summary>
	/// UTC time at which the remaining ids are done if they go at the rate seen so far.
	/// </summary>
	public DateTime EstimatedCompletion
	{
		get
		{
			if (Processed == 0) return DateTime.UtcNow;
			var elapsed = DateTime.UtcNow - StartedOn;
			return StartedOn + elapsed * ((double)NotificationIds.Count() / Processed);
		}
	}
}

#region

using System;
using ProtectorNet.Auth.Abstract;

#endregion

namespace ProtectorNet.Linking.Triggers
{
	/// <summary>
	/// Values are implicit from zero up to EventLogsImportFinished. The started events restart at a
	/// fixed value, so new members go at the end of a run.
	/// </summary>
	public enum SystemTriggers : byte
	{
		AutodiscoveryFoundNewPanel,
		AutodiscoveryFoundNewElevator,
		AutodiscoveryFoundNewModule,
		PanelLoadStart,
		PanelLoadComplete,
		PanelWeithrawnFromSystem,
		ReportOperationFinished,
		FirmwareUpdateFinished,
		UserImportFinished,
		EventLogsImportFinished,

		ReportOperationStarted = 0xD2,
		FirmwareUpdateStarted,
		UserImportStarted,
		EventLogsImportStarted,
		UserSynchronizationStarted,
		AutodiscoveryStart
	}

	public class SystemTrigger
	{
		/// <summary>
		/// session may be null for server-initiated jobs; admin fields then fall back to 0 and
		/// empty strings.
		/// </summary>
		public SystemTrigger(IAdminSession session, SystemTriggers triggerType)
		{
			TriggerType = triggerType;
			AdminId = session?.AdministratorId ?? 0;
			AdminFirstName = session?.FirstName ?? "";
			AdminLastName = session?.LastName ?? "";
			// UTC, unlike the local times used by the other triggers.
			StartedOn = DateTime.UtcNow;
		}

		public SystemTriggers TriggerType { get; set; }
		public int AdminId { get; set; }
		public string AdminFirstName { get; set; }
		public string AdminLastName { get; set; }
		public DateTime StartedOn { get; set; }
	}
}

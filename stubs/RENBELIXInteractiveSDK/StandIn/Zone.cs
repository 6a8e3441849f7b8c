// Stands in for the vendor SDK's zone manager, zone and zone attributes (094 Security/ZoneManager.cs, Zone.cs,
// ZoneAttributes.cs and their native half): zones as the panel reports them; bypass and labels go to the panel.
using System.Collections.Concurrent;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.StandIn
{
	internal class ZoneManager : ComponentBase, IZoneManager
	{
		private readonly Channel m_clsChannel;
		private readonly uint m_numPartition;
		private readonly ConcurrentDictionary<uint, Zone> m_lstZones = new();

		public ZoneManager(Channel clsChannel, uint numPartition)
		{
			m_clsChannel = clsChannel;
			m_numPartition = numPartition;
		}

		public IZone[] Zones => m_lstZones.Values.OrderBy(z => z.SystemIndex).ToArray();

		public Zone GetOrAdd(uint numZone, out bool bNew)
		{
			bool bAdded = false;
			Zone clsZone = m_lstZones.GetOrAdd(numZone, n => { bAdded = true; return new Zone(m_clsChannel, m_numPartition, n); });
			bNew = bAdded;
			return clsZone;
		}

		public IRequestResult Refresh(IAccessCredentials clsCredentials) => new RequestResult(RequestResultCode.Common_Success);
	}

	internal class Zone : ComponentBase, IZone
	{
		private readonly Channel m_clsChannel;
		private readonly uint m_numPartition;

		public Zone(Channel clsChannel, uint numPartition, uint numSystemIndex)
		{
			m_clsChannel = clsChannel;
			m_numPartition = numPartition;
			SystemIndex = numSystemIndex;
			Attributes = new ZoneAttributes(clsChannel, numPartition, numSystemIndex);
		}

		public DataContainer ContainerType => DataContainer.Zone;
		public string Label { get; private set; } = string.Empty;
		public uint SystemIndex { get; }
		public ZoneOpenCloseState OpenCloseState { get; private set; }
		public ZoneBypassState BypassState { get; private set; }
		public ZoneAlarmState AlarmState { get; private set; }
		public ZoneAlarmInMemoryState AlarmInMemoryState => ZoneAlarmInMemoryState.Unknown;
		public ZoneTamperState TamperState => ZoneTamperState.No_TamperPresent;
		public ZoneLowSensitivityState LowSensitivityState => ZoneLowSensitivityState.Unknown;
		public ZoneDelinquencyState DelinquencyState => ZoneDelinquencyState.Unknown;
		public ZoneLowBatteryState LowBatteryState => ZoneLowBatteryState.No_LowBattery;
		public ZoneFaultState FaultState => ZoneFaultState.No_Fault;
		public bool MaskedState => false;
		public uint Type => 0;
		public IZoneAttributes Attributes { get; }
		public AlarmType[] AlarmTypes { get; set; } = Array.Empty<AlarmType>();

		/// <summary>Returns the selectors whose value changed; a new zone reports them all.</summary>
		public SecurityDataSelector[] Update(string strLabel, bool bOpen, bool bBypassed, bool bAlarm, bool bNew)
		{
			var lstChanged = new List<SecurityDataSelector>();
			var flgOpen = bOpen ? ZoneOpenCloseState.ZoneOpen : ZoneOpenCloseState.ZoneClosed;
			var flgBypass = bBypassed ? ZoneBypassState.Bypassed : ZoneBypassState.Not_Bypassed;
			var flgAlarm = bAlarm ? ZoneAlarmState.InAlarm : ZoneAlarmState.Not_InAlarm;
			if (bNew || Label != strLabel) lstChanged.Add(SecurityDataSelector.Label);
			if (bNew || OpenCloseState != flgOpen) lstChanged.Add(SecurityDataSelector.StateDataOpenClose);
			if (bNew || BypassState != flgBypass) lstChanged.Add(SecurityDataSelector.StateDataBypass);
			if (bNew || AlarmState != flgAlarm) lstChanged.Add(SecurityDataSelector.StateDataAlarm);
			(Label, OpenCloseState, BypassState, AlarmState) = (strLabel, flgOpen, flgBypass, flgAlarm);
			return lstChanged.ToArray();
		}

		public IRequestResult Refresh(IAccessCredentials clsCredentials) => new RequestResult(RequestResultCode.Common_Success);
		public IRequestResult WriteZoneLabel(string strZoneLabel) => m_clsChannel.Request("LABEL", m_numPartition, SystemIndex, strZoneLabel);
		public IRequestResult WriteZoneBypass(IAccessCredentials clsCredentials, bool flgBypass) => m_clsChannel.Request("BYPASS", m_numPartition, SystemIndex, flgBypass ? 1 : 0, clsCredentials?.CredentialsString);
	}

	internal class ZoneAttributes : ComponentBase, IZoneAttributes
	{
		private readonly Channel m_clsChannel;
		private readonly uint m_numPartition;

		public ZoneAttributes(Channel clsChannel, uint numPartition, uint numSystemIndex)
		{
			m_clsChannel = clsChannel;
			m_numPartition = numPartition;
			SystemIndex = numSystemIndex;
		}

		public uint SystemIndex { get; }
		public ZoneAttributesChimeFunctionState ChimeFunction { get; set; } = ZoneAttributesChimeFunctionState.ChimeFunction_Disabled;
		public ZoneAttributesBypassEnableState BypassEnable { get; set; } = ZoneAttributesBypassEnableState.BypassEnable_Enabled;

		public IRequestResult Refresh(IAccessCredentials clsCredentials) => new RequestResult(RequestResultCode.Common_Success);
		public IRequestResult WriteZoneAttributes(IAccessCredentials clsCredentials) => m_clsChannel.Request("ZATTR", m_numPartition, SystemIndex, (int)ChimeFunction, (int)BypassEnable, clsCredentials?.CredentialsString);
	}
}

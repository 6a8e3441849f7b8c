// Stands in for the vendor SDK's partition and its state data (094 Security/Partition.cs, PartitionStateData.cs
// and their native half): the partition and its state as the panel reports them; commands go to the panel through the channel.
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.StandIn
{
	internal class Partition : ComponentBase, IPartition
	{
		private readonly Channel m_clsChannel;

		public Partition(Channel clsChannel, uint numSystemIndex)
		{
			m_clsChannel = clsChannel;
			SystemIndex = numSystemIndex;
			Zones = new ZoneManager(clsChannel, numSystemIndex);
			State = new PartitionStateData(Zones);
		}

		internal ZoneManager Zones { get; }
		public DataContainer ContainerType => DataContainer.Partition;
		public string Label { get; private set; } = string.Empty;
		public bool Enabled => true;
		public uint SystemIndex { get; }
		internal PartitionStateData State { get; }
		public IPartitionStateData PartitionStateData => State;
		public IZoneManager ZoneManager => Zones;
		public IAccessCodeManager AccessCodeManager => new AccessCodeManager(m_clsChannel.Image, SystemIndex);
		public DoorChimeEnabledState DoorChimeEnabled { get; private set; } = DoorChimeEnabledState.Unknown;
		public AlarmType[] AlarmTypes { get; set; } = Array.Empty<AlarmType>();

		/// <summary>Returns the selectors whose value changed; a new partition reports them all.</summary>
		public SecurityDataSelector[] Update(string strLabel, PartitionArmedState flgArmed, bool bReady, bool bAlarm, bool bTrouble, bool bNew)
		{
			var lstChanged = new List<SecurityDataSelector>();
			var flgReady = bReady ? PartitionReadyState.Ready : PartitionReadyState.Not_Ready;
			var flgAlarm = bAlarm ? PartitionAlarmState.In_Alarm : PartitionAlarmState.No_Alarm;
			var flgTrouble = bTrouble ? PartitionTroubleState.TroublesPresent : PartitionTroubleState.No_TroublesPresent;
			if (bNew || Label != strLabel) lstChanged.Add(SecurityDataSelector.Label);
			if (bNew || State.PartitionArmed != flgArmed) lstChanged.Add(SecurityDataSelector.StateDataArmed);
			if (bNew || State.PartitionReady != flgReady) lstChanged.Add(SecurityDataSelector.StateDataReady);
			if (bNew || State.PartitionAlarm != flgAlarm) lstChanged.Add(SecurityDataSelector.StateDataAlarm);
			if (bNew || State.PartitionTrouble != flgTrouble) lstChanged.Add(SecurityDataSelector.StateDataTrouble);
			Label = strLabel;
			(State.PartitionArmed, State.PartitionReady, State.PartitionAlarm, State.PartitionTrouble) = (flgArmed, flgReady, flgAlarm, flgTrouble);
			return lstChanged.ToArray();
		}

		public IRequestResult Refresh(IAccessCredentials clsCredentials) => new RequestResult(RequestResultCode.Common_Success);

		public IRequestResult WritePartitionLabel(string strLabel) => m_clsChannel.Request("LABEL", SystemIndex, 0, strLabel);
		public IRequestResult ArmPartitionWithAccessCredentials(IAccessCredentials clsCredentials, PartitionArmedState flgPartitionArmingMode) => m_clsChannel.Request("ARM", SystemIndex, (int)flgPartitionArmingMode, clsCredentials?.CredentialsString);
		public IRequestResult DisarmPartitionWithAccessCredentials(IAccessCredentials clsCredentials) => m_clsChannel.Request("DISARM", SystemIndex, clsCredentials?.CredentialsString);
		public IRequestResult SilenceTroubleBeepsForThisPartition(IAccessCredentials clsCredentials) => m_clsChannel.Request("SILENCE", SystemIndex, clsCredentials?.CredentialsString);
		public IRequestResult ActivateFAP(FAPType flgFAPType) => m_clsChannel.Request("FAP", SystemIndex, (int)flgFAPType);
		public IRequestResult WriteDoorChimeEnabledState(IAccessCredentials clsCredentials, DoorChimeEnabledState flgDoorChimeEnabledState) => m_clsChannel.Request("CHIME", SystemIndex, (int)flgDoorChimeEnabledState, clsCredentials?.CredentialsString);
		public IRequestResult ActivateCommandOutput(IAccessCredentials clsCredentials, byte numOutputNumber, CommandOutputState flgCommandOutputState) => m_clsChannel.Request("OUTPUT", SystemIndex, numOutputNumber, (int)flgCommandOutputState, clsCredentials?.CredentialsString);
	}

	internal class PartitionStateData : ComponentBase, IPartitionStateData
	{
		private readonly ZoneManager m_clsZones;

		public PartitionStateData(ZoneManager clsZones)
		{
			m_clsZones = clsZones;
		}

		public PartitionArmedState PartitionArmed { get; set; }
		public PartitionReadyState PartitionReady { get; set; }
		public PartitionAlarmState PartitionAlarm { get; set; }
		public PartitionTroubleState PartitionTrouble { get; set; }
		public PartitionBuzzerState PartitionBuzzer => PartitionBuzzerState.Unknown;
		public PartitionQuickExitState PartitionQuickExit => PartitionQuickExitState.Unknown;
		public PartitionBlankState PartitionBlank => PartitionBlankState.Unknown;
		public PartitionExitDelayState PartitionExitDelay => PartitionExitDelayState.NotInDelay;
		public PartitionEntryDelayState PartitionEntryDelay => PartitionEntryDelayState.Unknown;
		public PartitionBypassState PartitionBypass => m_clsZones.Zones.Any(z => z.BypassState == ZoneBypassState.Bypassed) ? PartitionBypassState.ZonesAreBypassed : PartitionBypassState.No_ZonesBypassed;
		public PartitionAlarmMemoryState PartitionAlarmMemory => PartitionAlarmMemoryState.Unknown;
		public PartitionBusyState PartitionBusy => PartitionBusyState.Partition_Is_Not_Busy;
		public PartitionAudibleBellState PartitionAudibleBellState => PartitionAlarm == PartitionAlarmState.In_Alarm ? PartitionAudibleBellState.Start_Or_In_Progress : PartitionAudibleBellState.Stopped;
		public PartitionAudibleBellType PartitionAudibleBellType => PartitionAudibleBellType.Unknown;

		public IRequestResult Refresh(IAccessCredentials clsCredentials) => new RequestResult(RequestResultCode.Common_Success);
	}
}

// Stands in for the vendor SDK's security base and its system manager (094 Security/SecurityBase.cs,
// SystemManager.cs and their native half): the containers of the panels on its channels, and their changes
// raised as data update notifications.
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.StandIn
{
	internal class SecurityBase : ComponentBase, ISecurityBase, IPartitionManager
	{
		private readonly List<Channel> m_lstChannels = new();

		public SecurityBase(ProtocolType flgProtocol)
		{
			Protocol = flgProtocol;
			SystemManager = new SystemManager(this);
		}

		public event SecurityGeneralNotificationEventHandler GeneralNotificationEvent;
		public event SecurityDataUpdateNotificationEventHandler DataUpdateNotificationEvent;
		public event SecurityDataUpdateNotificationExtEventHandler DataUpdateNotificationExtEvent;

		public ProtocolType Protocol { get; }
		public IPartitionManager PartitionManager => this;
		public ISystemManager SystemManager { get; }
		public IAccessCredentials InstallerCredentials { get; set; }
		public ISpecificFunctions SpecificFunctions => null;
		public object Tag { get; set; }
		public IChannel[] Channels { get { lock (m_lstChannels) return m_lstChannels.ToArray(); } }

		internal Channel Channel { get { lock (m_lstChannels) return m_lstChannels.FirstOrDefault(); } }

		public IPartition[] Partitions => m_lstChannels.SelectMany(c => c.Image.Partitions).ToArray();

		public void AddChannel(IChannel clsChannel)
		{
			var clsOwn = (Channel)clsChannel;
			lock (m_lstChannels) m_lstChannels.Add(clsOwn);
			clsOwn.Image.Changed += Image_Changed;
			clsOwn.Attach();
		}

		public void RemoveChannel(IChannel clsChannel)
		{
			if (clsChannel is not Channel clsOwn)
				return;
			clsOwn.Image.Changed -= Image_Changed;
			lock (m_lstChannels) m_lstChannels.Remove(clsOwn);
		}

		private void Image_Changed(IDataContainer clsContainer, SecurityDataSelector[] tblSelectors)
		{
			DataUpdateNotificationEvent?.Invoke(this, clsContainer, tblSelectors);
			DataUpdateNotificationExtEvent?.Invoke(this, clsContainer, tblSelectors, null);
		}

		/// <summary>The stand-in raises its notifications as the datagrams arrive; there is nothing left to pump.</summary>
		public void ProcessState()
		{
		}

		public IRequestResult Refresh(IAccessCredentials clsCredentials) => new RequestResult(RequestResultCode.Common_Success);
	}

	internal class SystemManager : ComponentBase, ISystemManager, IVirtualKeypadManager, IVirtualZoneManager
	{
		private readonly SecurityBase m_clsSecurityBase;

		public SystemManager(SecurityBase clsSecurityBase)
		{
			m_clsSecurityBase = clsSecurityBase;
		}

		private IRequestResult Request(params object[] tblFields) =>
			m_clsSecurityBase.Channel?.Request(tblFields) ?? new RequestResult(RequestResultCode.Target_NoActiveSession);

		public DataContainer ContainerType => DataContainer.SystemManager;
		public bool TroublePresent => m_clsSecurityBase.Partitions.Any(p => p.PartitionStateData.PartitionTrouble == PartitionTroubleState.TroublesPresent);
		public IVirtualZoneManager VirtualZoneManager => this;
		public IVirtualKeypadManager VirtualKeypadManager => this;
		public AlarmType[] AlarmTypes => Array.Empty<AlarmType>();
		public IVirtualKeypad[] VirtualKeypads => Array.Empty<IVirtualKeypad>();
		public IVirtualZone[] VirtualZones => Array.Empty<IVirtualZone>();

		public IRequestResult Refresh(IAccessCredentials clsCredentials) => new RequestResult(RequestResultCode.Common_Success);

		public IRequestResult ReadSystemTimeDate(IAccessCredentials clsCredentials, out string strTimeDate)
		{
			strTimeDate = DateTime.Now.ToString("dd/MM/yyyy-HH:mm:ss");
			return new RequestResult(RequestResultCode.Common_Success);
		}

		public IRequestResult WriteSystemTimeDate(IAccessCredentials clsCredentials, string strTimeDate) => Request("TIME", 0, strTimeDate, clsCredentials?.CredentialsString);

		public IRequestResult ReadAccessCodePartitionAssignments(IAccessCredentials clsCredentials, uint numAccessCodeSystemIndex, out uint[] tblPartitionAssignments)
		{
			tblPartitionAssignments = m_clsSecurityBase.Partitions.Select(p => p.SystemIndex).ToArray();
			return new RequestResult(RequestResultCode.Common_Success);
		}

		public IRequestResult AddAccessCodeToPartitions(IAccessCredentials clsCredentials, uint numAccessCodeSystemIndex, uint[] tblPartitionSystemIndexes) =>
			Request("ASSIGN", 0, numAccessCodeSystemIndex, string.Join(',', tblPartitionSystemIndexes), clsCredentials?.CredentialsString);

		public IRequestResult RemoveAccessCodeFromPartitions(IAccessCredentials clsCredentials, uint numAccessCodeSystemIndex, uint[] tblPartitionSystemIndexes) =>
			Request("UNASSIGN", 0, numAccessCodeSystemIndex, string.Join(',', tblPartitionSystemIndexes), clsCredentials?.CredentialsString);

		/// <summary>The stand-in panel has no virtual keypad.</summary>
		public IRequestResult NumberOfSupportedVirtualKeypads(VirtualKeypadType flgType, out uint numCount)
		{
			numCount = 0;
			return new RequestResult(RequestResultCode.Common_Success);
		}

		public IRequestResult CreateVirtualKeypad(VirtualKeypadType flgType, out IVirtualKeypad clsVirtualKeypad)
		{
			clsVirtualKeypad = null;
			return new RequestResult(RequestResultCode.VirtualKeypad_NotSupported);
		}

		public IRequestResult DeleteVirtualKeypad(uint numSystemIndex) => new RequestResult(RequestResultCode.VirtualKeypad_NotSupported);
	}

	/// <summary>The stand-in panel reports no access codes.</summary>
	internal class AccessCodeManager : ComponentBase, IAccessCodeManager
	{
		public IAccessCode[] AccessCodes => Array.Empty<IAccessCode>();

		public IRequestResult Refresh(IAccessCredentials clsCredentials) => new RequestResult(RequestResultCode.Common_Success);
	}
}

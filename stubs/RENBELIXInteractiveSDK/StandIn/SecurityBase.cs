// Stands in for the vendor SDK's security base and its system manager (094 Security/SecurityBase.cs,
// SystemManager.cs, VirtualKeypadManager.cs and their native half): the containers of the panels on its channels,
// their changes raised as data update notifications, and the virtual keypads the panel hosts.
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
			clsOwn.Image.Notified += Image_Notified;
			clsOwn.Attach();
		}

		public void RemoveChannel(IChannel clsChannel)
		{
			if (clsChannel is not Channel clsOwn)
				return;
			clsOwn.Image.Changed -= Image_Changed;
			clsOwn.Image.Notified -= Image_Notified;
			lock (m_lstChannels) m_lstChannels.Remove(clsOwn);
		}

		private void Image_Changed(IDataContainer clsContainer, SecurityDataSelector[] tblSelectors)
		{
			DataUpdateNotificationEvent?.Invoke(this, clsContainer, tblSelectors);
			DataUpdateNotificationExtEvent?.Invoke(this, clsContainer, tblSelectors, null);
		}

		private void Image_Notified(SecurityEventCategory flgCategory, SecurityEventType flgType, IDataContainer clsContainer) =>
			GeneralNotificationEvent?.Invoke(this, flgCategory, flgType, clsContainer);

		/// <summary>The stand-in raises its notifications as the datagrams arrive; there is nothing left to pump.</summary>
		public void ProcessState()
		{
		}

		public IRequestResult Refresh(IAccessCredentials clsCredentials) => new RequestResult(RequestResultCode.Common_Success);
	}

	internal class SystemManager : ComponentBase, ISystemManager, IVirtualKeypadManager, IVirtualZoneManager
	{
		private readonly SecurityBase m_clsSecurityBase;
		private readonly List<VirtualKeypad> m_lstKeypads = new();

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
		public IVirtualKeypad[] VirtualKeypads { get { lock (m_lstKeypads) return m_lstKeypads.ToArray(); } }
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

		/// <summary>The panel's own count, whatever the type asked for: the stand-in has one kind of keypad.</summary>
		public IRequestResult NumberOfSupportedVirtualKeypads(VirtualKeypadType flgType, out uint numCount)
		{
			numCount = m_clsSecurityBase.Channel?.SupportedKeypads ?? 0;
			return new RequestResult(RequestResultCode.Common_Success);
		}

		/// <summary>A keypad takes the first free index; it is bound to a partition by its Configure.</summary>
		public IRequestResult CreateVirtualKeypad(VirtualKeypadType flgType, out IVirtualKeypad clsVirtualKeypad)
		{
			clsVirtualKeypad = null;
			Channel clsChannel = m_clsSecurityBase.Channel;
			if (clsChannel == null)
				return new RequestResult(RequestResultCode.Target_NoActiveSession);
			lock (m_lstKeypads)
			{
				if (m_lstKeypads.Count >= clsChannel.SupportedKeypads)
					return new RequestResult(clsChannel.SupportedKeypads == 0 ? RequestResultCode.VirtualKeypad_NotSupported : RequestResultCode.VirtualKeypad_MaximumSupportedKeypadsActive);
				uint numIndex = 1;
				while (m_lstKeypads.Any(k => k.SystemIndex == numIndex))
					numIndex++;
				var clsKeypad = new VirtualKeypad(clsChannel, numIndex, flgType);
				m_lstKeypads.Add(clsKeypad);
				clsVirtualKeypad = clsKeypad;
			}
			return new RequestResult(RequestResultCode.Common_Success);
		}

		public IRequestResult DeleteVirtualKeypad(uint numSystemIndex)
		{
			lock (m_lstKeypads)
				return new RequestResult(m_lstKeypads.RemoveAll(k => k.SystemIndex == numSystemIndex) > 0 ? RequestResultCode.Common_Success : RequestResultCode.VirtualKeypad_InvalidKeypadNumber);
		}
	}
}

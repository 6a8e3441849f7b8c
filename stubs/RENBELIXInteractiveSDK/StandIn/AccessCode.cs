// Stands in for the vendor SDK's access-code manager, access code and its attributes (094 Security/AccessCodeManager.cs,
// AccessCode.cs, AccessCodeAttributes.cs and their native half): the panel's user codes as its CODE datagrams report
// them, each listed under the partitions it is assigned to; label, value and attribute writes go to the panel.
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.StandIn
{
	internal class AccessCodeManager : ComponentBase, IAccessCodeManager
	{
		private readonly PanelImage m_clsImage;
		private readonly uint m_numPartition;

		public AccessCodeManager(PanelImage clsImage, uint numPartition)
		{
			m_clsImage = clsImage;
			m_numPartition = numPartition;
		}

		public IAccessCode[] AccessCodes => m_clsImage.AccessCodes.Where(c => c.Partitions.Contains(m_numPartition)).ToArray();

		public IRequestResult Refresh(IAccessCredentials clsCredentials) => new RequestResult(RequestResultCode.Common_Success);
	}

	internal class AccessCode : ComponentBase, IAccessCode
	{
		private readonly Channel m_clsChannel;
		private readonly AccessCodeAttributes m_clsAttributes;

		public AccessCode(Channel clsChannel, uint numSystemIndex)
		{
			m_clsChannel = clsChannel;
			SystemIndex = numSystemIndex;
			m_clsAttributes = new AccessCodeAttributes(clsChannel, numSystemIndex);
		}

		public DataContainer ContainerType => DataContainer.AccessCode;
		public string Value { get; private set; } = string.Empty;
		public string Label { get; private set; } = string.Empty;
		public uint SystemIndex { get; }
		public uint AccessCodeLength => (uint)Value.Length;
		public IAccessCodeAttributes Attributes => m_clsAttributes;
		internal uint[] Partitions { get; private set; } = Array.Empty<uint>();

		/// <summary>CODE|0|index|label|value|partitions (comma separated)|attributes (the six states, comma separated).</summary>
		public void Update(string[] tblFields)
		{
			(Label, Value) = (tblFields[3], tblFields[4]);
			Partitions = tblFields[5].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToArray();
			m_clsAttributes.Update(tblFields[6].Split(',').Select(int.Parse).ToArray());
		}

		public IRequestResult Refresh(IAccessCredentials clsCredentials) => new RequestResult(RequestResultCode.Common_Success);
		public IRequestResult WriteAccessCodeLabel(IAccessCredentials clsCredentials, string strAccessCodeLabel) => m_clsChannel.Request("CODELABEL", 0, SystemIndex, strAccessCodeLabel, clsCredentials?.CredentialsString);
		public IRequestResult WriteAccessCodeValue(IAccessCredentials clsCredentials, string strAccessCodeValue) => m_clsChannel.Request("CODEVALUE", 0, SystemIndex, strAccessCodeValue, clsCredentials?.CredentialsString);
	}

	internal class AccessCodeAttributes : ComponentBase, IAccessCodeAttributes
	{
		private readonly Channel m_clsChannel;

		public AccessCodeAttributes(Channel clsChannel, uint numSystemIndex)
		{
			m_clsChannel = clsChannel;
			SystemIndex = numSystemIndex;
		}

		public uint SystemIndex { get; }
		public AccessCodeAttributesCanBypassZoneState CanBypassZone { get; set; }
		public AccessCodeAttributesRemoteAccessState RemoteAccessEnabled { get; set; }
		public AccessCodeAttributesOneTimeUseState OneTimeUse { get; set; }
		public AccessCodeAttributesBellSquawkState BellSquawk { get; set; }
		public AccessCodeAttributesSupervisorState Supervisor { get; set; }
		public AccessCodeAttributesDuressCodeState DuressCode { get; set; }

		public void Update(int[] tblStates) =>
			(CanBypassZone, RemoteAccessEnabled, OneTimeUse, BellSquawk, Supervisor, DuressCode) = ((AccessCodeAttributesCanBypassZoneState)tblStates[0],
				(AccessCodeAttributesRemoteAccessState)tblStates[1], (AccessCodeAttributesOneTimeUseState)tblStates[2], (AccessCodeAttributesBellSquawkState)tblStates[3],
				(AccessCodeAttributesSupervisorState)tblStates[4], (AccessCodeAttributesDuressCodeState)tblStates[5]);

		public IRequestResult Refresh(IAccessCredentials clsCredentials) => new RequestResult(RequestResultCode.Common_Success);

		/// <summary>The staged states go to the panel together, in the order of CODE's attributes field.</summary>
		public IRequestResult WriteAccessCodeAttributes(IAccessCredentials clsCredentials) => m_clsChannel.Request("CODEATTR", 0, SystemIndex,
			string.Join(',', (int)CanBypassZone, (int)RemoteAccessEnabled, (int)OneTimeUse, (int)BellSquawk, (int)Supervisor, (int)DuressCode), clsCredentials?.CredentialsString);
	}
}

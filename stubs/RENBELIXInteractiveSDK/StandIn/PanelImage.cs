// Stands in for the panel data that the vendor SDK's native half kept per channel: the partitions, zones and access
// codes as the panel's PART, ZONE, ALARM and CODE datagrams describe them. Each change is raised with the selectors it
// touched, the way the SDK's data update notification names them; keypad display lines (LCD) and keypad programming
// sessions (PROG) are raised as general notifications.
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.StandIn
{
	internal class PanelImage
	{
		private readonly Channel m_clsChannel;
		private readonly SortedDictionary<uint, Partition> m_lstPartitions = new();
		private readonly SortedDictionary<uint, AccessCode> m_lstAccessCodes = new();

		public PanelImage(Channel clsChannel)
		{
			m_clsChannel = clsChannel;
		}

		public event Action<IDataContainer, SecurityDataSelector[]> Changed;
		public event Action<SecurityEventCategory, SecurityEventType, IDataContainer> Notified;

		public AccessCode[] AccessCodes
		{
			get { lock (m_lstAccessCodes) return m_lstAccessCodes.Values.ToArray(); }
		}

		public IPartition[] Partitions
		{
			get { lock (m_lstPartitions) return m_lstPartitions.Values.ToArray(); }
		}

		/// <summary>
		/// PART|partition|label|armed|ready|alarm|trouble, ZONE|partition|zone|label|open|bypassed|alarm and
		/// ALARM|partition|zone|alarm type (zone 0 for the partition); states are the SDK enums' numbers.
		/// </summary>
		public void Apply(string[] tblFields)
		{
			switch (tblFields[0])
			{
				case "CODE":
					lock (m_lstAccessCodes)
					{
						uint numCode = uint.Parse(tblFields[2]);
						if (!m_lstAccessCodes.TryGetValue(numCode, out AccessCode clsCode))
							m_lstAccessCodes[numCode] = clsCode = new AccessCode(m_clsChannel, numCode);
						clsCode.Update(tblFields);
					}
					return;
				case "LCD":
					Notified?.Invoke(SecurityEventCategory.VirtualKeypad, SecurityEventType.LCDUpdate, new LCDUpdate(tblFields));
					return;
				case "PROG":
					Notified?.Invoke(SecurityEventCategory.Programming, SecurityEventType.Programming, new ProgrammingInformation(tblFields));
					return;
			}
			uint numPartition = uint.Parse(tblFields[1]);
			Partition clsPartition;
			bool bNew;
			lock (m_lstPartitions)
			{
				bNew = !m_lstPartitions.TryGetValue(numPartition, out clsPartition);
				if (bNew)
					m_lstPartitions[numPartition] = clsPartition = new Partition(m_clsChannel, numPartition);
			}
			switch (tblFields[0])
			{
				case "PART":
					Raise(clsPartition, clsPartition.Update(tblFields[2], (PartitionArmedState)int.Parse(tblFields[3]), tblFields[4] == "1", tblFields[5] == "1", tblFields[6] == "1", bNew));
					break;
				case "ZONE":
					Zone clsZone = clsPartition.Zones.GetOrAdd(uint.Parse(tblFields[2]), out bool bNewZone);
					Raise(clsZone, clsZone.Update(tblFields[3], tblFields[4] == "1", tblFields[5] == "1", tblFields[6] == "1", bNewZone));
					break;
				case "ALARM":
					var flgAlarm = new[] { (AlarmType)int.Parse(tblFields[3]) };
					if (tblFields[2] == "0")
					{
						clsPartition.AlarmTypes = flgAlarm;
						Raise(clsPartition, new[] { SecurityDataSelector.AlarmTypes });
					}
					else
					{
						Zone clsAlarmZone = clsPartition.Zones.GetOrAdd(uint.Parse(tblFields[2]), out _);
						clsAlarmZone.AlarmTypes = flgAlarm;
						Raise(clsAlarmZone, new[] { SecurityDataSelector.AlarmTypes });
					}
					break;
			}
		}

		private void Raise(IDataContainer clsContainer, SecurityDataSelector[] tblSelectors)
		{
			if (tblSelectors.Length > 0)
				Changed?.Invoke(clsContainer, tblSelectors);
		}
	}
}

// Stands in for the panel data that the vendor SDK's native half kept per channel: the partitions and zones
// as the panel's PART, ZONE and ALARM datagrams describe them. Each change is raised with the selectors it
// touched, the way the SDK's data update notification names them.
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.StandIn
{
	internal class PanelImage
	{
		private readonly Channel m_clsChannel;
		private readonly SortedDictionary<uint, Partition> m_lstPartitions = new();

		public PanelImage(Channel clsChannel)
		{
			m_clsChannel = clsChannel;
		}

		public event Action<IDataContainer, SecurityDataSelector[]> Changed;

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

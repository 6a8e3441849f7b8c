// Stands in for a RENBELIX alarm panel with an IP module: it identifies itself to the bridge with its
// integration id, proves it knows its integration access code, then reports 2 partitions and 4 zones
// (zones 1-2 in partition 1, 3-4 in partition 2), arms, disarms and bypasses, switches its command outputs,
// door chime and zone attributes when told with a valid user code, raises fire, medical and panic alarms,
// and raises zone, alarm and duress events. It speaks the SDK stand-in's datagram format (PanelWire).
using System.Net;
using System.Net.Sockets;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace RENBELIXPanelSimulator
{
	public class PanelSimulator : IDisposable
	{
		public class PartitionState
		{
			public string Label;
			public PartitionArmedState Armed = PartitionArmedState.Disarmed;
			public bool Alarm;
			public bool Chime;
			public readonly SortedDictionary<int, bool> Outputs = new();
		}

		public class ZoneState
		{
			public uint Partition;
			public string Label;
			public bool Open;
			public bool Bypassed;
			public bool Alarm;
			public bool Chime;
			public bool BypassEnabled = true;
		}

		private readonly UdpClient m_clsClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		private readonly IPEndPoint m_clsBridge;
		private readonly string m_strIntegrationId;
		private readonly string m_strAccessCode;
		private readonly string m_strUserCode;
		private readonly CancellationTokenSource m_clsStop = new();
		private byte[] m_bufKey;
		private byte[] m_bufPendingKey;

		public PanelSimulator(IPEndPoint clsBridge, string strIntegrationId, string strAccessCode, string strUserCode)
		{
			m_clsBridge = clsBridge;
			m_strIntegrationId = strIntegrationId;
			m_strAccessCode = strAccessCode;
			m_strUserCode = strUserCode;
			Partitions[1] = new PartitionState { Label = "Partition 1" };
			Partitions[2] = new PartitionState { Label = "Partition 2" };
			for (uint i = 1; i <= 4; i++)
				Zones[i] = new ZoneState { Partition = i <= 2 ? 1u : 2u, Label = "Zone " + i };
		}

		public Dictionary<uint, PartitionState> Partitions { get; } = new();
		public Dictionary<uint, ZoneState> Zones { get; } = new();
		public bool Connected => m_bufKey != null;
		public event Action<string> Log;

		public void Start()
		{
			Task.Run(ReceiveLoop);
			Task.Run(KeepAliveLoop);
		}

		private async Task KeepAliveLoop()
		{
			while (!m_clsStop.IsCancellationRequested)
			{
				if (m_bufKey != null)
					Send("PING");
				else
					SendPlain("HELLO", m_strIntegrationId);
				try { await Task.Delay(TimeSpan.FromSeconds(m_bufKey != null ? 10 : 3), m_clsStop.Token); } catch (OperationCanceledException) { }
			}
		}

		private async Task ReceiveLoop()
		{
			while (!m_clsStop.IsCancellationRequested)
			{
				UdpReceiveResult clsResult;
				try { clsResult = await m_clsClient.ReceiveAsync(m_clsStop.Token); }
				catch (OperationCanceledException) { return; }
				catch (SocketException) { continue; }
				string strText = PanelWire.Decode(clsResult.Buffer, m_bufKey ?? m_bufPendingKey);
				if (strText == null)
					continue;
				lock (this)
					Handle(PanelWire.Split(strText));
			}
		}

		private void Handle(string[] tblFields)
		{
			switch (tblFields[0])
			{
				case "CHALLENGE":
					m_bufPendingKey = PanelWire.SessionKey(m_strAccessCode, tblFields[1]);
					SendPlain("PROOF", PanelWire.Proof(m_strAccessCode, tblFields[1]));
					break;
				case "DENY":
					Log?.Invoke("refused by the bridge");
					m_bufKey = null;
					break;
				case "WELCOME":
					m_bufKey = m_bufPendingKey;
					Log?.Invoke("connected");
					foreach (uint p in Partitions.Keys) SendPartition(p);
					foreach (uint z in Zones.Keys) SendZone(z);
					Send("SYNCED");
					break;
				case "BYE":
					m_bufKey = null;
					break;
				case "CMD":
					Send("RESULT", tblFields[1], (int)Execute(tblFields.Skip(2).ToArray()));
					break;
			}
		}

		/// <summary>
		/// ARM|partition|mode|code, DISARM|partition|code, BYPASS|partition|zone|0 or 1|code, LABEL|partition|zone or 0|label,
		/// OUTPUT|partition|output|state|code, CHIME|partition|state|code, SILENCE|partition|code, FAP|partition|type and
		/// ZATTR|partition|zone|chime|bypass enable|code (states are the SDK enums' numbers).
		/// </summary>
		private RequestResultCode Execute(string[] tblCommand)
		{
			Log?.Invoke(string.Join(' ', tblCommand.Take(tblCommand.Length - 1)));
			if (!Partitions.TryGetValue(uint.Parse(tblCommand[1]), out var clsPartition))
				return RequestResultCode.Common_FunctionNotAvailable;
			uint numPartition = uint.Parse(tblCommand[1]);
			switch (tblCommand[0])
			{
				case "ARM":
					if (tblCommand[3] != m_strUserCode) return RequestResultCode.Common_InvalidUserCredentials;
					if (Zones.Values.Any(z => z.Partition == numPartition && z.Open && !z.Bypassed)) return RequestResultCode.Partition_PartitionFailedToArm;
					clsPartition.Armed = (PartitionArmedState)int.Parse(tblCommand[2]);
					SendPartition(numPartition);
					return RequestResultCode.Common_Success;
				case "DISARM":
					if (tblCommand[2] != m_strUserCode) return RequestResultCode.Common_InvalidUserCredentials;
					clsPartition.Armed = PartitionArmedState.Disarmed;
					if (clsPartition.Alarm)
						Restore(numPartition);
					SendPartition(numPartition);
					return RequestResultCode.Common_Success;
				case "BYPASS":
					if (tblCommand[4] != m_strUserCode) return RequestResultCode.Common_InvalidUserCredentials;
					if (!Zones.TryGetValue(uint.Parse(tblCommand[2]), out var clsZone) || clsZone.Partition != numPartition || !clsZone.BypassEnabled) return RequestResultCode.Zone_ZoneCannotBeBypassed;
					clsZone.Bypassed = tblCommand[3] == "1";
					SendZone(uint.Parse(tblCommand[2]));
					return RequestResultCode.Common_Success;
				case "LABEL" when tblCommand[2] == "0":
					clsPartition.Label = tblCommand[3];
					SendPartition(numPartition);
					return RequestResultCode.Common_Success;
				case "LABEL" when Zones.TryGetValue(uint.Parse(tblCommand[2]), out var clsLabelled):
					clsLabelled.Label = tblCommand[3];
					SendZone(uint.Parse(tblCommand[2]));
					return RequestResultCode.Common_Success;
				case "OUTPUT":
					if (tblCommand[4] != m_strUserCode) return RequestResultCode.Common_InvalidUserCredentials;
					int numOutput = int.Parse(tblCommand[2]);
					clsPartition.Outputs.TryGetValue(numOutput, out bool bOn);
					// A pulse switches the output on for a moment: it is off again when the command is answered.
					clsPartition.Outputs[numOutput] = (CommandOutputState)int.Parse(tblCommand[3]) switch
					{
						CommandOutputState.Output_Activate => true,
						CommandOutputState.Output_Toggle => !bOn,
						_ => false,
					};
					return RequestResultCode.Common_Success;
				case "CHIME":
					if (tblCommand[3] != m_strUserCode) return RequestResultCode.Common_InvalidUserCredentials;
					var flgChime = (DoorChimeEnabledState)int.Parse(tblCommand[2]);
					clsPartition.Chime = flgChime == DoorChimeEnabledState.Chime_Toggle ? !clsPartition.Chime : flgChime == DoorChimeEnabledState.Chime_Enabled;
					return RequestResultCode.Common_Success;
				case "SILENCE":
					return tblCommand[2] != m_strUserCode ? RequestResultCode.Common_InvalidUserCredentials : RequestResultCode.Common_Success;
				case "FAP":
					clsPartition.Alarm = true;
					SendPartition(numPartition);
					Send("ALARM", numPartition, 0, (int)((FAPType)int.Parse(tblCommand[2]) switch
					{
						FAPType.Fire => AlarmType.Fire_Alarm,
						FAPType.Aux => AlarmType.Medical_Alarm,
						_ => AlarmType.Panic_Alarm,
					}));
					return RequestResultCode.Common_Success;
				case "ZATTR":
					if (tblCommand[5] != m_strUserCode) return RequestResultCode.Common_InvalidUserCredentials;
					if (!Zones.TryGetValue(uint.Parse(tblCommand[2]), out var clsAttributed) || clsAttributed.Partition != numPartition) return RequestResultCode.Common_FunctionNotAvailable;
					clsAttributed.Chime = (ZoneAttributesChimeFunctionState)int.Parse(tblCommand[3]) == ZoneAttributesChimeFunctionState.ChimeFunction_Enabled;
					clsAttributed.BypassEnabled = (ZoneAttributesBypassEnableState)int.Parse(tblCommand[4]) == ZoneAttributesBypassEnableState.BypassEnable_Enabled;
					return RequestResultCode.Common_Success;
				default:
					return RequestResultCode.Common_FunctionNotAvailable;
			}
		}

		/// <summary>A user disarms the partition at the keypad with a duress code: disarmed, with a silent duress alarm.</summary>
		public void DisarmUnderDuress(uint numPartition)
		{
			lock (this)
			{
				Partitions[numPartition].Armed = PartitionArmedState.Disarmed;
				SendPartition(numPartition);
				Send("ALARM", numPartition, 0, (int)AlarmType.Duress_Alarm);
			}
		}

		/// <summary>A zone opening in an armed partition, unless bypassed, raises a burglary alarm on the zone and its partition.</summary>
		public void SetZone(uint numZone, bool bOpen)
		{
			lock (this)
			{
				ZoneState clsZone = Zones[numZone];
				clsZone.Open = bOpen;
				PartitionState clsPartition = Partitions[clsZone.Partition];
				if (bOpen && !clsZone.Bypassed && clsPartition.Armed != PartitionArmedState.Disarmed && !clsZone.Alarm)
				{
					clsZone.Alarm = clsPartition.Alarm = true;
					SendZone(numZone);
					SendPartition(clsZone.Partition);
					Send("ALARM", clsZone.Partition, numZone, (int)AlarmType.Burglary_Alarm);
					Send("ALARM", clsZone.Partition, 0, (int)AlarmType.Burglary_Alarm);
				}
				else
					SendZone(numZone);
			}
		}

		private void Restore(uint numPartition)
		{
			Partitions[numPartition].Alarm = false;
			foreach (var clsZone in Zones.Where(z => z.Value.Partition == numPartition && z.Value.Alarm))
			{
				clsZone.Value.Alarm = false;
				SendZone(clsZone.Key);
				Send("ALARM", numPartition, clsZone.Key, (int)AlarmType.Burglary_Alarm_Restore);
			}
			Send("ALARM", numPartition, 0, (int)AlarmType.Burglary_Alarm_Restore);
		}

		private void SendPartition(uint numPartition)
		{
			PartitionState p = Partitions[numPartition];
			bool bReady = !Zones.Values.Any(z => z.Partition == numPartition && z.Open && !z.Bypassed);
			Send("PART", numPartition, p.Label, (int)p.Armed, bReady ? 1 : 0, p.Alarm ? 1 : 0, 0);
		}

		private void SendZone(uint numZone)
		{
			ZoneState z = Zones[numZone];
			Send("ZONE", z.Partition, numZone, z.Label, z.Open ? 1 : 0, z.Bypassed ? 1 : 0, z.Alarm ? 1 : 0);
		}

		private void Send(params object[] tblFields)
		{
			if (m_bufKey == null) return;
			byte[] bufData = PanelWire.Encode(PanelWire.Join(tblFields), m_bufKey);
			m_clsClient.Send(bufData, bufData.Length, m_clsBridge);
		}

		private void SendPlain(params object[] tblFields)
		{
			byte[] bufData = PanelWire.Encode(PanelWire.Join(tblFields), null);
			m_clsClient.Send(bufData, bufData.Length, m_clsBridge);
		}

		public void Dispose()
		{
			m_clsStop.Cancel();
			m_clsClient.Dispose();
		}
	}
}

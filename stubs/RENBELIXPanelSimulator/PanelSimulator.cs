// Stands in for a RENBELIX alarm panel with an IP module: it identifies itself to the bridge with its
// integration id, proves it knows its integration access code, then reports 2 partitions and 4 zones
// (zones 1-2 in partition 1, 3-4 in partition 2), its access codes (code 1, the master code, in both partitions)
// and one virtual keypad; arms, disarms and bypasses, switches its command outputs, door chime and zone attributes
// when told with a valid access code, writes access codes when told with the master code, raises fire, medical and
// panic alarms, and raises zone, alarm and duress events. Its virtual keypad takes key presses (a code and Stay or
// Away arms, a code disarms, * 5 and the master code programs access codes) and shows two display lines.
// It speaks the SDK stand-in's datagram format (PanelWire).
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

		public class CodeState
		{
			public string Label;
			public string Value;
			public SortedSet<uint> Partitions = new();
			/// <summary>The six attribute states in the order of the CODE datagram (2: disabled).</summary>
			public string Attributes = "2,2,2,2,2,2";
		}

		/// <summary>A virtual keypad: the digits typed so far and where a programming session stands.</summary>
		public class KeypadState
		{
			public uint Partition;
			public string Entry = string.Empty;
			public KeypadStep Step;
			public uint Slot;
			public string Message;
		}

		public enum KeypadStep { Idle, Star, MasterCode, SelectCode, NewCode }

		public const int CodeLength = 4;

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
		private readonly CancellationTokenSource m_clsStop = new();
		private byte[] m_bufKey;
		private byte[] m_bufPendingKey;

		public PanelSimulator(IPEndPoint clsBridge, string strIntegrationId, string strAccessCode, string strUserCode)
		{
			m_clsBridge = clsBridge;
			m_strIntegrationId = strIntegrationId;
			m_strAccessCode = strAccessCode;
			Codes[1] = new CodeState { Label = "Master Code", Value = strUserCode, Partitions = { 1, 2 } };
			Partitions[1] = new PartitionState { Label = "Partition 1" };
			Partitions[2] = new PartitionState { Label = "Partition 2" };
			for (uint i = 1; i <= 4; i++)
				Zones[i] = new ZoneState { Partition = i <= 2 ? 1u : 2u, Label = "Zone " + i };
		}

		public Dictionary<uint, PartitionState> Partitions { get; } = new();
		public Dictionary<uint, ZoneState> Zones { get; } = new();
		public SortedDictionary<uint, CodeState> Codes { get; } = new();
		public Dictionary<uint, KeypadState> Keypads { get; } = new();
		/// <summary>The keypad's two display lines as last sent, by keypad.</summary>
		public Dictionary<uint, string[]> Displays { get; } = new();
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
					foreach (uint c in Codes.Keys) SendCode(c);
					Send("SYNCED", 1);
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
		/// ZATTR|partition|zone|chime|bypass enable|code (states are the SDK enums' numbers); the virtual keypad's
		/// KEYPAD|partition|keypad|mode and KEY|partition|keypad|key; the access codes' CODELABEL|0|index|label|code,
		/// CODEVALUE|0|index|value|code, CODEATTR|0|index|states|code, ASSIGN and UNASSIGN|0|index|partitions|code.
		/// </summary>
		private RequestResultCode Execute(string[] tblCommand)
		{
			Log?.Invoke(string.Join(' ', tblCommand.Take(tblCommand.Length - 1)));
			if (tblCommand[0] is "CODELABEL" or "CODEVALUE" or "CODEATTR" or "ASSIGN" or "UNASSIGN")
				return ExecuteCode(tblCommand);
			if (!Partitions.TryGetValue(uint.Parse(tblCommand[1]), out var clsPartition))
				return RequestResultCode.Common_FunctionNotAvailable;
			uint numPartition = uint.Parse(tblCommand[1]);
			switch (tblCommand[0])
			{
				case "ARM":
					return Arm(numPartition, (PartitionArmedState)int.Parse(tblCommand[2]), tblCommand[3]);
				case "DISARM":
					return Disarm(numPartition, tblCommand[2]);
				case "BYPASS":
					if (!Valid(numPartition, tblCommand[4])) return RequestResultCode.Common_InvalidUserCredentials;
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
					if (!Valid(numPartition, tblCommand[4])) return RequestResultCode.Common_InvalidUserCredentials;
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
					if (!Valid(numPartition, tblCommand[3])) return RequestResultCode.Common_InvalidUserCredentials;
					var flgChime = (DoorChimeEnabledState)int.Parse(tblCommand[2]);
					clsPartition.Chime = flgChime == DoorChimeEnabledState.Chime_Toggle ? !clsPartition.Chime : flgChime == DoorChimeEnabledState.Chime_Enabled;
					return RequestResultCode.Common_Success;
				case "SILENCE":
					return !Valid(numPartition, tblCommand[2]) ? RequestResultCode.Common_InvalidUserCredentials : RequestResultCode.Common_Success;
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
					if (!Valid(numPartition, tblCommand[5])) return RequestResultCode.Common_InvalidUserCredentials;
					if (!Zones.TryGetValue(uint.Parse(tblCommand[2]), out var clsAttributed) || clsAttributed.Partition != numPartition) return RequestResultCode.Common_FunctionNotAvailable;
					clsAttributed.Chime = (ZoneAttributesChimeFunctionState)int.Parse(tblCommand[3]) == ZoneAttributesChimeFunctionState.ChimeFunction_Enabled;
					clsAttributed.BypassEnabled = (ZoneAttributesBypassEnableState)int.Parse(tblCommand[4]) == ZoneAttributesBypassEnableState.BypassEnable_Enabled;
					return RequestResultCode.Common_Success;
				case "KEYPAD":
					Keypads[uint.Parse(tblCommand[2])] = new KeypadState { Partition = numPartition };
					SendDisplay(uint.Parse(tblCommand[2]));
					return RequestResultCode.Common_Success;
				case "KEY":
					if (!Keypads.TryGetValue(uint.Parse(tblCommand[2]), out var clsKeypad) || clsKeypad.Partition != numPartition) return RequestResultCode.VirtualKeypad_InvalidKeypadNumber;
					Press(clsKeypad, (VirtualKeypadKey)int.Parse(tblCommand[3]));
					SendDisplay(uint.Parse(tblCommand[2]));
					return RequestResultCode.Common_Success;
				default:
					return RequestResultCode.Common_FunctionNotAvailable;
			}
		}

		private bool Valid(uint numPartition, string strCode) => Codes.Values.Any(c => c.Value == strCode && c.Partitions.Contains(numPartition));

		private RequestResultCode Arm(uint numPartition, PartitionArmedState flgMode, string strCode)
		{
			if (!Valid(numPartition, strCode)) return RequestResultCode.Common_InvalidUserCredentials;
			if (Zones.Values.Any(z => z.Partition == numPartition && z.Open && !z.Bypassed)) return RequestResultCode.Partition_PartitionFailedToArm;
			Partitions[numPartition].Armed = flgMode;
			SendPartition(numPartition);
			return RequestResultCode.Common_Success;
		}

		private RequestResultCode Disarm(uint numPartition, string strCode)
		{
			if (!Valid(numPartition, strCode)) return RequestResultCode.Common_InvalidUserCredentials;
			Partitions[numPartition].Armed = PartitionArmedState.Disarmed;
			if (Partitions[numPartition].Alarm)
				Restore(numPartition);
			SendPartition(numPartition);
			return RequestResultCode.Common_Success;
		}

		/// <summary>Access-code writes of the panel as a whole, with the master code (code 1).</summary>
		private RequestResultCode ExecuteCode(string[] tblCommand)
		{
			if (tblCommand[^1] != Codes[1].Value) return RequestResultCode.Common_InvalidUserCredentials;
			if (!Codes.TryGetValue(uint.Parse(tblCommand[2]), out var clsCode)) return RequestResultCode.Common_FunctionNotAvailable;
			switch (tblCommand[0])
			{
				case "CODELABEL": clsCode.Label = tblCommand[3]; break;
				case "CODEVALUE" when tblCommand[3].Length == CodeLength && tblCommand[3].All(char.IsDigit): clsCode.Value = tblCommand[3]; break;
				case "CODEATTR": clsCode.Attributes = tblCommand[3]; break;
				case "ASSIGN": clsCode.Partitions.UnionWith(tblCommand[3].Split(',').Select(uint.Parse).Where(Partitions.ContainsKey)); break;
				case "UNASSIGN": clsCode.Partitions.ExceptWith(tblCommand[3].Split(',').Select(uint.Parse)); break;
				default: return RequestResultCode.Common_FunctionNotAvailable;
			}
			SendCode(uint.Parse(tblCommand[2]));
			return RequestResultCode.Common_Success;
		}

		/// <summary>
		/// A key at a virtual keypad. Digits make up a code: with the partition armed a valid code disarms it, with it disarmed a valid
		/// code and Stay (F1) or Away (F2) arm it. * 5 and the master code start access-code programming: two digits pick a code,
		/// four more set its value (in this partition); # ends programming or clears what was typed.
		/// </summary>
		private void Press(KeypadState k, VirtualKeypadKey flgKey)
		{
			uint p = k.Partition;
			int numDigit = flgKey >= VirtualKeypadKey.Key_0_Short && flgKey <= VirtualKeypadKey.Key_9_Short ? flgKey - VirtualKeypadKey.Key_0_Short : -1;
			if (flgKey == VirtualKeypadKey.Key_Pound_Short)
			{
				if (k.Step >= KeypadStep.SelectCode)
					Send("PROG", (int)ProgrammingMode.AccessCodeProgramming, (int)ProgrammingState.End);
				(k.Step, k.Entry) = (KeypadStep.Idle, string.Empty);
			}
			else if (flgKey == VirtualKeypadKey.Key_Star_Short && k.Step == KeypadStep.Idle)
				(k.Step, k.Entry) = (KeypadStep.Star, string.Empty);
			else if (k.Step == KeypadStep.Star)
				k.Step = numDigit == 5 ? KeypadStep.MasterCode : KeypadStep.Idle;
			else if (numDigit >= 0)
			{
				k.Entry += numDigit;
				if (k.Step == KeypadStep.SelectCode && k.Entry.Length == 2)
					(k.Step, k.Slot, k.Entry) = (KeypadStep.NewCode, uint.Parse(k.Entry), string.Empty);
				else if (k.Entry.Length < CodeLength)
					return;
				else if (k.Step == KeypadStep.MasterCode)
				{
					k.Step = k.Entry == Codes[1].Value ? KeypadStep.SelectCode : KeypadStep.Idle;
					if (k.Step == KeypadStep.SelectCode)
						Send("PROG", (int)ProgrammingMode.AccessCodeProgramming, (int)ProgrammingState.Begin);
					else
						k.Message = "Invalid Code";
				}
				else if (k.Step == KeypadStep.NewCode)
				{
					if (!Codes.TryGetValue(k.Slot, out var clsCode))
						Codes[k.Slot] = clsCode = new CodeState { Label = $"User {k.Slot:00}" };
					(clsCode.Value, k.Step) = (k.Entry, KeypadStep.SelectCode);
					clsCode.Partitions.Add(p);
					SendCode(k.Slot);
				}
				else if (Partitions[p].Armed != PartitionArmedState.Disarmed)
					k.Message = Disarm(p, k.Entry) == RequestResultCode.Common_Success ? "Disarmed" : "Invalid Code";
				else
					return;
				k.Entry = string.Empty;
			}
			else if (flgKey is VirtualKeypadKey.Key_Func1_Short or VirtualKeypadKey.Key_Func2_Short && k.Step == KeypadStep.Idle)
			{
				var flgResult = Arm(p, flgKey == VirtualKeypadKey.Key_Func1_Short ? PartitionArmedState.StayArmed : PartitionArmedState.AwayArmed, k.Entry);
				k.Message = flgResult == RequestResultCode.Common_Success ? null : flgResult == RequestResultCode.Partition_PartitionFailedToArm ? "Not Ready" : "Invalid Code";
				k.Entry = string.Empty;
			}
		}

		/// <summary>Line 1: the partition's state (or programming); line 2: a message, the code typed so far as stars, or a prompt.</summary>
		private void SendDisplay(uint numKeypad)
		{
			KeypadState k = Keypads[numKeypad];
			PartitionState p = Partitions[k.Partition];
			bool bReady = !Zones.Values.Any(z => z.Partition == k.Partition && z.Open && !z.Bypassed);
			string strState = k.Step >= KeypadStep.SelectCode ? "Code Programming" : p.Alarm ? "Alarm in Memory" : p.Armed != PartitionArmedState.Disarmed
				? (p.Armed == PartitionArmedState.StayArmed ? "Armed Stay" : "Armed Away") : bReady ? "Ready to Arm" : "Not Ready";
			string strPrompt = k.Message ?? (k.Entry.Length > 0 ? "Code: " + new string('*', k.Entry.Length) : k.Step switch
			{
				KeypadStep.MasterCode => "Master Code",
				KeypadStep.SelectCode => "Select Code 1-48",
				KeypadStep.NewCode => $"New Code for {k.Slot:00}",
				_ => "Enter Code",
			});
			k.Message = null;
			Displays[numKeypad] = new[] { strState, strPrompt };
			Send("LCD", k.Partition, numKeypad, 0, strState);
			Send("LCD", k.Partition, numKeypad, 1, strPrompt);
		}

		private void SendCode(uint numCode)
		{
			CodeState c = Codes[numCode];
			Send("CODE", 0, numCode, c.Label, c.Value, string.Join(',', c.Partitions), c.Attributes);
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

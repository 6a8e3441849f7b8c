// Stands in for the vendor SDK's ITv2 channel (094 Channel.cs and its native half): one per panel. It reads
// the panel's datagrams (PanelWire), identifies it, asks the data store for its integration access code,
// checks the panel's proof, encrypts the session, keeps the picture of the panel's partitions and zones,
// and sends the bridge's requests, waiting for the panel's result.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.StandIn
{
	internal class Channel : ComponentBase, IChannel
	{
		public event ChannelEventNotificationEventHandler EventNotificationEvent;
		public event ChannelErrorNotificationEventHandler ErrorNotificationEvent;
		public event ChannelStateNotificationEventHandler StateNotificationEvent;
		public event ChannelRawDataByteArrayEventHandler PacketReceivedEvent;
		public event ChannelRawDataByteArrayEventHandler SendDataPacketEvent;
		public event ChannelRawDataByteArrayEventHandler InspectPayloadEvent;
		public event ChannelProprietaryDataEventHandler DataProcessingEvent;

		private readonly ConcurrentDictionary<int, TaskCompletionSource<RequestResultCode>> m_lstPending = new();
		private readonly Dictionary<CipherType, IBlockCipher> m_lstCiphers = new();
		private int m_numLastRequest;
		private string m_strChallenge;
		private string m_strAccessCode;
		private byte[] m_bufKey;
		private DateTime m_dtLastReceived = DateTime.UtcNow;
		private bool m_bHalfOpenRaised;
		private bool m_bSynced;
		private bool m_bAttached;

		public Channel(ProtocolType flgProtocol)
		{
			Protocol = flgProtocol;
			Image = new PanelImage(this);
		}

		/// <summary>How many virtual keypads the panel hosts, as it tells when it has sent its picture (SYNCED|keypads).</summary>
		public uint SupportedKeypads { get; private set; }

		/// <summary>The panel as its datagrams describe it; security bases read and watch it.</summary>
		public PanelImage Image { get; }

		public ProtocolType Protocol { get; }
		public string PeerIdentifier { get; set; }
		public string ConnectionInfo { get; set; }
		public uint StatusFlags { get; private set; }
		public IDataStore DataStore { get; set; }
		public ushort RxIdleTimeout { get; set; }
		public ushort TxIdleTimeout { get; set; }
		public ushort TxRetryDelay { get; set; } = 5;
		public ushort TxRetryCount { get; set; } = 4;
		public object Tag { get; set; }

		public void SetBlockCipher(CipherType flgType, IBlockCipher clsCipher) => m_lstCiphers[flgType] = clsCipher;

		public bool OpenChannel(string strArguments) => true;

		public void CloseChannel()
		{
			if (m_bufKey != null)
				Send(PanelWire.Join("BYE"));
			StatusFlags = unchecked((uint)ChannelState.Channel_Is_Closing);
			EventNotificationEvent?.Invoke(this, PeerIdentifier, ChannelEvent.Closed);
		}

		public void ResetChannel()
		{
			m_bufKey = null;
			m_bSynced = false;
			StatusFlags = 0;
		}

		/// <summary>A security base reads this channel's panel from now on.</summary>
		internal void Attach() => m_bAttached = true;

		/// <summary>
		/// The channel reports Authenticated at the first tick after the panel has synced and a security base reads it.
		/// A panel left half open: silent for longer than RxIdleTimeout seconds.
		/// </summary>
		public void ProcessState()
		{
			if (m_bSynced && m_bAttached && (StatusFlags & (uint)ChannelState.Authenticated) == 0)
			{
				StatusFlags |= (uint)ChannelState.Authenticated;
				StateNotificationEvent?.Invoke(this, PeerIdentifier, ChannelEvent.InternalState, StatusFlags);
			}
			if (m_bSynced && RxIdleTimeout > 0 && !m_bHalfOpenRaised && DateTime.UtcNow - m_dtLastReceived > TimeSpan.FromSeconds(RxIdleTimeout))
			{
				m_bHalfOpenRaised = true;
				EventNotificationEvent?.Invoke(this, PeerIdentifier, ChannelEvent.IsHalfOpen);
			}
		}

		public uint ReceiveRawData(byte[] bufData)
		{
			m_dtLastReceived = DateTime.UtcNow;
			m_bHalfOpenRaised = false;
			PacketReceivedEvent?.Invoke(this, PeerIdentifier, ChannelEvent.PacketReceived, bufData);
			string strText = PanelWire.Decode(bufData, bufData.Length > 0 && bufData[0] == 'E' ? m_bufKey : null);
			if (strText == null)
			{
				ErrorNotificationEvent?.Invoke(this, PeerIdentifier, ChannelEvent.ProtocolFailure, ChannelError.Decryption_Failure);
				// A panel of a session this channel never opened (its bridge was replaced or restarted) is told to identify again.
				if (m_bufKey == null)
					Send(PanelWire.Join("DENY"));
				return 0;
			}
			string[] tblFields = PanelWire.Split(strText);
			if (bufData[0] == 'P')
				Handshake(tblFields);
			else
				Update(tblFields);
			return (uint)bufData.Length;
		}

		private void Handshake(string[] tblFields)
		{
			switch (tblFields[0])
			{
				case "HELLO" when tblFields.Length > 1:
					ResetChannel();
					PeerIdentifier = tblFields[1];
					EventNotificationEvent?.Invoke(this, PeerIdentifier, ChannelEvent.Identified);
					m_strAccessCode = LookUpAccessCode(PeerIdentifier);
					if (m_strAccessCode == null)
					{
						ErrorNotificationEvent?.Invoke(this, PeerIdentifier, ChannelEvent.ProtocolFailure, ChannelError.Unknown_Peer_Identifier);
						Send(PanelWire.Join("DENY"));
						return;
					}
					m_strChallenge = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
					Send(PanelWire.Join("CHALLENGE", m_strChallenge));
					break;
				case "PROOF" when tblFields.Length > 1 && m_strChallenge != null:
					if (!CryptographicOperations.FixedTimeEquals(System.Text.Encoding.ASCII.GetBytes(tblFields[1]), System.Text.Encoding.ASCII.GetBytes(PanelWire.Proof(m_strAccessCode, m_strChallenge))))
					{
						Send(PanelWire.Join("DENY"));
						ErrorNotificationEvent?.Invoke(this, PeerIdentifier, ChannelEvent.ProtocolFailure, ChannelError.RequestAccess_Rejected);
						return;
					}
					m_bufKey = PanelWire.SessionKey(m_strAccessCode, m_strChallenge);
					StatusFlags = (uint)(ChannelState.Incoming_Traffic_Encrypted | ChannelState.Outgoing_Traffic_Encrypted | ChannelState.Product_Is_Supported);
					Send(PanelWire.Join("WELCOME"));
					break;
			}
		}

		/// <summary>Answers the data store's account lookup the way the bridge's data store expects it.</summary>
		private string LookUpAccessCode(string strIdentifier)
		{
			string strAnswer = DataStore?.SelectData($"Category=ITV2;Selector=AccountInfo;ITV2_Identifier={strIdentifier}");
			if (string.IsNullOrEmpty(strAnswer))
				return null;
			foreach (string strPair in strAnswer.Split(';'))
			{
				string[] tblPair = strPair.Split('=', 2);
				if (tblPair.Length == 2 && tblPair[0] == "ITV2_AccessCode" && tblPair[1].Length > 0)
					return tblPair[1];
			}
			return null;
		}

		private void Update(string[] tblFields)
		{
			switch (tblFields[0])
			{
				case "RESULT":
					if (m_lstPending.TryRemove(int.Parse(tblFields[1]), out var clsPending))
						clsPending.TrySetResult((RequestResultCode)int.Parse(tblFields[2]));
					break;
				case "SYNCED":
					SupportedKeypads = tblFields.Length > 1 ? uint.Parse(tblFields[1]) : 0;
					m_bSynced = true;
					break;
				case "PING":
					break;
				case "BYE":
					EventNotificationEvent?.Invoke(this, PeerIdentifier, ChannelEvent.Disconnected);
					break;
				default:
					Image.Apply(tblFields);
					break;
			}
		}

		/// <summary>Sends a request to the panel and waits for its result, resending every TxRetryDelay seconds, TxRetryCount times.</summary>
		public IRequestResult Request(params object[] tblFields)
		{
			if (m_bufKey == null)
				return new RequestResult(RequestResultCode.Target_NoActiveSession);
			int numRequest = Interlocked.Increment(ref m_numLastRequest);
			var clsPending = new TaskCompletionSource<RequestResultCode>(TaskCreationOptions.RunContinuationsAsynchronously);
			m_lstPending[numRequest] = clsPending;
			string strText = PanelWire.Join(new object[] { "CMD", numRequest }.Concat(tblFields).ToArray());
			for (int i = 0; i < Math.Max(1, (int)TxRetryCount); i++)
			{
				Send(strText);
				if (clsPending.Task.Wait(TimeSpan.FromSeconds(Math.Max(1, (int)TxRetryDelay))))
					return new RequestResult(clsPending.Task.Result);
			}
			m_lstPending.TryRemove(numRequest, out _);
			return new RequestResult(RequestResultCode.Target_Timeout);
		}

		private void Send(string strText)
		{
			byte[] bufData = PanelWire.Encode(strText, m_bufKey);
			SendDataPacketEvent?.Invoke(this, PeerIdentifier, ChannelEvent.SendDataPacket, bufData);
		}

		public void SendDataPacket(IProtocolData bufPacket, byte numTimeout) => throw new NotSupportedException("The stand-in channel sends requests, not raw packets.");
		public IProtocolData SendRawPayload(byte[] bufData, byte numTimeout) => throw new NotSupportedException("The stand-in channel sends requests, not raw payloads.");

		public string SelectData(string strParams) => DataStore?.SelectData(strParams);
		public uint InsertData(string strParams) => DataStore?.InsertData(strParams) ?? 0;
		public uint UpdateData(string strParams) => DataStore?.UpdateData(strParams) ?? 0;
		public uint DeleteData(string strParams) => DataStore?.DeleteData(strParams) ?? 0;
	}
}

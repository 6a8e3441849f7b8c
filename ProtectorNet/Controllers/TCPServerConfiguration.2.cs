using System.Linq;

namespace ProtectorNet.Controllers
{
	public class TCPServerConfiguration
	{
		// 1 byte header + 1 byte type + 4 bytes panel id + 2 bytes data length (n)
		public const int PacketHeaderTypeBytes = 1;
		public const int PacketTypeBytes = 1;
		public const int PanelIdBytes = 4;
		public const int DataBytesLength = 2; // a number from 0 to maxpayload size
		// so its 8 bytes not including the security bytes
		public const int NumberOfHeaderBytes = PacketHeaderTypeBytes + PacketTypeBytes + PanelIdBytes + DataBytesLength;
		public const int MaxPayLoad = 1024;//max payload length in bytes
		public const int PayLoadPaddingBytes = 4;
		/// <summary>
		/// Seconds, unlike the millisecond properties below; convert before comparing them.
		/// </summary>
		public const int TimeToFinishWriteBeforeKillingSocket = 3;//seconds
		/// <summary>
		/// 1040 bytes covers 8 header + 1024 payload + 4 padding = 1036, with 4 bytes to spare.
		/// </summary>
		public const ushort MaxBufferSize = 1040;
		/// <summary>
		/// Kept equal to the buffer size, so a full packet fills the whole receive buffer.
		/// </summary>
		public const ushort MaxPacketSize = MaxBufferSize;
		public const byte ServerPacketHeaderByte = 0x5A;//90 or 'Z'
		public const byte PanelPacketHeaderByte = 0xA5;//165
		public int TimeBeforeAutoDisconnect { get; set; } = 30000; //in millseconds
		public int TimeToLiveInterval { get; set; } = 5000; //timeout between dispatch and receive in broadcast
		public int MaxWaitingTCPClients { get; set; } = 5;
		public int ListenPort { get; set; } = 9876;
		public bool APBResetToOutside { get; set; } = false;
	}
}

/*
 * Keeps the tunable TCP listener settings as instance properties with defaults, next to
 * compile-time constants that fix the packet header layout and the size limits for buffers and
 * payloads.
 */
using System;

namespace ProtectorNet.Controllers
{
    public class TCPServerConfiguration
    {
        public int TimeBeforeAutoDisconnect { get; set; } = 30000;
        public int TimeToLiveInterval { get; set; } = 5000;
        public int MaxWaitingTCPClients { get; set; } = 5;
        public int ListenPort { get; set; } = 9876;
        public int OverridePort { get; set; } = 0;
        public bool APBResetToOutside { get; set; } = false;
        
        public int ExpanderOfflineDebounceMs { get; set; }= 500; //default 500ms

        public const int PacketHeaderTypeBytes = 1;
        public const int PacketTypeBytes = 1;
        public const int PanelIdBytes = 4;

        public const int DataBytesLength = 2;
        /// <summary>
        /// Works out to 1 + 1 + 4 + 2 = 8 header bytes.
        /// </summary>
        public const int NumberOfHeaderBytes = PacketHeaderTypeBytes + PacketTypeBytes + PanelIdBytes + DataBytesLength; 
        public const int MaxPayLoad = 1024;
        public const int PayLoadPaddingBytes = 4;
        public const int TimeToFinishWriteBeforeKillingSocket = 3; //seconds
        public const ushort MaxBufferSize = 1040;

        public const byte ServerPacketHeaderByte = 0x5A;
        public const byte PanelPacketHeaderByte = 0xA5;

        /// <summary>
        /// Works out to 1 + 1 + 4 + 2 + 8 + 1024 = 1040, the same value as MaxBufferSize.
        /// </summary>
        public const ushort MaxPacketSize = sizeof(byte) + sizeof(byte) + sizeof(UInt32) + sizeof(UInt16) + NumberOfHeaderBytes + MaxPayLoad;
    }
}

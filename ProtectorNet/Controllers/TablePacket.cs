/*
 * Builds the outgoing byte frame for one server packet addressed to a panel. A packet is created
 * with its type, panel id and expected response types. It may get a data buffer sized by
 * InitPayloadBuffer and filled by SetPayloadHeader and SetPayload, and it is then serialized by
 * GetBytes. GetBytes picks the old or new frame layout from the session; the new layout may
 * prepend an id byte and encrypt the body with the session id and key. Acknowledgement and success
 * state are set on the object from outside.
 */
using System.IO;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class TablePacket
    {
        public uint BankNumber { get; private set; }

        public uint SectorNumber { get; private set; }

        public uint PacketNumber { get; private set; }

        public byte[] PacketData { get; private set; }
        /// <summary>
        /// Reads the current buffer, so the value changes once InitPayloadBuffer replaces it.
        /// </summary>
        public int PacketSize { get { return this.PacketData.Length; } }

        public ServerPacketType PacketType { get; }


        /// <summary>
        /// Sizes recorded by InitPayloadBuffer; both stay 0 until it is called, so SetPayloadHeader
        /// and SetPayload then reject any non-empty input.
        /// </summary>
        private int payloadHeaderSize;
        private int payloadSize;

        public PanelPacketType? SuccessfullResponse { get; }
        public PanelPacketType? FailedResponse { get; }
        /// <summary>
        /// True when at least one of the two response types was supplied.
        /// </summary>
        public bool RequiresReponse { get { return this.SuccessfullResponse.HasValue || this.FailedResponse.HasValue; } }

        public uint PanelId { get; }

        /// <summary>
        /// The new frame layout reads RequiresId from this, so it must be set before GetBytes is
        /// called on a new-format session.
        /// </summary>
        public ServerCommand AssocaitedCommand { get; set; }

        public bool AcknowledgementReceived { get; set; }

        public bool? WasSuccessful { get; internal set; }

        /// <summary>
        /// Starts with an empty data buffer; bank and sector stay 0 until SetPacketIdentifiers is
        /// called.
        /// </summary>
        public TablePacket(uint panelId, ServerPacketType packetType, PanelPacketType? successfullResponse = null, PanelPacketType? failedResponse = null, uint packetNumber = 1)
        {
            this.PanelId = panelId;
            this.PacketType = packetType;
            this.SuccessfullResponse = successfullResponse;
            this.FailedResponse = failedResponse;
            this.PacketNumber = packetNumber;
            this.PacketData = new byte[] { };
        }

        public TablePacket(byte[] packetData, uint bankNumber, uint sectorNumber, uint panelId, ServerPacketType packetType, PanelPacketType? successfullResponse = null, PanelPacketType? failedResponse = null, uint packetNumber = 1)
        {
            this.PacketData = packetData;
            this.BankNumber = bankNumber;
            this.SectorNumber = sectorNumber;
            this.PanelId = panelId;
            this.PacketType = packetType;
            this.SuccessfullResponse = successfullResponse;
            this.FailedResponse = failedResponse;
            this.PacketNumber = packetNumber;
        }

        /// <summary>
        /// Allocates a zeroed buffer with the header first and the payload right after it,
        /// replacing any existing data; for example header 4 and payload 12 give 16 bytes with the
        /// payload starting at offset 4.
        /// </summary>
        public void InitPayloadBuffer(int payloadHeaderSize, int payloadSize)
        {
            this.payloadHeaderSize = payloadHeaderSize;
            this.payloadSize = payloadSize;
            this.PacketData = new byte[payloadHeaderSize + payloadSize];
        }

        /// <summary>
        /// Sets the packet identifiers (packet number, bank number and sector number) for transmission
        /// </summary>
        /// <param name="packetNumber">Packet number</param>
        /// <param name="bankNumber">Bank number</param>
        /// <param name="sectorNumber">Sector number</param>
        public void SetPacketIdentifiers(uint packetNumber, uint bankNumber, uint sectorNumber)
        {
            this.PacketNumber = packetNumber;
            this.BankNumber = bankNumber;
            this.SectorNumber = sectorNumber;
        }

        public void SetPayloadHeader(byte[] payloadHeaderBytes)
        {
            if (payloadHeaderBytes.Length > this.payloadHeaderSize) throw new System.InvalidOperationException($"Specified payload header contains {payloadHeaderBytes.Length} bytes exceeding the size of the buffer {this.payloadHeaderSize} bytes");

            // Header bytes are copied from offset 0; a shorter header leaves the rest of the
            // header area zero.
            System.Array.Copy(payloadHeaderBytes, 0, this.PacketData, 0, payloadHeaderBytes.Length);
        }

        public void SetPayload(byte[] payloadBytes)
        {
            if (payloadBytes.Length > this.payloadSize) throw new System.InvalidOperationException($"Specified payload contains {payloadBytes.Length} bytes exceeding the size of the buffer {this.payloadSize} bytes");

            // The payload always starts at payloadHeaderSize, whatever length of header was
            // actually written.
            System.Array.Copy(payloadBytes, 0, this.PacketData, this.payloadHeaderSize, payloadBytes.Length);
        }

        public byte[] GetBytes(IGen1PanelSession session, byte? idNumber = null)
        {
            // idNumber is only used by the new layout; the old layout ignores it.
            if (session.IsNewFormat) return this.GetNewFormatBytes(session, idNumber);
            else return this.GetOldFormatBytes(session);
        }

        /// <summary>
        /// Old layout: lead byte 0x5A, packet type byte, panel id, data length as a short, then the
        /// data, with no id byte and no encryption.
        /// </summary>
        private byte[] GetOldFormatBytes(IGen1PanelSession? session)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                ByteWriter.WriteTo(stream, true, writer =>
                {
                    writer.WriteByte(0x5A);
                    writer.WriteByte((byte)this.PacketType);
                    writer.WriteInt(this.PanelId);
                    writer.WriteShort(this.PacketData != null ? this.PacketData.Length : 0);
                    if (this.PacketData != null && this.PacketData.Length > 0)
                        writer.WriteBytes(this.PacketData);
                });
                return stream.ToArray();
            }
        }

        private byte[] GetNewFormatBytes(IGen1PanelSession? session, byte? idNumber)
        {
            // A null buffer counts as zero data bytes for the length.
            int numOfDataByte = this.PacketData != null ? this.PacketData.Length : 0;
            using (MemoryStream stream = new MemoryStream())
            {
                ByteWriter.WriteTo(stream, true, writer =>
                {
                    writer.WriteByte(0x5A);
                    // Login and prelogin acknowledgements are sent in the clear even on an
                    // encrypted session.
                    if (session.IsEncypted && this.PacketType != ServerPacketType.Login_Ack && this.PacketType != ServerPacketType.Login_Ack_With_Time &&
                        this.PacketType != ServerPacketType.Prelogin_Ack && this.PacketType != ServerPacketType.Prelogin_Error_Ack && this.PacketType != ServerPacketType.Prelogin_Nack)
                    {
                        // On the encrypted path 0xFA takes the place of the packet type byte; the
                        // real type is passed into EncryptPacket instead.
                        writer.WriteByte(0xFA);
                        int payloadLength = numOfDataByte;
                        // The id byte is added only when the command needs one and a value was
                        // given; for example 10 data bytes plus an id give an 11-byte payload with
                        // the id at index 0.
                        if(this.AssocaitedCommand.RequiresId && idNumber.HasValue) payloadLength++;
                        byte[] payload = new byte[payloadLength];
                        if (this.AssocaitedCommand.RequiresId && idNumber.HasValue)
                        {
                            payload[0] = idNumber.Value;
                            System.Array.Copy(this.PacketData, 0, payload, 1, this.PacketData.Length);
                        }
                        else
                        {
                            System.Array.Copy(this.PacketData, 0, payload, 0, this.PacketData.Length);
                        }
                        int packetLength;
                        var encryptedPacket = EncryptionHelper.EncryptPacket(PacketType, payload, session.SessionId, session.EncryptionKey, out packetLength);
                        writer.WriteInt(this.PanelId);
                        // The length written is the one EncryptPacket reports, not the plain
                        // payload length.
                        writer.WriteShort(packetLength);
                        writer.WriteBytes(encryptedPacket);
                    }
                    else
                    {
                        writer.WriteByte((byte)this.PacketType);
                        int packetLength = numOfDataByte;
                        // Plain path: same header as the old layout, but the length counts the
                        // optional id byte, which is written before the data.
                        if(this.AssocaitedCommand.RequiresId && idNumber.HasValue) packetLength++;
                        writer.WriteInt(this.PanelId);
                        writer.WriteShort(packetLength);
                        if (this.AssocaitedCommand.RequiresId && idNumber.HasValue) writer.WriteByte(idNumber.Value);
                        if (this.PacketData != null && this.PacketData.Length > 0) writer.WriteBytes(this.PacketData);
                    }

                });
                return stream.ToArray();
            }
        }
    }
}

/*
 * Builds the one general-command packet that makes a panel act as if a card were read at one of
 * its readers. The constructor stores the reader, site code and card number. GetPayloadData packs
 * them little-endian into an eight-byte payload and expects 210 on success or 211 on failure.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class SendCardReadFromServer : CommandBase
    {
        public int ReaderIndex { get; set; }
        public int SiteCode { get; set; }
        public uint CardNumber { get; set; }
        public override byte CommandIdentifier => (byte)this.PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => (PanelPacketType?)210;
        public override PanelPacketType? FailedResponse => (PanelPacketType?)211;
        public override ServerPacketType PacketType => ServerPacketType.GeneralCommand;
        public override uint PanelId { get; set; }
        public override bool HasIDByte => true;

        public SendCardReadFromServer(uint panelId, int siteCode, uint cardNumber, int readerIndex) : base(panelId)
        {
            this.SiteCode = siteCode;
            this.CardNumber = cardNumber;
            ReaderIndex = readerIndex;

        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);

            // Only the low 16 bits of SiteCode reach the panel, so 70000 (0x11170) is sent as
            // 0x1170.
            var siteCode = (ushort)SiteCode;
            var cardNumber = (uint)CardNumber;

            // Readers count from 1 here but from 0 on the wire, so reader 1 is sent as 0. An index
            // of 0 wraps to 255.
            byte readerNumber = (byte)(ReaderIndex - 1);

            // After the 0x06 lead byte, the reader byte and the two site code bytes, card
            // 0x12345678 is laid out as 78 56 34 12.
            var buffer = new byte[]
            {
                      (byte)0x06,
                      readerNumber,
                      (byte)(siteCode & 0xFF),  (byte)((siteCode >> 8) & 0xFF),
                      (byte)(cardNumber & 0xFF), (byte)((cardNumber >> 8) & 0xFF), (byte)((cardNumber >> 16) & 0xFF), (byte)((cardNumber >> 24) & 0xFF)
            };

            packet.InitPayloadBuffer(0, buffer.Length);
            packet.SetPayload(buffer);

            return new[] { packet };
        }
    }
}

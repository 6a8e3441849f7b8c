/*
 * Packs a site code and card number for one reader into a single GeneralCommand packet with
 * subcommand byte 6. The panel's answer is expected to be Access_Grant on success or Access_Denied
 * on failure.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class SendCardReadFromServer : CommandBase
    {
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
            var sc = (ushort)SiteCode;
            var cn = CardNumber;
            // ReaderIndex is 1-based here and 0-based on the wire, so reader 1 becomes 0 and
            // reader 0 would wrap to 255.
            var ri = (byte)(ReaderIndex - 1);

            // Site code takes 2 bytes and card number 4, least significant first. Site 258 with
            // card 1000 gives 06, ri, 02 01, E8 03 00 00. Only the low 16 bits of SiteCode survive
            // the ushort cast.
            var data = new byte[8];
            data[0] = 6;
            data[1] = ri;
            data[2] = (byte)sc;
            data[3] = (byte)(sc >> 8);
            data[4] = (byte)(cn);
            data[5] = (byte)(cn >> 8);
            data[6] = (byte)(cn >> 16);
            data[7] = (byte)(cn >> 24);
            packet.InitPayloadBuffer(0, data.Length);
            packet.SetPayload(data);
            return new TablePacket[] { packet };
        }

        public int ReaderIndex { get; set; }
        public int SiteCode { get; set; }
        public uint CardNumber { get; set; }
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.Access_Grant;

        public override PanelPacketType? FailedResponse => PanelPacketType.Access_Denied;

        public override ServerPacketType PacketType => ServerPacketType.GeneralCommand;

        public override uint PanelId { get; set; }
        public override bool HasIDByte => true;

        public SendCardReadFromServer(uint panelId, int siteCode, uint cardNumber, int readerIndex) : base(panelId)
        {
            SiteCode = siteCode;
            CardNumber = cardNumber;
            ReaderIndex = readerIndex;
        }
    }
}

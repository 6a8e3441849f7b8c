/*
 * Builds the server's negative answer to a panel's pre-login as one Prelogin_Nack packet whose
 * little-endian payload depends on which optional value is set. NewId takes precedence over
 * TimeToReconnect when both are set. When neither is set, the session's own panel id is sent back.
 * Like the acknowledgement, it carries no ID byte and expects no reply.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class PreLoginNotAcknowledgedCommand : CommandBase
    {
        uint panelId;

        /// <summary>
        /// Send a new id if the client should update their id to the new value.
        /// </summary>
        public int? NewId { get; set; }

        /// <summary>
        /// Send a time to reconnect (seconds) if the panel should be asked to reconcile in a later time.
        /// </summary>
        public int? TimeToReconnect { get; set; }

        public PreLoginNotAcknowledgedCommand(uint panelId, int? newId = null, int? timeToReconnect = null) : base(panelId)
        {
            NewId = newId;
            TimeToReconnect = timeToReconnect;
        }

        /// <summary>
        /// Exactly one packet is returned, in one of three payload shapes. NewId gives the 4 bytes
        /// of the new id. TimeToReconnect gives the session's panel id in 4 bytes followed by one
        /// time byte. Otherwise only the 4 panel id bytes are sent.
        /// </summary>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
            if (NewId.HasValue)
            {
                // Least significant byte first, so NewId 0x01020304 is sent as 04 03 02 01.
                var buffer = new byte[4];
                var newIdValue = NewId.Value;
                buffer[0] = (byte)newIdValue;
                buffer[1] = (byte)(newIdValue >> 8);
                buffer[2] = (byte)(newIdValue >> 16);
                buffer[3] = (byte)(newIdValue >> 24);
                packet.InitPayloadBuffer(0, buffer.Length);
                packet.SetPayload(buffer);
            }
            else if (TimeToReconnect.HasValue)
            {
                var buffer = new byte[5];
                var newTimeValue = TimeToReconnect.Value;
                // The id comes from the session passed in, not from this command's PanelId
                // property.
                buffer[0] = (byte)session.PanelId;
                buffer[1] = (byte)(session.PanelId >> 8);
                buffer[2] = (byte)(session.PanelId >> 16);
                buffer[3] = (byte)(session.PanelId >> 24);
                // Only the low byte of the seconds is kept, so reconnect times must stay within 0
                // to 255; 300 would go out as 44.
                buffer[4] = (byte)newTimeValue;
                packet.InitPayloadBuffer(0, buffer.Length);
                packet.SetPayload(buffer);
            }
            else
            {
                var buffer = new byte[4];
                buffer[0] = (byte)session.PanelId;
                buffer[1] = (byte)(session.PanelId >> 8);
                buffer[2] = (byte)(session.PanelId >> 16);
                buffer[3] = (byte)(session.PanelId >> 24);
                packet.InitPayloadBuffer(0, buffer.Length);
                packet.SetPayload(buffer);
            }
            return new List<TablePacket>()
            {
                packet
            };
        }

        public override bool HasIDByte => false;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => true;

        public override bool RequiresReponse => false;

        public override PanelPacketType? SuccessResponse => null;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.Prelogin_Nack;

        public override uint PanelId { get => panelId; set => panelId = value; }
    }
}

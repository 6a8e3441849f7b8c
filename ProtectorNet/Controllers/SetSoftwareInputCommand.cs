/*
 * Builds one general-command packet that turns a software input on a panel on or off.
 * GetPayloadData writes a three-byte payload through ByteWriter into a MemoryStream and copies it
 * into a TablePacket. It expects 210 on success or 211 on failure.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProtectorNet.Controllers
{
    public class SetSoftwareInputCommand : CommandBase
    {
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => (PanelPacketType?)210;
        public override PanelPacketType? FailedResponse => (PanelPacketType?)211;
        public override ServerPacketType PacketType => ServerPacketType.GeneralCommand;
        public override uint PanelId { get; set; }
        public override bool HasIDByte => true;

        public int InputIndex { get; set; }

        public bool State { get; set; }

        /// <summary>
        /// InputIndex stays 0 and State stays false, so both must be set before GetPayloadData
        /// runs.
        /// </summary>
        public SetSoftwareInputCommand(uint panelId) : base(panelId)
        {
        }

        public SetSoftwareInputCommand(uint panelId, int index, bool state) : base(panelId)
        {
            InputIndex = index;
            State = state;
        }

        /// <summary>
        /// Only the session's PanelId is used. A null session throws NullReferenceException before
        /// the base constructor runs.
        /// </summary>
        public SetSoftwareInputCommand(IGen1PanelSession associatedPanel, int index, bool state) : base(associatedPanel.PanelId)
        {
            InputIndex = index;
            State = state;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);

            using (var ms = new MemoryStream())
            {
                ByteWriter.WriteTo(ms, false, bw =>
                {
                    // The payload is 0x0A, then the input index as given with no 1-based shift,
                    // then 1 for on or 0 for off.
                    bw.WriteByte((byte)0x0A)
                        .WriteByte(InputIndex)
                        .WriteByte(State ? 1 : 0);
                });
                // The length is taken from the stream after writing, so it always matches the
                // array handed to SetPayload.
                packet.InitPayloadBuffer(0, (int)ms.Length);
                packet.SetPayload(ms.ToArray());

                return new[] { packet };
            }
        }
    }

    
}

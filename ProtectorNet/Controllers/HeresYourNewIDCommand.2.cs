/*
 * Builds a one-packet command that carries a new 32-bit panel identifier, sent to the panel in
 * PanelId and waiting for AssignNewID. The one-argument constructor leaves NewPanelId at 0 unless
 * it is set afterwards. The class is marked Obsolete, so any use of it raises a compiler warning.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
	[Obsolete]       //Last resort rediscover by serial 
	public class HeresYourNewIDCommand : CommandBase, IGen1Command
    {
        private uint panelId;

        public HeresYourNewIDCommand(uint panelId)
            : base(panelId)
        {
            this.panelId = panelId;
        }

        public HeresYourNewIDCommand(uint panelId, uint newPanelId)
            : base(panelId)
        {
            this.NewPanelId = newPanelId;
            this.panelId = panelId;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse);
            // Splits NewPanelId into four bytes, lowest first, with shifts rather than
            // BitConverter, so the order does not depend on the host. For example, 0x12345678 is
            // sent as 78 56 34 12.
            var data = new[] { (byte)this.NewPanelId, (byte)(this.NewPanelId >> 8), (byte)(this.NewPanelId >> 16), (byte)(this.NewPanelId >> 24) };

            packet.InitPayloadBuffer(0, data.Length);
            packet.SetPayload(data);

            return new List<TablePacket>() { packet };
        }

        /// <summary>
        /// Unlike most of the commands around it, this one reports no ID byte.
        /// </summary>
        public override bool HasIDByte => false;

        public override byte CommandIdentifier => (byte)this.PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.AssignNewID;

        public override PanelPacketType? FailedResponse => null;


        public override ServerPacketType PacketType => ServerPacketType.HeresYourNewID;

        public override uint PanelId
        {
            get => panelId;
            set => panelId = value;
        }

        [InputParameterAttribute(typeof(uint), 1)]
        public uint NewPanelId { get; set; }
    }
}

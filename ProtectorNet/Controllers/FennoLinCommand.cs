/*
 * Builds a one-packet command whose payload is a single byte naming one door, or 0xFE when no door
 * index is given. It is sent to the panel in the PanelId property and waits for FennoLin_Ack;
 * there is no failure reply type.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class FennoLinCommand : CommandBase, IGen1Command
    {
        private uint panelId;


		// DoorIndex:    OPTIONAL PARAMETER!!!   if missing, all doors on a board will unlock for the interval
		public FennoLinCommand(uint panelId, int? doorIndex = null)
            : base(panelId)
        {
            this.DoorIndex = doorIndex;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)	
		{
            var data = new byte[1];
            byte allDoors = 0xFE;
            // A null DoorIndex sends 0xFE. A set index is cast to byte, so only its low 8 bits are
            // sent: 3 goes out as 0x03, and 300 (0x12C) goes out as 0x2C.
            data[0] = this.DoorIndex.HasValue ? (byte)(this.DoorIndex.Value) : allDoors;
            var packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse);
            packet.InitPayloadBuffer(0, data.Length);
            packet.SetPayload(data);

            return new List<TablePacket>() { packet };
        }

        public override bool HasIDByte => true;

        public override ServerPacketType PacketType => ServerPacketType.FennoLin;

        public override uint PanelId
        {
            get => panelId;
            set => panelId = value;
        }

        public override PanelPacketType? SuccessResponse => PanelPacketType.FennoLin_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override byte CommandIdentifier => (byte)this.PacketType;

        public override bool IsAcknowledgement => false;
        public override bool RequiresReponse => true;

        /// <summary>
        /// Only the constructor sets this here, so it stays fixed for the life of the command.
        /// </summary>
        public int? DoorIndex { get; protected set; }
    }
}

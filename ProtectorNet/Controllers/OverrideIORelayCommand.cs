/*
 * Builds the packet that overrides a relay on a panel: an I/O relay, or a door relay when ForDoor
 * is set. GetPayloadData checks session.IsNewFormat and emits one of two byte layouts in a single
 * TablePacket. Both layouts share one packet type and acknowledgement. The two-argument
 * constructor leaves RelayIndex and OverrideMode at their defaults, so callers set those before
 * building the payload.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class OverrideIORelayCommand : CommandBase, IGen1Command
    {
        private UInt32 panelId;

        public Byte RelayIndex {get; set;}

        public Boolean ForDoor { get; set; }

        public NewRelayOverrideModes OverrideMode { get; set; }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
			TablePacket ar = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);
			byte[] payloadArray;
			if (session.IsNewFormat)
			{
				byte relayIndex = this.RelayIndex;
				// Door relays are marked by adding 0x40 to the index, so relay 3 becomes 0x43. The
				// byte addition wraps if the index is already 0xC0 or higher.
				if (ForDoor) relayIndex += 0x40;
				payloadArray = new byte[] { (byte)0x01, (byte)OverrideMode, relayIndex };
			}
			else
			{
				// The older layout has no door offset and reduces the mode to a flag: 1 only for
				// NewRelayOverrideModes.On, 0 for every other mode.
				payloadArray = new byte[] { (byte)0x07, (byte)0x01, (byte)(OverrideMode == NewRelayOverrideModes.On ? 0x01 : 0x00), this.RelayIndex };
			}
            // The buffer is sized to whichever layout was chosen, three or four bytes.
            ar.InitPayloadBuffer(0, payloadArray.Length);
            ar.SetPayload(payloadArray);

            return new List<TablePacket> { ar };
        }

        #region ICommand Implementation

        public override bool HasIDByte { get { return true; } }

		public override byte CommandIdentifier
		{
			get
			{
				return (byte)this.PacketType;
			}
		}

		public override bool IsAcknowledgement { get { return false; } }

        public override bool RequiresReponse { get { return true; } }

		public override PanelPacketType? SuccessResponse
		{
			get
			{
				return PanelPacketType.OverrideRelay2_Ack;
			}
		}
		public override PanelPacketType? FailedResponse
		{
			get
			{
				return null;
			}
		}

		public override ServerPacketType PacketType
		{
			get
			{
				return ServerPacketType.OverrideRelay2;
			}
		}

        public override UInt32 PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }

		#endregion

        public OverrideIORelayCommand(IGen1PanelSession associatedPanel, Boolean forDoor)
            : base(associatedPanel)
        {
            // The panel id is copied into this class's own field, which backs the PanelId override
            // read when the packet is created.
            this.panelId = associatedPanel.PanelId;
            this.ForDoor = forDoor;
        }

        public OverrideIORelayCommand(IGen1PanelSession associatedPanel, NewRelayOverrideModes overrideMode, Byte relayIndex, Boolean forDoor)
            : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
            this.RelayIndex = relayIndex;
            this.OverrideMode = overrideMode;
            this.ForDoor = forDoor;
        }
    }
}

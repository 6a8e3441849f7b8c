/*
 * Builds one 2-byte relay override packet of type OverrideOneRelay, with the mode first and the
 * index second. Both values live in byte fields. They are set either by the three-argument
 * constructor or through the RelayMode and RelayIndex properties after the session constructor.
 * GetPayloadData copies them in that order.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Sends a 2-byte payload of mode, then relay index, with no ID byte.
    /// </summary>
    public class OverrideODMRelayCommand : CommandBase, IGen1Command
    {
        private UInt32 panelId;
        /// <summary>
        /// Holds the enum as a byte, and RelayMode converts it on every get and set.
        /// </summary>
        private byte relayMode;
        private byte relayIndex;

        /// <summary>
        /// The property is stored as a byte, so enum values above 255 are truncated when set.
        /// </summary>
        [InputParameter(typeof(Byte), 1)]
        public RelayOverrideType RelayMode
        {
            get { return (RelayOverrideType)this.relayMode; }
            set { this.relayMode = (byte)value; }
        }

        /// <summary>
        /// The 1 and 2 given to InputParameter follow the same order as the mode and index bytes in
        /// the payload.
        /// </summary>
        [InputParameter(typeof(Byte), 2)]
        public Byte RelayIndex
        {
            get { return this.relayIndex; }
            set { this.relayIndex = value; }
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
			TablePacket ar = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);
			// Reads the fields directly, so RelayMode 3 on relay 5 gives the payload 03 05.
			byte[] payloadArray = new byte[] { this.relayMode, this.relayIndex };
			ar.InitPayloadBuffer(0, payloadArray.Length);
			ar.SetPayload(payloadArray);
			return new List<TablePacket> { ar };
        }

        #region ICommand Implementation

        /// <summary>
        /// No ID byte, the same as the ODM door command.
        /// </summary>
        public override bool HasIDByte { get { return false; } }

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
				return PanelPacketType.OverrideOneRelay_Ack;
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
				return ServerPacketType.OverrideOneRelay;
			}
		}

        public override UInt32 PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }
		#endregion

        /// <summary>
        /// The mode and index stay at 0 until they are set.
        /// </summary>
        public OverrideODMRelayCommand(PanelSession associatedPanel)
            : base(associatedPanel)
        {
            // Copies the panel id from the session into the field that PanelId reads.
            this.panelId = associatedPanel.PanelId;
        }

        /// <summary>
        /// Goes through the property setters, so relayMode receives the enum value cut to a byte.
        /// </summary>
        public OverrideODMRelayCommand(UInt32 panelId, RelayOverrideType relayMode, byte relayIndex)
            : base(panelId)
        {
            this.panelId = panelId;
            this.RelayIndex = relayIndex;
            this.RelayMode = relayMode;
        }
    }
}

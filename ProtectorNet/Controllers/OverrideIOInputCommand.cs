/*
 * Builds a one-packet input override command whose payload layout depends on the session's
 * IsNewFormat flag. The new format sends three bytes, and the old format sends the same bytes
 * behind a 0x07 prefix. OverrideType and InputIndex are read only when GetPayloadData runs, so
 * they can still be set after construction.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class OverrideIOInputCommand : CommandBase, IGen1Command
    {
        private UInt32 panelId;

        /// <summary>
        /// Cast to a byte in the payload, so only its low 8 bits are sent.
        /// </summary>
        public InputOverrideType OverrideType { get; set; }
        public byte InputIndex { get; set; }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
			// The session is dereferenced to read IsNewFormat, so a null session throws here.
			TablePacket ar = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);
			// The new format sends 01, type, index. The old format prefixes 0x07, making the
			// payload 4 bytes, with the same packet type either way.
			byte[] payloadArray = session.IsNewFormat ?
				new byte[] { (byte)0x01, (byte)this.OverrideType, this.InputIndex } :
				new byte[] { (byte)0x07, (byte)0x01, (byte)this.OverrideType, this.InputIndex };
			ar.InitPayloadBuffer(0, payloadArray.Length);
            ar.SetPayload(payloadArray);

            return new List<TablePacket> { ar };
        }

        #region ICommand Implementation

        /// <summary>
        /// Returns true, like the multi-door override command, while both ODM commands return
        /// false.
        /// </summary>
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
				return PanelPacketType.OverrideInputTzMode2_Ack;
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
				return ServerPacketType.OverrideInputTzMode2;
			}
		}

        public override UInt32 PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }

		#endregion

        /// <summary>
        /// This constructor leaves OverrideType and InputIndex at their defaults until the
        /// properties are set.
        /// </summary>
        public OverrideIOInputCommand(IGen1PanelSession associatedPanel)
            : base(associatedPanel)
        {
            // Copies the panel id from the session into the field that PanelId reads.
            this.panelId = associatedPanel.PanelId;
        }

        /// <summary>
        /// Sets every value up front and needs no session.
        /// </summary>
        public OverrideIOInputCommand(UInt32 panelId, InputOverrideType overrideType, byte inputIndex)
            : base(panelId)
        {
            this.panelId = panelId;
            this.InputIndex = inputIndex;
            this.OverrideType = overrideType;
        }

        public OverrideIOInputCommand(IGen1PanelSession associatedPanel, InputOverrideType overrideType, byte inputIndex)
            : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
            this.InputIndex = inputIndex;
            this.OverrideType = overrideType;
        }
    }
}

/*
 * Builds a single 3-byte override or resume packet for one door. The four-argument constructor
 * sets OverrideEnabled true for an override, and the two-argument one sets it false for a resume.
 * GetPayloadData turns those fields into action, index and mode bytes. The packet uses the
 * OverrideOneDoorTzMode type and carries no ID byte.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class OverrideODMDoorCommand : CommandBase, IGen1Command
    {
        private UInt32 panelId;

        public struct DoorOverrideDetails
        {
            public Boolean AutoResumeOnNextTZ { get; set; }
            public DoorTimeZoneMode Mode { get; set; }
        }

		/// <summary>
		/// Cast to a byte when sent, so only indexes 0 to 255 keep their value, and 256 goes out as
		/// 0.
		/// </summary>
		public Int32 DoorIndex { get; set; }
		public DoorTimeZoneMode Mode { get; set; }
		public Boolean AutoResumeOnNextTZ { get; set; }
		public Boolean OverrideEnabled { get; set; }
		
        /// <summary>
        /// Creates an override. The other constructor creates a resume for the door.
        /// </summary>
        public OverrideODMDoorCommand(UInt32 panelId, Int32 index, DoorTimeZoneMode doorMode, Boolean autoResumeNextTZ) : base(panelId)
		{
			this.DoorIndex = index;
			this.Mode = doorMode;
			this.AutoResumeOnNextTZ = autoResumeNextTZ;
			this.OverrideEnabled = true;
		}

        public OverrideODMDoorCommand(UInt32 panelId, Int32 index) : base(panelId)
		{
			this.DoorIndex = index;
			// Mode 0 is stored for a resume, so the third payload byte is 0 in that case.
			this.Mode = (DoorTimeZoneMode)0;
			this.AutoResumeOnNextTZ = false;
			this.OverrideEnabled = false;
		}

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
			// Payload: action, door index, mode. The action is 0x00 for resume, 0x02 for
			// auto-resume on the next time zone, and 0x01 otherwise; a resume still sends mode 0.
			// There is no timed action in this format.
			byte[] payloadArray = new byte[3];
			// For example, door 4 auto-resuming in mode 1 gives 02 04 01, and a resume of door 4
			// gives 00 04 00.
			if (!this.OverrideEnabled) payloadArray[0] = (byte)0x00;
			else payloadArray[0] = this.AutoResumeOnNextTZ ? (byte)0x02 : (byte)0x01;
			payloadArray[1] = (byte)this.DoorIndex;
			payloadArray[2] = (byte)this.Mode;

            TablePacket ar = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);
            ar.InitPayloadBuffer(0, payloadArray.Length);
			ar.SetPayload(payloadArray);

            return new List<TablePacket> { ar };
        }

        #region ICommand Implementation

        /// <summary>
        /// Returns false, where the multi-door override command returns true.
        /// </summary>
        public override Boolean HasIDByte { get { return false; } }

        public override ServerPacketType PacketType
        {
            get
            {
                return ServerPacketType.OverrideOneDoorTzMode;
            }
        }

		public override UInt32 PanelId
		{
			get {return this.panelId;}
			set {this.panelId = value;}
		}
		public override PanelPacketType? SuccessResponse
		{
			get
			{
				return PanelPacketType.OverrideOneDoorTzMode_Ack;
			}
		}
		public override PanelPacketType? FailedResponse
		{
			get
			{
				return null;
			}
		}
		public override Byte CommandIdentifier
		{
			get
			{
				return (byte)this.PacketType;
			}
		}

        public override bool IsAcknowledgement { get { return false; } }

        public override bool RequiresReponse { get { return true; } }
		#endregion
    }
}

/*
 * Builds a general-command packet that asks a panel to play a sound. Both constructors set
 * SoundToPlay, and the one-argument form defaults it to PanelSounds.PubAddr. GetPayloadData writes
 * the sound into a fixed eight-byte payload and returns it as a one-element array. The command
 * expects a GeneralCommand acknowledgement and defines no failure reply.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class PlaySoundCommand : CommandBase
    {
        public PanelSounds SoundToPlay { get; set; }
        public override uint PanelId { get; set; }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            TablePacket ar = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);
            // The payload length never varies; only position 3 depends on the chosen sound.
            byte[] payloadArray = new byte[8];
            // The enum value is narrowed to a byte, so only its low 8 bits reach position 3.
            byte sound = (byte)this.SoundToPlay;
            payloadArray[0] = 0x01; // 01
            payloadArray[1] = 0x01; // 01
            payloadArray[2] = 0x00; // Timeout
            payloadArray[3] = sound;// Sound
            payloadArray[4] = (byte)(sound >> 8);// Second Byte for Sound Number
            // Positions 5 to 7 are always zero.
            payloadArray[5] = 0x00;
            payloadArray[6] = 0x00;
            payloadArray[7] = 0x00;
            ar.InitPayloadBuffer(0, payloadArray.Length);
            ar.SetPayload(payloadArray);

            // An array serves as the IEnumerable result, holding just this one packet.
            return new TablePacket[] { ar };
        }

        #region ICommand Implementation

		public override byte CommandIdentifier
		{
			get
			{
				// As with the other commands, the identifier is the packet type's numeric value
				// cast to a byte.
				return (byte)this.PacketType;
			}
		}

        public override ServerPacketType PacketType
        {
            get
            {
                return ServerPacketType.GeneralCommand;
            }
        }

        public override PanelPacketType? SuccessResponse
        {
            get
            {
                return PanelPacketType.GeneralCommand_Ack;
            }
        }
        public override PanelPacketType? FailedResponse
        {
            get
            {
                // Null here means no distinct failure response type is defined for this command.
                return null;
            }
        }
        public override Boolean HasIDByte { get { return true; } }
		public override bool IsAcknowledgement { get { return false; } }

        public override bool RequiresReponse { get { return true; } }
		#endregion
        public PlaySoundCommand(UInt32 panelId) : base(panelId)
        {
            SoundToPlay = PanelSounds.PubAddr;
        }
        public PlaySoundCommand(UInt32 panelId, PanelSounds sound) : base(panelId)
        {
            SoundToPlay = sound;
        }
    }
}

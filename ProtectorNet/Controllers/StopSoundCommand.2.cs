/*
 * Builds a general command that tells a panel to stop one sound. GetPayloadData packs SoundToStop
 * into a single eight-byte packet and expects the general response type back. Without an explicit
 * sound, the command targets Stop_Alarm.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace ProtectorNet.Controllers
{
	public class StopSoundCommand : CommandBase, IGen1Command
	{
		public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
		{
			var cmd = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
			// Layout: byte 0 is 1, bytes 3 and 4 hold the sound value low byte first, and every
			// other byte is zero. For example, a value of 0x0102 yields byte 3 = 0x02 and byte 4 =
			// 0x01.
			var Buffer = new byte[8];
			// Only the low 16 bits of the sound value survive this cast, since bytes 3 and 4 are
			// the only slots for it.
			ushort d = (ushort)SoundToStop;
			Buffer[0] = (byte)1;
			Buffer[1] = (byte)0;
			Buffer[2] = (byte)0;
			Buffer[3] = (byte)d;
			Buffer[4] = (byte)(d >> 8);
			Buffer[5] = (byte)0;
			Buffer[6] = (byte)0;
			Buffer[7] = (byte)0;
			cmd.InitPayloadBuffer(0, Buffer.Length);
			cmd.SetPayload(Buffer);

			return new TablePacket[] { cmd };			
		}
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;

		public override PanelPacketType? SuccessResponse => PanelPacketType.GeneralResponsePacket_Panel;
		public override PanelPacketType? FailedResponse => null;
		public override ServerPacketType PacketType => ServerPacketType.GeneralCommand;
		public PanelSounds SoundToStop { get; set; }

		/// <summary>
		/// An auto-property rather than a field-backed one; GetPayloadData stamps whatever it holds
		/// into the packet.
		/// </summary>
		public override uint PanelId { get; set; }
		public override bool HasIDByte => true;

		public StopSoundCommand(uint panelId) : base(panelId)
		{			
			this.SoundToStop = PanelSounds.Stop_Alarm;
		}

		public StopSoundCommand(uint panelId, PanelSounds sound) : base(panelId)
		{
			this.SoundToStop = sound;
		}
	}
}

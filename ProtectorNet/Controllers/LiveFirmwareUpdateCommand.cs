/*
 * Builds packets for a live firmware update. Each payload is one command-code byte followed by
 * that command's arguments. The constructor is private, so instances come only from the four
 * static factories, each of which fills bufferData before GetPayloadData adds the code in front.
 * Success is LiveUpdateCommand_Ack and failure is LiveUpdateCommand_Nack.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class LiveFirmwareUpdateCommand : CommandBase, IGen1Command
	{
		private uint panelId;
		private readonly LiveFirmwareCommandType commandCode;
		private byte[] bufferData = Array.Empty<byte>();

		private LiveFirmwareUpdateCommand(uint panelId, LiveFirmwareCommandType commandCode)
			: base(panelId)
		{
			this.panelId = panelId;
			this.commandCode = commandCode;
		}

		public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
		{
			var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

			// The layout is [code][bufferData], one byte longer than the arguments. EraseFlash
			// gives the single byte 0x02.
			var data = new byte[this.bufferData.Length + 1];
			data[0] = (byte)commandCode;

			Array.Copy(bufferData, 0, data, 1, bufferData.Length);

			packet.InitPayloadBuffer(0, data.Length);
			packet.SetPayload(data);

			return new List<TablePacket>() { packet };
		}

		public override bool HasIDByte => true;

		public override byte CommandIdentifier => (byte)PacketType;

		public override bool IsAcknowledgement => false;

		public override bool RequiresReponse => true;

		public override PanelPacketType? SuccessResponse => PanelPacketType.LiveUpdateCommand_Ack;

		public override PanelPacketType? FailedResponse => PanelPacketType.LiveUpdateCommand_Nack;


		public override ServerPacketType PacketType { get => ServerPacketType.LiveUpdateCommand; }

		public override uint PanelId
		{
			get => panelId;
			set => panelId = value;
		}

		public static LiveFirmwareUpdateCommand EraseFlash(uint panelId)
		{
			var instance = new LiveFirmwareUpdateCommand(panelId, LiveFirmwareCommandType.Erase_Flash);
			instance.bufferData = Array.Empty<byte>();
			return instance;
		}

		public static LiveFirmwareUpdateCommand ProgramFlash(uint panelId, byte[] data, ushort sectorIndex)
		{
			var instance = new LiveFirmwareUpdateCommand(panelId, LiveFirmwareCommandType.Program_Flash);
			var buffer = new byte[data.Length + 2];

			// BitConverter uses the host byte order. On a little-endian host, sector 0x0102
			// becomes 02 01, so a Program_Flash payload is 03 02 01 followed by the data, 3 +
			// data.Length bytes. A null data array throws when its Length is read.
			var indexBytes = BitConverter.GetBytes(sectorIndex);
			Array.Copy(indexBytes, buffer, indexBytes.Length);
			Array.Copy(data, 0, buffer, indexBytes.Length, data.Length);

			instance.bufferData = buffer;
			return instance;
		}

		/// <summary>
		/// The payload is 5 bytes: 0x04, then the start sector and the last sector, each as 2 bytes
		/// in host order.
		/// </summary>
		public static LiveFirmwareUpdateCommand ReadCRC(uint panelId, ushort startSectorIndex, ushort lastSectorIndex)
		{
			var instance = new LiveFirmwareUpdateCommand(panelId, LiveFirmwareCommandType.Read_CRC);
			instance.bufferData = new byte[4];

			Array.Copy(BitConverter.GetBytes(startSectorIndex), 0, instance.bufferData, 0, 2);
			Array.Copy(BitConverter.GetBytes(lastSectorIndex), 0, instance.bufferData, 2, 2);

			return instance;
		}

		/// <summary>
		/// Sends only the Switch_App code, 0x05, with no arguments.
		/// </summary>
		public static LiveFirmwareUpdateCommand RestartApp(uint panelId)
		{
			var instance = new LiveFirmwareUpdateCommand(panelId, LiveFirmwareCommandType.Switch_App);
			instance.bufferData = Array.Empty<byte>();
			return instance;
		}


		/// <summary>
		/// Each value is sent as the first payload byte by GetPayloadData.
		/// </summary>
		public enum LiveFirmwareCommandType
		{
			Idle = 0x00,
			Erase_Flash = 0x02,
			Program_Flash = 0x03,
			Read_CRC = 0x04,
			Switch_App = 0x05,
		}
	}
}

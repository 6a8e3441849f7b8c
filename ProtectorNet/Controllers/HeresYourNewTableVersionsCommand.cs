/*
 * Four panel-specific commands share the abstract base at the bottom of this file, and each builds
 * a single packet. The packet holds a table mask followed by repeated 4-byte little-endian copies
 * of one Version. The Door and PRS variants set the number of copies by counting the flags set in
 * AffectedTables. The IO and Elevator variants always send 13 copies and a fixed mask constant.
 * The base supplies the packet type, the HeresYourNewTableVersions_Ack success reply and PanelId
 * storage. Only the Door variant changes its layout based on session.IsNewFormat.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Controllers
{
	#region Door Controller

	/// <summary>
	/// Door panels: the mask comes from AffectedTables, and there is one version field for each
	/// flag set in it.
	/// </summary>
	public class DoorHeresYourNewTableVersionCommand : HeresYourNewTableVersionsCommand
	{
		public DoorHeresYourNewTableVersionCommand(Customer customer, IGen1PanelSession associatedPanel, DoorPanelTables affectedTables, uint version) :
			base(customer, associatedPanel, version)
		{
			AffectedTables = affectedTables;
		}

		public DoorPanelTables AffectedTables
		{
			get; set;
		}


		public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
		{
			var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

			List<byte> data = new List<byte>();
			// This counts the enum members that HasFlag reports as set. For example, three
			// single-bit tables selected gives 3 fields, which is 12 version bytes.
			int MAX_VERSION_FIELDS = CaulcateNumberOfVersionFields();

			// These first two bytes are the mask's low 16 bits, lowest byte first.
			data.Add((byte)AffectedTables);
			data.Add((byte)((uint)AffectedTables >> 8));

			// +++ This is basically DoorTables vs DoorTable2 conversion handling
			if (session.IsNewFormat)
			{
				// In the new format the mask grows to 4 bytes. In the old format only the low 16
				// bits are sent, so any table flag above bit 15 is dropped from the mask but is
				// still counted as a version field.
				data.Add((byte)((uint)AffectedTables >> 16));
				data.Add((byte)((uint)AffectedTables >> 24));
			}

			// Every field repeats the same Version, lowest byte first. For example, Version
			// 0x00000102 is sent as 02 01 00 00.
			for (int i = 0; i < MAX_VERSION_FIELDS; i++)
			{
				data.Add((byte)Version);
				data.Add((byte)((uint)Version >> 8));
				data.Add((byte)(Version >> 16));
				data.Add((byte)(Version >> 24));
			}

			// The payload length is the mask size (2 or 4) plus 4 times the field count. For
			// example, the new format with 3 tables gives 4 + 12 = 16 bytes.
			packet.InitPayloadBuffer(0, data.Count);
			packet.SetPayload(data.ToArray());

			return new List<TablePacket>() { packet };
		}

		/// <summary>
		/// Counts flags with HasFlag. A composite member counts only when all of its bits are set,
		/// and a member with value zero always counts, because HasFlag(0) is true.
		/// </summary>
		protected override int CaulcateNumberOfVersionFields()
		{
			var Table_List = Enum.GetValues(AffectedTables.GetType())
				.Cast<Enum>()
				.Where(value => AffectedTables.HasFlag(value));
			return Table_List.Count();
		}
	}
	#endregion

	#region IO Controller

	/// <summary>
	/// IO panels: the payload is always 56 bytes, a fixed 4-byte mask of 0xFFFF followed by 13
	/// version fields. The payload does not depend on AffectedTables.
	/// </summary>
	public class IOHeresYourNewTableVersionCommand : HeresYourNewTableVersionsCommand
	{
		private const byte MAX_VERSION_FIELDS = 13;
		private const uint MAX_AFFECTED_TABLES = 0xffff;

		public IOHeresYourNewTableVersionCommand(Customer customer, IGen1PanelSession associatedPanel, IOPanelTables affectedTables, uint version) :
			base(customer, associatedPanel, version)
		{
			AffectedTables = affectedTables;
		}


		public IOPanelTables AffectedTables
		{
			get; set;
		}

		public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
		{
			var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

			List<byte> data = new List<byte>();

			// unchecked is required because the constant 0xFFFF does not fit in a byte. The cast
			// keeps 0xFF, so the mask bytes are FF FF 00 00.
			data.Add(unchecked((byte)MAX_AFFECTED_TABLES));
			data.Add((byte)(MAX_AFFECTED_TABLES >> 8));
			data.Add((byte)(MAX_AFFECTED_TABLES >> 16));
			data.Add((byte)(MAX_AFFECTED_TABLES >> 24));

			for (int i = 0; i < MAX_VERSION_FIELDS; i++)
			{
				data.Add((byte)Version);
				data.Add((byte)((uint)Version >> 8));
				data.Add((byte)(Version >> 16));
				data.Add((byte)(Version >> 24));
			}

			packet.InitPayloadBuffer(0, data.Count);
			packet.SetPayload(data.ToArray());

			return new List<TablePacket>() { packet };
		}

		protected override int CaulcateNumberOfVersionFields()
		{
			var Table_List = Enum.GetValues(AffectedTables.GetType())
				.Cast<Enum>()
				.Where(value => AffectedTables.HasFlag(value));
			return Table_List.Count();
		}
	}
	#endregion

	#region Elevator Controller
	/// <summary>
	/// Elevator panels: same layout as IO, but the mask is 5119 (0x13FF), sent as FF 13 00 00,
	/// followed by 13 version fields, 56 bytes in total.
	/// </summary>
	public class ElevatorHeresYourNewTableVersionCommand : HeresYourNewTableVersionsCommand
	{
		private const byte MAX_VERSION_FIELDS = 13;
		private const uint MAX_AFFECTED_TABLES = 5119u;

		public ElevatorHeresYourNewTableVersionCommand(Customer customer, IGen1PanelSession associatedPanel, ElevatorPanelTables affectedTables, uint version) :
			base(customer, associatedPanel, version)
		{
			AffectedTables = affectedTables;
		}

		public ElevatorPanelTables AffectedTables
		{
			get; set;
		}

		public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
		{
			var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

			List<byte> data = new List<byte>();

			// The constant 5119 does not fit in a byte, so the cast must be unchecked to compile.
			// It yields 0xFF.
			data.Add(unchecked((byte)MAX_AFFECTED_TABLES));
			data.Add((byte)((uint)MAX_AFFECTED_TABLES >> 8));
			data.Add((byte)((uint)MAX_AFFECTED_TABLES >> 16));
			data.Add((byte)((uint)MAX_AFFECTED_TABLES >> 24));

			for (int i = 0; i < MAX_VERSION_FIELDS; i++)
			{
				data.Add((byte)Version);
				data.Add((byte)((uint)Version >> 8));
				data.Add((byte)(Version >> 16));
				data.Add((byte)(Version >> 24));
			}

			packet.InitPayloadBuffer(0, data.Count);
			packet.SetPayload(data.ToArray());

			return new List<TablePacket>() { packet };
		}

		protected override int CaulcateNumberOfVersionFields()
		{
			var Table_List = Enum.GetValues(AffectedTables.GetType())
				.Cast<Enum>()
				.Where(value => AffectedTables.HasFlag(value));
			return Table_List.Count();
		}
	}
	#endregion

	#region PRS Master Controller

	/// <summary>
	/// PRS master panels: a fixed 4-byte mask, but the number of version fields comes from the
	/// flags set in AffectedTables, as on door panels.
	/// </summary>
	public class PRSHeresYourNewTableVersionCommand : HeresYourNewTableVersionsCommand
	{
		public PRSHeresYourNewTableVersionCommand(Customer customer, IGen1PanelSession associatedPanel, PRSMasterTables affectedTables, uint version) :
			base(customer, associatedPanel, version)
		{
			AffectedTables = affectedTables;
		}

		public PRSMasterTables AffectedTables
		{
			get; set;
		}

		public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
		{
			var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

			List<byte> data = new List<byte>();
			int MAX_VERSION_FIELDS = CaulcateNumberOfVersionFields();
			// 0x1FFFFF has its low 21 bits set and is sent as FF FF 1F 00, whichever tables are
			// selected.
			int maxAffectedTables = 0x1FFFFF;

			data.Add((byte)maxAffectedTables);
			data.Add((byte)(maxAffectedTables >> 8));
			data.Add((byte)(maxAffectedTables >> 16));
			data.Add((byte)(maxAffectedTables >> 24));

			for (int i = 0; i < MAX_VERSION_FIELDS; i++)
			{
				data.Add((byte)Version);
				data.Add((byte)((uint)Version >> 8));
				data.Add((byte)(Version >> 16));
				data.Add((byte)(Version >> 24));
			}

			packet.InitPayloadBuffer(0, data.Count);
			packet.SetPayload(data.ToArray());

			return new List<TablePacket>() { packet };
		}

		protected override int CaulcateNumberOfVersionFields()
		{
			var Table_List = Enum.GetValues(AffectedTables.GetType())
				.Cast<Enum>()
				.Where(value => AffectedTables.HasFlag(value));
			return Table_List.Count();
		}
	}
	#endregion

	/// <summary>
	/// Shared base: every subclass sends the same version number in each field and expects
	/// HeresYourNewTableVersions_Ack back.
	/// </summary>
	public abstract class HeresYourNewTableVersionsCommand : CommandBase, IGen1Command
    {
		private uint panelId;

        /// <summary>
        /// Version is the one value that each subclass repeats in every version field of the
        /// payload.
        /// </summary>
        public HeresYourNewTableVersionsCommand(Customer customer, IGen1PanelSession associatedPanel, uint version)
			: base(associatedPanel)
        {
            this.Version = version;
            }
               
        public abstract override IEnumerable<TablePacket> GetPayloadData(IPanelSession session);

        /// <summary>
        /// Subclasses implement this by counting the flags set in their own AffectedTables enum.
        /// </summary>
        protected abstract int CaulcateNumberOfVersionFields();


        public override bool HasIDByte => true;

        public uint Version { get; set; }

        public override byte CommandIdentifier => (byte)this.PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.HeresYourNewTableVersions_Ack;

        public override PanelPacketType? FailedResponse => null;


        public override ServerPacketType PacketType => ServerPacketType.HeresYourNewTableVersions;

        public override uint PanelId
        {
            get => panelId;
            set => panelId = value;
        }
    }
}

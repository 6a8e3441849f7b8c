/*
 * Table-update commands, each a subclass of UpdateTableCommandBase that fixes one table's outgoing
 * packet type and the Ack and Nack types expected back. Each class sets HasIDByte and
 * RequiresReponse, clears IsAcknowledgement, and casts PacketType to a byte for CommandIdentifier.
 * A new table therefore needs three matching enum values and nothing else. Each constructor passes
 * the customer, session and packets to the base, then copies the session's PanelId into a private
 * field that backs the PanelId override. The packets arrive already built and go out unchanged
 * through the base's ToServerCommand.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Floor-table variant. associatedPanel is dereferenced only after the base constructor has
    /// run, so a null session fails after the customer and packets are already stored.
    /// </summary>
    public class UpdateUserFloorTableCommand : UpdateTableCommandBase
    {
        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        /// <summary>
        /// A separate value from the Customer object held by the base. It can be assigned only from
        /// this class or a subclass.
        /// </summary>
        public uint CustomerId { get; protected set; }

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashUserFloorTable_Ack;

        public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashUserFloorTable_Nack;

        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashUserFloorTable;

        private uint panelId;
        public override uint PanelId { get => panelId; set => panelId = value; }
        public UpdateUserFloorTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            panelId = associatedPanel.PanelId;
        }
    }

    /// <summary>
    /// Hg-table variant. CommandIdentifier is derived from PacketType, so changing the enum value
    /// also changes the identifier byte.
    /// </summary>
    public class UpdateUserHgTableCommand : UpdateTableCommandBase
    {
        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashUserHgTable_Ack;

        public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashUserHgTable_Nack;

        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashUserHgTable;

        private uint panelId;

        public override uint PanelId { get => panelId; set => panelId = value; }

        public UpdateUserHgTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            panelId = associatedPanel.PanelId;
        }
    }

    /// <summary>
    /// Htz-table variant. PacketType, SuccessResponse and FailedResponse all name the same Htz
    /// table, and every class here keeps its three values in step like this.
    /// </summary>
    public class UpdateUserHtzTableCommand : UpdateTableCommandBase
    {
        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashUserHtzTable_Ack;

        public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashUserHtzTable_Nack;

        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashUserHtzTable;

        private uint panelId;
        public override uint PanelId { get => panelId; set => panelId = value; }

        public UpdateUserHtzTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            panelId = associatedPanel.PanelId;
        }
    }

    /// <summary>
    /// Tz-table variant. Its members match the Htz command except for the three enum values that
    /// name the Tz table.
    /// </summary>
    public class UpdateUserTzTableCommand : UpdateTableCommandBase
    {
        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashUserTzTable_Ack;

        public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashUserTzTable_Nack;

        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashUserTzTable;

        private uint panelId;
        public override uint PanelId { get => panelId; set => panelId = value; }
        public UpdateUserTzTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            panelId = associatedPanel.PanelId;
        }
    }

    /// <summary>
    /// Output Tz table variant. The constructor comes before the overrides, but member order has no
    /// effect on behaviour.
    /// </summary>
    public class UpdateIOOutputTZTableCommand : UpdateTableCommandBase
    {
        private uint panelId;
        /// <summary>
        /// Reads associatedPanel.PanelId after the base has stored the customer, session and
        /// packets, so the session must be non-null.
        /// </summary>
        public UpdateIOOutputTZTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
        {
            panelId = associatedPanel.PanelId;
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashOutputTzTable_Ack;

        public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashOutputTzTable_Nack;

        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashOutputTzTable;

        public override uint PanelId { get => panelId; set => panelId = value; }
    }

    /// <summary>
    /// Reader configuration table variant. It is built the same way, and only its packet type and
    /// Ack and Nack values differ.
    /// </summary>
    public class UpdateReaderConfigTableCommand : UpdateTableCommandBase
    {
        private uint panelId;
        public UpdateReaderConfigTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
        {
            panelId = associatedPanel.PanelId;
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashReaderCfgTable_Ack;

        public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashReaderCfgTable_Nack;

        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashReaderCfgTable;

        public override uint PanelId { get => panelId; set => panelId = value; }
    }

    /// <summary>
    /// Panel configuration table variant. Its Ack and Nack types are the only outcomes it declares
    /// for the update.
    /// </summary>
    public class UpdatePanelConfigTableCommand : UpdateTableCommandBase
    {
        private uint panelId;
        public UpdatePanelConfigTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
        {
            panelId = associatedPanel.PanelId;
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashPanelCfgTable_Ack; // Successfully updated the table

        public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashPanelCfgTable_Nack; //Failed to update the table

        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashPanelCfgTable;

        public override uint PanelId { get => panelId; set => panelId = value; }
    }

    /// <summary>
    /// The packet types here name the ActionCfgBundle table, and those enum values decide what is
    /// sent and which replies are expected.
    /// </summary>
    public class UpdatePanelActionCfgTableCommand : UpdateTableCommandBase
    {
        private uint panelId;
        public UpdatePanelActionCfgTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
        {
            panelId = associatedPanel.PanelId;
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashActionCfgBundleTable_Ack;

        public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashActionCfgBundleTable_Nack;

        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashActionCfgBundleTable;

        /// <summary>
        /// The setter allows reassignment after construction. ToServerCommand reads PanelId when it
        /// is called, so the value at that moment is the one placed on the ServerCommand.
        /// </summary>
        public override uint PanelId { get => panelId; set => panelId = value; }
    }
}

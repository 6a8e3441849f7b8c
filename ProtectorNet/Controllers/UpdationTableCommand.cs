/*
 * Declares the commands that push door-related tables and the user table to a panel. Each class
 * hands the customer, session and caller-built TablePackets to UpdateTableCommandBase and copies
 * the session's PanelId into its own field. The classes differ only in the packet type and the
 * success and failure pair they declare. Each pair is two consecutive numbers, even for success
 * and odd for failure.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    #region TablesOldWay

    /// <summary>
    /// Sends the table under UpdateFlashDoorCfgTable. 90 confirms it and 91 reports failure.
    /// </summary>
    public class UpdateDoorConfigTableCommand : UpdateTableCommandBase, IGen1Command
    {
        public UpdateDoorConfigTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            // This runs after the base constructor, so a null session throws here unless the base
            // has already rejected it.
            this.panelId = associatedPanel.PanelId;
        }


        private uint panelId;


        #region Properties

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;
        public override PanelPacketType? SuccessResponse => (PanelPacketType?)90;
        public override PanelPacketType? FailedResponse => (PanelPacketType?)91;
        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashDoorCfgTable;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }

    /// <summary>
    /// Sends the table under UpdateFlashDoorTzTable, answered by 92 or 93.
    /// </summary>
    public class UpdateDoorTzTableCommand : UpdateTableCommandBase, IGen1Command
    {
        public UpdateDoorTzTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            // Assigning the field is what makes PanelId return this panel's id, because the base
            // receives the session, not the id.
            this.panelId = associatedPanel.PanelId;
        }

        private uint panelId;



        #region Properties

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;
        public override PanelPacketType? SuccessResponse => (PanelPacketType?)92;
        public override PanelPacketType? FailedResponse => (PanelPacketType?)93;
        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashDoorTzTable;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }

    /// <summary>
    /// Sends the table under UpdateFlashDoorHgTable, answered by 94 or 95. Unlike its neighbours it
    /// does not declare IGen1Command, so an is IGen1Command check is false for it.
    /// </summary>
    public class UpdateDoorHgTableCommand : UpdateTableCommandBase
    {
        public UpdateDoorHgTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
        }



        private uint panelId;


        #region Properties

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;
        public override PanelPacketType? SuccessResponse => (PanelPacketType?)94;
        public override PanelPacketType? FailedResponse => (PanelPacketType?)95;
        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashDoorHgTable;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }

    /// <summary>
    /// Sends the table under UpdateFlashDoorHtzTable, answered by 96 or 97.
    /// </summary>
    public class UpdateDoorHtzTableCommand : UpdateTableCommandBase, IGen1Command
    {
        public UpdateDoorHtzTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            // As in the other table commands, a later PanelId assignment changes only this field,
            // not the session the base received.
            this.panelId = associatedPanel.PanelId;
        }


        private uint panelId;


        #region Properties

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;
        public override PanelPacketType? SuccessResponse => (PanelPacketType?)96;
        public override PanelPacketType? FailedResponse => (PanelPacketType?)97;
        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashDoorHtzTable;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }

    /// <summary>
    /// Sends the table under UpdateFlashDoorOtzTable, answered by 98 or 99. The class name says
    /// OTRTz where the packet type says Otz.
    /// </summary>
    public class UpdateDoorOTRTzTableCommand : UpdateTableCommandBase, IGen1Command
    {
        public UpdateDoorOTRTzTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
        }


        private uint panelId;


        #region Properties

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;
        public override PanelPacketType? SuccessResponse => (PanelPacketType?)98;
        public override PanelPacketType? FailedResponse => (PanelPacketType?)99;
        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashDoorOtzTable;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }

    /// <summary>
    /// Sends the user table under UpdateFlashUserTable, answered by 80 or 81, the lowest pair in
    /// this group.
    /// </summary>
    public class UpdateDoorUserTableCommand : UpdateTableCommandBase, IGen1Command
    {
        public UpdateDoorUserTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            // The id comes from the session, so pointing this command at another panel means
            // reassigning PanelId afterwards.
            this.panelId = associatedPanel.PanelId;
        }


        private uint panelId;



        #region Properties

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;
        public override PanelPacketType? SuccessResponse => (PanelPacketType?)80;
        public override PanelPacketType? FailedResponse => (PanelPacketType?)81;
        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashUserTable;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        /// <summary>
        /// The setter is protected, so only this class or a subclass can assign the value.
        /// </summary>
        public uint CustomerId { get; protected set; }

        #endregion
    }

    #endregion
}

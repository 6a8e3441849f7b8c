/*
 * Base for commands that send already-built table packets to a panel. Subclasses fix the packet
 * types, the success and failure responses and the id-byte flag. This class keeps the customer and
 * the packet sequence passed to its constructor, and turns them into a ServerCommand on request.
 * The session goes to CommandBase.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Controllers
{
    public abstract class UpdateTableCommandBase : CommandBase, IUpdateCommand
    {
        public IEnumerable<TablePacket> AssocaitedData { get; set; }
        /// <summary>
        /// Calls Any() on AssocaitedData every time it is read, so it is true once the sequence
        /// yields at least one packet.
        /// </summary>
        public bool HasData => AssocaitedData.Any();
        public Customer Customer { get; }

        public UpdateTableCommandBase(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(associatedPanel)
        {
            AssocaitedData = data;
            Customer = customer;
        }

        /// <summary>
        /// Builds the command from this instance's overridden values, hands it the same packet
        /// sequence, and points each packet back at it. The session argument is not read here.
        /// </summary>
        public override ServerCommand ToServerCommand(IPanelSession session)
        {
            ServerCommand command = new ServerCommand(PanelId, PacketType, HasIDByte, SuccessResponse, FailedResponse);
            command.PanelId = PanelId;
            command.Packets = AssocaitedData;
            foreach (var p in command.Packets)
                p.AssocaitedCommand = command;
            return command;
        }

        public abstract override byte CommandIdentifier { get; }
        public abstract override uint PanelId { get; set; }

        public abstract override bool IsAcknowledgement { get; }

        public abstract override bool RequiresReponse { get; }

        public abstract override PanelPacketType? SuccessResponse { get; }

        public abstract override PanelPacketType? FailedResponse { get; }

        public abstract override ServerPacketType PacketType { get; }


    }
}

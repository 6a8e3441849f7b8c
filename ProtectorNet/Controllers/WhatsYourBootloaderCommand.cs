/*
 * Builds the request that asks a first-generation panel for its bootloader version. The request
 * carries the panel's ID byte and is not an acknowledgement. Only a PanelTellsBootloaderVersion
 * reply answers it; there is no separate failure reply.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database;
using System.Security;

namespace ProtectorNet.Controllers
{
    public class WhatsYourBootloaderCommand : CommandBase, IGen1Command
    {
        public override bool HasIDByte => true;

        /// <summary>
        /// The identifier byte is the packet type's enum value narrowed by the cast, so it always
        /// matches PacketType.
        /// </summary>
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.WhatsYourBootloaderVersion_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.WhatsYourBootloaderVersion;

        private uint panelId;
        public override uint PanelId { get => panelId; set => panelId = value; }

        public WhatsYourBootloaderCommand(uint panelId): base(panelId)
        {
            this.panelId = panelId;
        }

        public WhatsYourBootloaderCommand() : base(0)
        {

        }
    }
}

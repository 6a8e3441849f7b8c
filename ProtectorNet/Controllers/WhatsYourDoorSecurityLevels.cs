/*
 * Builds the request for a panel's door security levels, which expects
 * PanelTellsDoorSecurityLevels back. Unlike the ID-based commands, it is built from a PanelSession
 * and copies that session's PanelId, which the PanelId override then returns.
 */
using Microsoft.Extensions.Configuration;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class WhatsYourDoorSecurityLevels : CommandBase, IGen1Command
    {
        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.WhatsYourDoorSecurityLevels_Ack;

        /// <summary>
        /// A null failure response means that only the success packet type is tied to this request.
        /// </summary>
        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.WhatsYourDoorSecurityLevels;

        private uint panelId;
        public override uint PanelId { get => panelId; set => panelId = value; }

        public WhatsYourDoorSecurityLevels(PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }

        public WhatsYourDoorSecurityLevels() : base()
        {

        }
    }
}

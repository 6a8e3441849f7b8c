/*
 * Builds the obsolete request for a panel's assigned ID, which expects a PanelTellsID reply. The
 * command carries the ID byte and needs a response.
 */
using Microsoft.Extensions.Configuration;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// This class sends a command to the control panel to respond with it's assigned ID.
    /// </summary>
    [System.Obsolete]
    public class WhatsYourIDCommand : CommandBase, IGen1Command
    {
        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.WhatsYourID_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.WhatsYourID;

        private uint panelId;
        /// <summary>
        /// The getter reads only this field, so with a session it returns the PanelId copied in the
        /// constructor; after the parameterless constructor it stays 0 until it is set.
        /// </summary>
        public override uint PanelId { get => panelId; set => panelId = value; }

        public WhatsYourIDCommand(PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }

        public WhatsYourIDCommand() : base()
        {

        }
    }
}

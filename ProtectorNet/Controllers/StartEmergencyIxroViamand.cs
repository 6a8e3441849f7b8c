/*
 * Starts an emergency alarm mode on a panel and chooses the payload by panel kind. For sessions
 * that report PRS, GetPayloadData maps the InputActionCodeOld value to the matching
 * PanelActionCode and sends it with a 0xFF second byte. Other panels get the old code alone as one
 * byte. Success is response 33, and no failure code is defined.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class StartEmergencyIxroViamand : CommandBase, IGen1Command
    {
        public InputActionCodeOld ActionCode { get; set; }

        public StartEmergencyIxroViamand(uint panelId, InputActionCodeOld actionCode) : base(panelId)
        {
            this.panelId = panelId;
            ActionCode = actionCode;
        }

        /// <summary>
        /// Passes a null session, so PanelId stays 0 and ActionCode stays at its default until they
        /// are assigned.
        /// </summary>
        public StartEmergencyIxroViamand() : base((IGen1PanelSession) null) { }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);

            byte[] buffer;
            if (session.Is().PRS())
            {
                // Starts at 0, so an ActionCode outside the five emergency cases is sent as 0
                // rather than passed through.
                PanelActionCode code = 0;
                switch (ActionCode)
                {
                    case InputActionCodeOld.EmergencyFire:
                        code = PanelActionCode.EmergencyFire;
                        break;
                    case InputActionCodeOld.EmergencyAuxiliary:
                        code = PanelActionCode.EmergencyAuxiliary;
                        break;
                    case InputActionCodeOld.EmergencyPolice:
                        code = PanelActionCode.EmergencyPolice;
                        break;
                    case InputActionCodeOld.EmergencyPanic:
                        code = PanelActionCode.EmergencyPanic;
                        break;
                    case InputActionCodeOld.EmergencyMedical:
                        code = PanelActionCode.EmergencyMedical;
                        break;
                }
                // For example, EmergencyFire goes out as the PanelActionCode.EmergencyFire byte
                // followed by 0xFF.
                buffer = new byte[]
                {
                    (byte) code, (byte) 0xFF
                };
            }
            else
            {
                // Non-PRS panels receive the raw InputActionCodeOld byte, with no mapping and no
                // trailing 0xFF.
                buffer = new byte[] { (byte)ActionCode };
            }

            packet.InitPayloadBuffer(0, buffer.Length);
            packet.SetPayload(buffer);

            return new List<TablePacket> { packet };
        }


        private uint panelId;


        #region Properties

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;
        public override PanelPacketType? SuccessResponse => (PanelPacketType?)33;
        public override PanelPacketType? FailedResponse => null;
        public override ServerPacketType PacketType => ServerPacketType.Go_Fire_Alarm_Mode;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }
}

/*
 * Acknowledges a panel login with one packet of type Login_Ack that expects no reply. The payload
 * is empty for an unencrypted session. For an encrypted session it holds the uint that
 * EncryptionHelper.CipherSessionNumber derives from session.SessionId.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProtectorNet.Controllers
{
    public class LoginAcknowledgeCommand : CommandBase
    {
        private uint panelId;
        public LoginAcknowledgeCommand(uint panelId)
            : base(panelId)
        {
            // This assigns through the overridden PanelId property, which stores into panelId.
            this.PanelId = panelId;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // ToArray copies the stream's bytes, so the packet's payload is unaffected when the
            // stream is disposed at the end of the using block.
            using (MemoryStream stream = new MemoryStream())
            {
                ByteWriter.WriteTo(stream, true, writer =>
                {
                    if (session.IsEncypted) writer.WriteUInt(EncryptionHelper.CipherSessionNumber(session.SessionId));
                });

                var packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse);

                var data = stream.ToArray();
                packet.InitPayloadBuffer(0, data.Length);
                packet.SetPayload(data);

                return new List<TablePacket>() { packet };
            }
        }

        public override bool HasIDByte => false;

        public override byte CommandIdentifier => (byte)this.PacketType;

        /// <summary>
        /// As an acknowledgement with RequiresReponse false, it declares neither a success nor a
        /// failure reply type.
        /// </summary>
        public override bool IsAcknowledgement => true;

        public override bool RequiresReponse => false;

        public override PanelPacketType? SuccessResponse => null;

        public override PanelPacketType? FailedResponse => null;



        public override ServerPacketType PacketType => ServerPacketType.Login_Ack;

        public override uint PanelId
        {
            get => panelId;
            set => panelId = value;
        }
    }
}

/*
 * Sends eight per-door security levels in one packet, one byte each. Every slot starts at 16, and
 * a caller's value replaces a slot only when it is below 16.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class HeresYourNewDoorSecurityLevelsCommand : CommandBase
    {
        private const int MaxSecurityLevelsPerPacket = 8;
        private const int MaxSecurityLevel = 16;

        /// <summary>
        /// Each level becomes the first byte of BitConverter.GetBytes, which is the low byte on
        /// little-endian hosts. The array always has eight entries, so the payload is always eight
        /// bytes. Example: inputs 5, 20, 3 give the hex bytes 05 10 03 10 10 10 10 10.
        /// </summary>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);

            //Input Param - NewSecurityLevels
            var buffer = SecurityLevels.Take(MaxSecurityLevelsPerPacket).Select(a => BitConverter.GetBytes(a).First()).ToArray();
            packet.InitPayloadBuffer(0, buffer.Length);
            packet.SetPayload(buffer);

            return new List<TablePacket> { packet };
        }

        private uint panelId;
        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.HeresYourNewDoorSecurityLevels_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.HeresYourNewDoorSecurityLevels;

        public override uint PanelId { get => panelId; set => panelId = value; }

        /// <summary>
        /// Returns the backing array itself. A caller writing to an element changes the payload
        /// directly, without the below-16 check.
        /// </summary>
        public uint[] SecurityLevels => securityLevels;

        private readonly uint[] securityLevels = new uint[MaxSecurityLevelsPerPacket];

        public HeresYourNewDoorSecurityLevelsCommand(PanelSession associatedPanel) :
            base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
            for (int i = 0; i < securityLevels.Length; i++)
                securityLevels[i] = MaxSecurityLevel;
        }

        /// <summary>
        /// The parameter securityLevels shadows the field, so in this body it means the caller's
        /// values and SecurityLevels means the stored array. Only the first eight values are read.
        /// </summary>
        public HeresYourNewDoorSecurityLevelsCommand(uint panelId, params uint[] securityLevels) :
            base(panelId)
        {
            this.panelId = panelId;
            for (int i = 0; i < SecurityLevels.Length; i++)
                SecurityLevels[i] = MaxSecurityLevel;

            for (int i = 0; i < (securityLevels.Length < MaxSecurityLevelsPerPacket ? securityLevels.Length : MaxSecurityLevelsPerPacket); i++)
            {
                if (securityLevels[i] < MaxSecurityLevel)
                    SecurityLevels[i] = securityLevels[i];
            }
        }
    }
}

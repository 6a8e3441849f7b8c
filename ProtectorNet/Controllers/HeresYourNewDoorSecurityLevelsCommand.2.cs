using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Sets door security levels on one panel; one packet carries at most eight levels, one byte
    /// each.
    /// </summary>
    public class HeresYourNewDoorSecurityLevelsCommand : CommandBase, IGen1Command
    {
        /// <summary>
        /// MaxSecurityLevel doubles as the "leave unchanged" default, so any slot not given a level
        /// is sent as 16.
        /// </summary>
        private const int MaxSecurityLevelsPerPacket = 8, MaxSecurityLevel = 16;

        private readonly uint[] securityLevels = new uint[MaxSecurityLevelsPerPacket];
        private uint panelId;

        public HeresYourNewDoorSecurityLevelsCommand(PanelSession associatedPanel)
           : base(associatedPanel)
        {
            // Takes the id from the session at construction; later changes go through the PanelId
            // setter.
            this.panelId = associatedPanel.PanelId;
            //by default, initialize all to max, so that the user can specify individually.
            for (int i = 0; i < securityLevels.Length; i++)
                securityLevels[i] = MaxSecurityLevel;
        }

        /// <summary>
        /// Create a Command to assign a new set of security levels
        /// </summary>
        /// <param name="panelId">the panel to affect</param>
        /// <param name="securityLevels">provide the securitylevels to apply, remaining positions stay at the maximum level</param>
        public HeresYourNewDoorSecurityLevelsCommand(uint panelId, params uint[] securityLevels)
            : base(panelId)
        {
            this.panelId = panelId;
            //by default, initialize all to max, so that the user can specify individually.
            for (int i = 0; i < SecurityLevels.Length; i++)
                SecurityLevels[i] = MaxSecurityLevel;
            // Only the first eight supplied levels are read; extra ones are ignored and an empty
            // array leaves all slots at 16.
            for (int i = 0; i < (securityLevels.Length < MaxSecurityLevelsPerPacket ? securityLevels.Length : MaxSecurityLevelsPerPacket); i++)
            {
                //Only security levels lower than 16 are applied.
                if (securityLevels[i] < MaxSecurityLevel) this.SecurityLevels[i] = securityLevels[i];
            }
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);
            // Keeps only the first byte BitConverter gives for each uint, which is the low byte on
            // little-endian hosts; e.g. 5 becomes 0x05.
            var data = Enumerable.Take(SecurityLevels, MaxSecurityLevelsPerPacket).Select(a => BitConverter.GetBytes(a).First()).ToArray();

            packet.InitPayloadBuffer(0, data.Length);
            packet.SetPayload(data);

            // Always exactly one packet, of eight payload bytes.
            return new List<TablePacket>() { packet };
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.DoorSecurityLevelsChanged;

        public override PanelPacketType? FailedResponse => null;


        public override ServerPacketType PacketType => ServerPacketType.HeresYourNewDoorSecurityLevels;

        public override uint PanelId
        {
            get => panelId;
            set => panelId = value;
        }

        public uint[] SecurityLevels => securityLevels;
    }
}

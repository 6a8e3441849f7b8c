/*
 * Requests a panel's table versions and decodes the reply. PopulateFieldsFromData builds a new
 * command from the reply bytes, reading an overall VersionNumber and one 32-bit version per table
 * into TableVersions.
 */
using Microsoft.Extensions.Configuration;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class WhatsYourTableVersionsCommand : CommandBase, IGen1Command
    {
        public static WhatsYourTableVersionsCommand PopulateFieldsFromData(IGen1PanelSession session, byte[] data)
        {
            // The version is read at offset 1 in the new format, where it equals the first table
            // version, and at offset 0 otherwise.
            WhatsYourTableVersionsCommand command = new() 
            {
                VersionNumber = session.IsNewFormat
                ? BitConverter.ToUInt32(data, 1) 
                : BitConverter.ToUInt32(data, 0)
            };
            // Byte 0 is skipped and any partial 4-byte tail is dropped, so a 9-byte reply gives
            // (9-1)/4 = 2 slots.
            int numVersions = (data.Length - 1) / 4;
            for (int i = 0; i < numVersions; i++)
                command.TableVersions.Add(1 << i, BitConverter.ToUInt32(data, i*4+1));
            return command;
        }

        public override bool HasIDByte => true;
        public uint VersionNumber { get; set; }

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.WhatsYourTableVersions_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.WhatsYourTableVersions;

        private uint panelId;

        public override uint PanelId { get => panelId; set => panelId = value; }

        public Dictionary<int, uint> TableVersions { get; set; } = new();

        public WhatsYourTableVersionsCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }

        public WhatsYourTableVersionsCommand() : base()
        {

        }
    }
}

/*
 * Commands whose packet types ask a panel for its time, id, table versions or door security
 * levels, plus one that sends a site code and card number in a user-control packet. Each class
 * sets HasIDByte and RequiresReponse, clears IsAcknowledgement, and uses PacketType cast to a byte
 * as its identifier. Each class also names the panel packet type taken as success; only the
 * user-control command also names a failure type. Only that command builds its own payload. Only
 * the table-versions command parses incoming bytes, through a static factory that switches offsets
 * on the session's IsNewFormat flag.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.IO;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// The payload is rebuilt from the current SiteCode and CardNumber each time GetPayloadData
    /// runs. Changing either property before that call changes what is sent.
    /// </summary>
    public class UserDisableCommand : CommandBase
    {
        private uint panelId;

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;
        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.UserControlCommand_Ack;

        public override PanelPacketType? FailedResponse => PanelPacketType.UserControlCommand_Nack;

        public override ServerPacketType PacketType => ServerPacketType.UserControlCommand;

        [InputParameter(typeof(ushort), 1)]
        public ushort SiteCode { get; set; }

        [InputParameter(typeof(uint), 2)]
        public uint CardNumber { get; set; }

        public override uint PanelId { get => panelId; set => panelId = value; }
        public UserDisableCommand(uint panelId, ushort siteCode, uint cardNumber) : base(panelId)
        {
            this.panelId = panelId;
            SiteCode = siteCode;
            CardNumber = cardNumber;
        }

        /// <summary>
        /// Writes a leading byte, SiteCode through WriteShort, CardNumber through WriteUInt and a
        /// trailing byte into a memory stream via ByteWriter. The stream's bytes then become the
        /// payload of one TablePacket whose last constructor argument is 1u. The session argument
        /// is not read.
        /// </summary>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1u);
            using (var temp = new MemoryStream())
            {
                ByteWriter.WriteTo(temp, false, writer =>
                {
                    writer
                        .WriteByte(1)
                        .WriteShort(SiteCode)
                        .WriteUInt(CardNumber)
                        .WriteByte(1);
                });

                // Length is read inside the using block because a disposed MemoryStream throws on
                // Length. ToArray also stays inside so the copy comes from the open stream.
                packet.InitPayloadBuffer(0, (int)temp.Length);
                packet.SetPayload(temp.ToArray());
            }

            return new List<TablePacket>() { packet };
        }
    }

    /// <summary>
    /// Carries no fields of its own, and FailedResponse is null, so WhatsYourTime_Ack is the only
    /// response type it names.
    /// </summary>
    public class WhatsYourTimeCommand : CommandBase
    {
        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;
        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.WhatsYourTime_Ack;

        public override PanelPacketType? FailedResponse => null;
        public override ServerPacketType PacketType => ServerPacketType.WhatsYourTime;

        private uint panelId;
        public override uint PanelId { get => panelId; set => panelId = value; }

        public WhatsYourTimeCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }

        /// <summary>
        /// Passes a null session to CommandBase and leaves PanelId at 0 until it is set through the
        /// property.
        /// </summary>
        public WhatsYourTimeCommand() : base((IGen1PanelSession)null!)
        {
        }
    }

    /// <summary>
    /// The Obsolete attribute makes every use of this class raise a build warning. Unlike the
    /// uint-based commands, it takes its panel id from the session object.
    /// </summary>
    [Obsolete]
    public class WhatsYourIDCommand : CommandBase
    {
        private uint panelId;
        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.WhatsYourID_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.WhatsYourID;

        public override uint PanelId { get => panelId; set => panelId = value; }
        /// <summary>
        /// associatedPanel is cast for the base call and then dereferenced, so a null session ends
        /// in a NullReferenceException.
        /// </summary>
        public WhatsYourIDCommand(PanelSession associatedPanel) : base((IGen1PanelSession)associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }

        public WhatsYourIDCommand() : base((IGen1PanelSession)null!)
        {
        }
    }

    public class WhatsYourTableVersionsCommand : CommandBase
    {
        public override bool HasIDByte => true;

        /// <summary>
        /// Holds the first 4-byte value of a reply, set only by PopulateFieldsFromData.
        /// </summary>
        public uint VersionNumber { get; set; }

        /// <summary>
        /// Stays empty unless PopulateFieldsFromData reads a new-format body with at least 9 bytes.
        /// </summary>
        public Dictionary<int, uint> TableVersions { get; } = new Dictionary<int, uint>();

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.WhatsYourTableVersions_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.WhatsYourTableVersions;

        private uint panelId;
        public override uint PanelId { get => panelId; set => panelId = value; }
        public WhatsYourTableVersionsCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }

        public WhatsYourTableVersionsCommand() : base((IGen1PanelSession)null!)
        {
        }

        /// <summary>
        /// Builds a detached command from raw bytes: no session, PanelId 0. New-format bodies have
        /// VersionNumber at offset 1, old-format ones at offset 0. BitConverter uses the machine's
        /// byte order and throws if fewer than 4 bytes follow the offset.
        /// </summary>
        public static WhatsYourTableVersionsCommand PopulateFieldsFromData(IGen1PanelSession session, byte[] data)
        {
            // The loop stops at the first 4-byte slot that would run past the end, and after 31
            // slots at most. A 13-byte body gives entries at offsets 5 and 9, under keys 1 and 2.
            // A 15-byte body gives the same two entries, and its trailing 2 bytes are ignored.
            var temp = new WhatsYourTableVersionsCommand()
            {
                VersionNumber = session.IsNewFormat ? BitConverter.ToUInt32(data, 1) : BitConverter.ToUInt32(data, 0)
            };
            // New-format panels follow it with one 4-byte version per table, keyed by the table's
            // flag value (1 << position), as HeresYourNewTableVersions sends them.
            if (session.IsNewFormat)
                for (int i = 0; 5 + 4 * (i + 1) <= data.Length && i < 31; i++)
                    temp.TableVersions[1 << i] = BitConverter.ToUInt32(data, 5 + 4 * i);
            return temp;
        }
    }

    /// <summary>
    /// Like WhatsYourIDCommand, it copies the panel id from the session once in its constructor. A
    /// later change to the session's PanelId does not reach this command.
    /// </summary>
    public class WhatsYourDoorSecurityLevels : CommandBase
    {
        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.WhatsYourDoorSecurityLevels_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.WhatsYourDoorSecurityLevels;

        private uint panelId;
        public override uint PanelId { get => panelId; set => panelId = value; }
        public WhatsYourDoorSecurityLevels(PanelSession associatedPanel) : base((IGen1PanelSession)associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }

        public WhatsYourDoorSecurityLevels() : base((IGen1PanelSession)null!)
        {
        }
    }
}

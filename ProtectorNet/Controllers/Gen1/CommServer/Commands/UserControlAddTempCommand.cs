/*
 * Turns one temporary user's access record into the payload of a single user-control packet for a
 * controller. GetPayloadData writes a leading byte, then chooses a serializer from the exact panel
 * model string. POE door models get a two-reader record with a fixed layout. PRS door models get
 * an eight-reader record, with per-reader dates appended only in some cases. The PRS elevator
 * model gets the eight-reader record followed by 64 floor time zones and 64 floor holiday groups.
 * Every serializer reads the User property at call time and uses the two flag builders at the end
 * of the class to pack the security byte and the user options byte.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using static ProtectorNet.Controllers.Gen1.CommServer.Commands.UserControlAddTempCommand;

namespace ProtectorNet.Controllers.Gen1.CommServer.Commands
{
	/// <summary>
	/// Each instance covers one user on one panel. GetPayloadData opens a new stream on every call,
	/// so calling it again rebuilds the bytes from the current state of User.
	/// </summary>
	public class UserControlAddTempCommand : CommandBase, IGen1Command
	{
        /// <summary>
        /// Backing store for the PanelId override. GetPayloadData reads PanelId to address the
        /// packet.
        /// </summary>
        private uint panelId;
        /// <summary>
        /// Read only when GetPayloadData runs, so any edits made after construction are what get
        /// serialized. The constructor neither copies nor checks the entry's fields.
        /// </summary>
        public TempUserEntry User { get; set; }
        public override bool HasIDByte => true;
        /// <summary>
        /// Derived from PacketType, so the identifier byte and the packet type cannot drift apart.
        /// </summary>
        public override byte CommandIdentifier => (byte)PacketType;
        public override bool IsAcknowledgement => false;
        public override bool RequiresReponse => true;
        /// <summary>
        /// The success and failure response types are passed into the TablePacket built in
        /// GetPayloadData, together with the payload.
        /// </summary>
        public override PanelPacketType? SuccessResponse => PanelPacketType.UserControlCommand_Ack;
        public override PanelPacketType? FailedResponse => PanelPacketType.UserControlCommand_Nack;
        public override ServerPacketType PacketType => ServerPacketType.UserControlCommand;
        public override uint PanelId { get => panelId; set => panelId = value; }

        /// <summary>
        /// The base call reads user.PanelId before the body runs, so a null entry throws
        /// NullReferenceException here rather than during serialization.
        /// </summary>
        public UserControlAddTempCommand(TempUserEntry user) : base((uint)user.PanelId)
        {
            User = user;
        }
        /// <summary>
        /// Produces exactly one packet. The model-specific bytes are written into a memory stream
        /// first, and then copied into the packet as a whole.
        /// </summary>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // The packet is addressed to PanelId and carries the expected responses. Its payload
            // is filled only after every field has been written.
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);

            using (var strm = new MemoryStream())
            {
                // All serializers write through this single writer into strm. The stream length is
                // read only after the callback returns.
                ByteWriter.WriteTo(strm, false, (writer) =>
                {
                    // Written first for every model, including models that the switch below does
                    // not recognise.
                    writer.WriteByte(4);
                    // Matching is exact and case-sensitive on the model string. A model that is
                    // not listed falls through with nothing appended, so its payload is just the
                    // single leading byte.
                    switch (User.PanelModel)
                    {
                        // The three POE models share one record layout.
                        case "POE-ODM-X":
                        case "POE-ODM-M":
                        case "POE-TDM":
                            SerializePOEUser(writer); break;
                        // Both PRS door variants share one record layout.
                        case "PRS-Door-Master":
                        case "PRS-Door-Master-OSDP":
                            SerializePRSUser(writer); break;
                        // Order matters here: the floor tables follow directly after the
                        // eight-reader record. For this model that record never carries the
                        // trailing per-reader dates, so the floor data always starts right after
                        // the site code.
                        case "PRS-Elevator-Master":
                            SerializePRSUser(writer);
                            SerializePRSElevFloors(writer);
                            break;
                    }
                });
                // Length is taken after WriteTo returns, so it covers the leading byte plus
                // whatever the chosen serializer wrote. The buffer is sized from offset 0 before
                // the bytes are copied in by SetPayload.
                packet.InitPayloadBuffer(0, (int)strm.Length);
                packet.SetPayload(strm.ToArray());
                // ToArray has already copied the bytes into a new array, so disposing the stream
                // when the using block exits does not touch the packet's payload.
                return new List<TablePacket>() { packet };
            }
        }
        /// <summary>
        /// Writes the two-reader record used by the POE models. Reader 1 has no date fields of its
        /// own; its window is folded into the record-wide start and expiry. Reader 2 always gets
        /// its own start and expiry near the end, whether or not the per-reader flag is set. The
        /// field list is therefore the same every time; only the User Options bit changes.
        /// </summary>
        private void SerializePOEUser(ByteWriter writer)
        {
            // Set when either reader's start or expiry differs from the record-wide value.
            // Nullable comparison treats two nulls as equal and a null against a value as
            // different. For example, a set StartedOn with a null Reader2StartedOn sets the flag,
            // while an entry whose six dates are all null leaves it clear.
            Boolean differentValidityPeriod = false;
            if ((User.StartedOn != User.Reader1StartedOn) ||
                (User.ExpiresOn != User.Reader1ExpiresOn) ||
                (User.StartedOn != User.Reader2StartedOn) ||
                (User.ExpiresOn != User.Reader2ExpiresOn))
                differentValidityPeriod = true;
            // The start written is the later of the record-wide start and reader 1's start, which
            // narrows the window to what reader 1 allows. If there is no record-wide start, reader
            // 1's start wins when present; otherwise the fixed early default is used. Example: a
            // record start on day 10 and a reader 1 start on day 15 give day 15, while a reader 1
            // start on day 5 leaves day 10.
            var startedOn = User.StartedOn ?? new DateTime(2012, 1, 1);
            if (User.Reader1StartedOn != null && (User.StartedOn == null || User.Reader1StartedOn > User.StartedOn))
            {
                startedOn = User.Reader1StartedOn.Value;
            }
            // Mirrors the start rule: the earlier of the record-wide expiry and reader 1's expiry
            // wins. When both are null, the fixed far-future default is used. Example: a record
            // expiry on day 30 and a reader 1 expiry on day 20 give day 20.
            var expiresOn = User.ExpiresOn ?? new DateTime(2099, 1, 1);
            if (User.Reader1ExpiresOn != null && (User.ExpiresOn == null || User.Reader1ExpiresOn < User.ExpiresOn))
            {
                expiresOn = User.Reader1ExpiresOn.Value;
            }
            // Field order is the wire layout and must not be rearranged. Card number, PIN and site
            // code are read through .Value, so an entry missing any of them throws
            // InvalidOperationException. The security byte ORs the flag bits in the high nibble
            // with SecurityLevel, so a level above 0x0F would overlap those flags. Negative time
            // zone and holiday group numbers are sent as 0. Reader actions are 0 and Bitfield 2 is
            // 255 here, unlike in the PRS record.
            writer
                .WriteByte(0, "Data Type")
                .WriteUInt(User.UnsignedCardNumber.Value, "Card Number")
                .WriteByte((byte)((byte)SerializeSecuritySettings() | (byte)User.SecurityLevel), "Security Level")
                .WriteDateTime(startedOn, User.SiteTimeZone, "Starts On")
                .WriteByte((byte)SerializeUserOptions(differentValidityPeriod ? UserOptions.UserValidPeriodPerReader : 0), "User Options")
                .WriteDateTime(expiresOn, User.SiteTimeZone, "Expires On")
                .WriteUInt((uint)User.UserPinNumber.Value, "PIN")
                .WriteByte(255, "Bitfield 2")
                .WriteByte(0, "Reserved")
                .WriteByte((byte)(User.TimeZoneReader1 >= 0 ? User.TimeZoneReader1 : 0), "Reader 1 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupReader1 >= 0 ? User.UserHolidayGroupReader1 : 0), "Reader 1 Holiday Group")
                .WriteByte(0, "Reader 1 Action")
                .WriteByte((byte)(User.TimeZoneReader2 >= 0 ? User.TimeZoneReader2 : 0), "Reader 2 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupReader2 >= 0 ? User.UserHolidayGroupReader2 : 0), "Reader 2 Holiday Group")
                .WriteByte(0, "Reader 2 Action")
                .WriteStartsOn(User.Reader2StartedOn, User.SiteTimeZone, User.StartedOn, "Reader 2 Starts On")
                .WriteExpiresOn(User.Reader2ExpiresOn, User.SiteTimeZone, User.ExpiresOn, "Reader 2 Expires On")
                .WriteUShort((ushort)User.SiteCode.Value, "Site Code")
                ;
        }
        /// <summary>
        /// Writes the eight-reader record shared by the PRS door and elevator models, in this
        /// order: header fields, all eight time zones, all eight holiday groups, eight action
        /// bytes, reserved bytes and the site code. Dates for readers 2 to 8 are appended only when
        /// the per-reader flag is set. Unlike the POE record, the record-wide start and expiry are
        /// written as given (or defaulted) and are not narrowed by reader 1.
        /// </summary>
        private void SerializePRSUser(ByteWriter writer)
        {
            // The comparison covers readers 1 through 8, but only for models other than the
            // elevator master. For the elevator model the flag stays false whatever the dates are,
            // so elevator records never carry trailing dates or the per-reader option bit. For a
            // door model, all readers matching the record-wide dates (or all null) leave the flag
            // clear; a single mismatch, such as reader 7's expiry differing, sets it.
            Boolean differentValidityPeriod = false;
            if ((User.PanelModel != "PRS-Elevator-Master") && (
               (User.StartedOn != User.Reader1StartedOn) ||
               (User.ExpiresOn != User.Reader1ExpiresOn) ||
               (User.StartedOn != User.Reader2StartedOn) ||
               (User.ExpiresOn != User.Reader2ExpiresOn) ||
               (User.StartedOn != User.Reader3StartedOn) ||
               (User.ExpiresOn != User.Reader3ExpiresOn) ||
               (User.StartedOn != User.Reader4StartedOn) ||
               (User.ExpiresOn != User.Reader4ExpiresOn) ||
               (User.StartedOn != User.Reader5StartedOn) ||
               (User.ExpiresOn != User.Reader5ExpiresOn) ||
               (User.StartedOn != User.Reader6StartedOn) ||
               (User.ExpiresOn != User.Reader6ExpiresOn) ||
               (User.StartedOn != User.Reader7StartedOn) ||
               (User.ExpiresOn != User.Reader7ExpiresOn) ||
               (User.StartedOn != User.Reader8StartedOn) ||
               (User.ExpiresOn != User.Reader8ExpiresOn)
            ))
                differentValidityPeriod = true;
            // For door models, Data Type is 0x01 when per-reader dates are appended and 0x00
            // otherwise, matching the 0x08 bit placed in User Options. Null record-wide dates fall
            // back to the same fixed defaults as the POE record. The same .Value preconditions and
            // the negative-to-zero rule apply to the card number, PIN, site code, time zones and
            // holiday groups. Action bytes are all 0xFF and Bitfield 2 is 0 here.
            writer
                .WriteByte((byte)(differentValidityPeriod ? (User.PanelModel == "PRS-Elevator-Master" ? 0x03 : 0x01) : 0x00), "Data Type")
                .WriteUInt(User.UnsignedCardNumber.Value, "Card Number")
                .WriteByte((byte)((byte)SerializeSecuritySettings() | (byte)User.SecurityLevel), "Security Level")
                .WriteDateTime(User.StartedOn ?? new DateTime(2012, 1, 1), User.SiteTimeZone, "Starts On")
                .WriteByte((byte)SerializeUserOptions(differentValidityPeriod ? UserOptions.UserValidPeriodPerReader : 0), "User Options")
                .WriteDateTime(User.ExpiresOn ?? new DateTime(2099, 1, 1), User.SiteTimeZone, "Expires On")
                .WriteUInt((uint)User.UserPinNumber.Value, "PIN")
                .WriteByte((byte)(User.TimeZoneReader1 >= 0 ? User.TimeZoneReader1 : 0), "Reader 1 Time Zone")
                .WriteByte((byte)(User.TimeZoneReader2 >= 0 ? User.TimeZoneReader2 : 0), "Reader 2 Time Zone")
                .WriteByte((byte)(User.TimeZoneReader3 >= 0 ? User.TimeZoneReader3 : 0), "Reader 3 Time Zone")
                .WriteByte((byte)(User.TimeZoneReader4 >= 0 ? User.TimeZoneReader4 : 0), "Reader 4 Time Zone")
                .WriteByte((byte)(User.TimeZoneReader5 >= 0 ? User.TimeZoneReader5 : 0), "Reader 5 Time Zone")
                .WriteByte((byte)(User.TimeZoneReader6 >= 0 ? User.TimeZoneReader6 : 0), "Reader 6 Time Zone")
                .WriteByte((byte)(User.TimeZoneReader7 >= 0 ? User.TimeZoneReader7 : 0), "Reader 7 Time Zone")
                .WriteByte((byte)(User.TimeZoneReader8 >= 0 ? User.TimeZoneReader8 : 0), "Reader 8 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupReader1 >= 0 ? User.UserHolidayGroupReader1 : 0), "Reader 1 Holiday Group")
                .WriteByte((byte)(User.UserHolidayGroupReader2 >= 0 ? User.UserHolidayGroupReader2 : 0), "Reader 2 Holiday Group")
                .WriteByte((byte)(User.UserHolidayGroupReader3 >= 0 ? User.UserHolidayGroupReader3 : 0), "Reader 3 Holiday Group")
                .WriteByte((byte)(User.UserHolidayGroupReader4 >= 0 ? User.UserHolidayGroupReader4 : 0), "Reader 4 Holiday Group")
                .WriteByte((byte)(User.UserHolidayGroupReader5 >= 0 ? User.UserHolidayGroupReader5 : 0), "Reader 5 Holiday Group")
                .WriteByte((byte)(User.UserHolidayGroupReader6 >= 0 ? User.UserHolidayGroupReader6 : 0), "Reader 6 Holiday Group")
                .WriteByte((byte)(User.UserHolidayGroupReader7 >= 0 ? User.UserHolidayGroupReader7 : 0), "Reader 7 Holiday Group")
                .WriteByte((byte)(User.UserHolidayGroupReader8 >= 0 ? User.UserHolidayGroupReader8 : 0), "Reader 8 Holiday Group")
                .WriteByte(0xFF, "Reader 1 Action")
                .WriteByte(0xFF, "Reader 2 Action")
                .WriteByte(0xFF, "Reader 3 Action")
                .WriteByte(0xFF, "Reader 4 Action")
                .WriteByte(0xFF, "Reader 5 Action")
                .WriteByte(0xFF, "Reader 6 Action")
                .WriteByte(0xFF, "Reader 7 Action")
                .WriteByte(0xFF, "Reader 8 Action")
                .WriteByte(0x00, "Bitfield 2")
                .WriteByte(0x00, "Reserved 1")
                .WriteByte(0x00, "Reserved 2")
                .WriteByte(0x00, "Reserved 3")
                .WriteByte(0x00, "Reserved 4")
                .WriteByte(0x00, "Reserved 5")
                .WriteUShort((ushort)User.SiteCode.Value, "Site Code")
                ;
            // Present only when the flag is set, so the record grows by fourteen date fields in
            // that case. Starts and expiries for readers 2 to 8 are written in pairs, and the
            // nullable values are passed through without the defaults used in the header.
            if (differentValidityPeriod)
            {
                writer
                    .WriteDateTime(User.Reader2StartedOn, User.SiteTimeZone, "Reader 2 Starts On")
                    .WriteDateTime(User.Reader2ExpiresOn, User.SiteTimeZone, "Reader 2 Expires On")
                    .WriteDateTime(User.Reader3StartedOn, User.SiteTimeZone, "Reader 3 Starts On")
                    .WriteDateTime(User.Reader3ExpiresOn, User.SiteTimeZone, "Reader 3 Expires On")
                    .WriteDateTime(User.Reader4StartedOn, User.SiteTimeZone, "Reader 4 Starts On")
                    .WriteDateTime(User.Reader4ExpiresOn, User.SiteTimeZone, "Reader 4 Expires On")
                    .WriteDateTime(User.Reader5StartedOn, User.SiteTimeZone, "Reader 5 Starts On")
                    .WriteDateTime(User.Reader5ExpiresOn, User.SiteTimeZone, "Reader 5 Expires On")
                    .WriteDateTime(User.Reader6StartedOn, User.SiteTimeZone, "Reader 6 Starts On")
                    .WriteDateTime(User.Reader6ExpiresOn, User.SiteTimeZone, "Reader 6 Expires On")
                    .WriteDateTime(User.Reader7StartedOn, User.SiteTimeZone, "Reader 7 Starts On")
                    .WriteDateTime(User.Reader7ExpiresOn, User.SiteTimeZone, "Reader 7 Expires On")
                    .WriteDateTime(User.Reader8StartedOn, User.SiteTimeZone, "Reader 8 Starts On")
                    .WriteDateTime(User.Reader8ExpiresOn, User.SiteTimeZone, "Reader 8 Expires On")
                    ;
            }
        }
        /// <summary>
        /// Appends the elevator floor tables after the PRS record. First come 64 time-zone bytes
        /// for floors 1 to 64, then 64 holiday-group bytes in the same floor order, 128 single-byte
        /// fields in all. Each negative value is sent as 0.
        /// </summary>
        private void SerializePRSElevFloors(ByteWriter writer)
        {
            // Floor n always sits at position n in each table, so adding or removing an entry
            // shifts every later floor and the start of the holiday-group table.
            writer
                .WriteByte((byte)(User.TimeZoneFloor1 >= 0 ? User.TimeZoneFloor1 : 0), "Floor 1 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor2 >= 0 ? User.TimeZoneFloor2 : 0), "Floor 2 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor3 >= 0 ? User.TimeZoneFloor3 : 0), "Floor 3 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor4 >= 0 ? User.TimeZoneFloor4 : 0), "Floor 4 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor5 >= 0 ? User.TimeZoneFloor5 : 0), "Floor 5 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor6 >= 0 ? User.TimeZoneFloor6 : 0), "Floor 6 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor7 >= 0 ? User.TimeZoneFloor7 : 0), "Floor 7 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor8 >= 0 ? User.TimeZoneFloor8 : 0), "Floor 8 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor9 >= 0 ? User.TimeZoneFloor9 : 0), "Floor 9 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor10 >= 0 ? User.TimeZoneFloor10 : 0), "Floor 10 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor11 >= 0 ? User.TimeZoneFloor11 : 0), "Floor 11 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor12 >= 0 ? User.TimeZoneFloor12 : 0), "Floor 12 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor13 >= 0 ? User.TimeZoneFloor13 : 0), "Floor 13 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor14 >= 0 ? User.TimeZoneFloor14 : 0), "Floor 14 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor15 >= 0 ? User.TimeZoneFloor15 : 0), "Floor 15 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor16 >= 0 ? User.TimeZoneFloor16 : 0), "Floor 16 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor17 >= 0 ? User.TimeZoneFloor17 : 0), "Floor 17 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor18 >= 0 ? User.TimeZoneFloor18 : 0), "Floor 18 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor19 >= 0 ? User.TimeZoneFloor19 : 0), "Floor 19 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor20 >= 0 ? User.TimeZoneFloor20 : 0), "Floor 20 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor21 >= 0 ? User.TimeZoneFloor21 : 0), "Floor 21 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor22 >= 0 ? User.TimeZoneFloor22 : 0), "Floor 22 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor23 >= 0 ? User.TimeZoneFloor23 : 0), "Floor 23 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor24 >= 0 ? User.TimeZoneFloor24 : 0), "Floor 24 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor25 >= 0 ? User.TimeZoneFloor25 : 0), "Floor 25 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor26 >= 0 ? User.TimeZoneFloor26 : 0), "Floor 26 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor27 >= 0 ? User.TimeZoneFloor27 : 0), "Floor 27 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor28 >= 0 ? User.TimeZoneFloor28 : 0), "Floor 28 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor29 >= 0 ? User.TimeZoneFloor29 : 0), "Floor 29 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor30 >= 0 ? User.TimeZoneFloor30 : 0), "Floor 30 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor31 >= 0 ? User.TimeZoneFloor31 : 0), "Floor 31 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor32 >= 0 ? User.TimeZoneFloor32 : 0), "Floor 32 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor33 >= 0 ? User.TimeZoneFloor33 : 0), "Floor 33 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor34 >= 0 ? User.TimeZoneFloor34 : 0), "Floor 34 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor35 >= 0 ? User.TimeZoneFloor35 : 0), "Floor 35 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor36 >= 0 ? User.TimeZoneFloor36 : 0), "Floor 36 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor37 >= 0 ? User.TimeZoneFloor37 : 0), "Floor 37 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor38 >= 0 ? User.TimeZoneFloor38 : 0), "Floor 38 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor39 >= 0 ? User.TimeZoneFloor39 : 0), "Floor 39 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor40 >= 0 ? User.TimeZoneFloor40 : 0), "Floor 40 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor41 >= 0 ? User.TimeZoneFloor41 : 0), "Floor 41 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor42 >= 0 ? User.TimeZoneFloor42 : 0), "Floor 42 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor43 >= 0 ? User.TimeZoneFloor43 : 0), "Floor 43 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor44 >= 0 ? User.TimeZoneFloor44 : 0), "Floor 44 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor45 >= 0 ? User.TimeZoneFloor45 : 0), "Floor 45 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor46 >= 0 ? User.TimeZoneFloor46 : 0), "Floor 46 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor47 >= 0 ? User.TimeZoneFloor47 : 0), "Floor 47 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor48 >= 0 ? User.TimeZoneFloor48 : 0), "Floor 48 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor49 >= 0 ? User.TimeZoneFloor49 : 0), "Floor 49 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor50 >= 0 ? User.TimeZoneFloor50 : 0), "Floor 50 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor51 >= 0 ? User.TimeZoneFloor51 : 0), "Floor 51 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor52 >= 0 ? User.TimeZoneFloor52 : 0), "Floor 52 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor53 >= 0 ? User.TimeZoneFloor53 : 0), "Floor 53 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor54 >= 0 ? User.TimeZoneFloor54 : 0), "Floor 54 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor55 >= 0 ? User.TimeZoneFloor55 : 0), "Floor 55 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor56 >= 0 ? User.TimeZoneFloor56 : 0), "Floor 56 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor57 >= 0 ? User.TimeZoneFloor57 : 0), "Floor 57 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor58 >= 0 ? User.TimeZoneFloor58 : 0), "Floor 58 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor59 >= 0 ? User.TimeZoneFloor59 : 0), "Floor 59 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor60 >= 0 ? User.TimeZoneFloor60 : 0), "Floor 60 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor61 >= 0 ? User.TimeZoneFloor61 : 0), "Floor 61 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor62 >= 0 ? User.TimeZoneFloor62 : 0), "Floor 62 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor63 >= 0 ? User.TimeZoneFloor63 : 0), "Floor 63 Time Zone")
                .WriteByte((byte)(User.TimeZoneFloor64 >= 0 ? User.TimeZoneFloor64 : 0), "Floor 64 Time Zone")

                .WriteByte((byte)(User.UserHolidayGroupFloor1 >= 0 ? User.UserHolidayGroupFloor1 : 0), "Floor Holiday Group 1 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor2 >= 0 ? User.UserHolidayGroupFloor2 : 0), "Floor Holiday Group 2 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor3 >= 0 ? User.UserHolidayGroupFloor3 : 0), "Floor Holiday Group 3 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor4 >= 0 ? User.UserHolidayGroupFloor4 : 0), "Floor Holiday Group 4 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor5 >= 0 ? User.UserHolidayGroupFloor5 : 0), "Floor Holiday Group 5 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor6 >= 0 ? User.UserHolidayGroupFloor6 : 0), "Floor Holiday Group 6 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor7 >= 0 ? User.UserHolidayGroupFloor7 : 0), "Floor Holiday Group 7 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor8 >= 0 ? User.UserHolidayGroupFloor8 : 0), "Floor Holiday Group 8 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor9 >= 0 ? User.UserHolidayGroupFloor9 : 0), "Floor Holiday Group 9 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor10 >= 0 ? User.UserHolidayGroupFloor10 : 0), "Floor Holiday Group 10 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor11 >= 0 ? User.UserHolidayGroupFloor11 : 0), "Floor Holiday Group 11 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor12 >= 0 ? User.UserHolidayGroupFloor12 : 0), "Floor Holiday Group 12 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor13 >= 0 ? User.UserHolidayGroupFloor13 : 0), "Floor Holiday Group 13 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor14 >= 0 ? User.UserHolidayGroupFloor14 : 0), "Floor Holiday Group 14 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor15 >= 0 ? User.UserHolidayGroupFloor15 : 0), "Floor Holiday Group 15 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor16 >= 0 ? User.UserHolidayGroupFloor16 : 0), "Floor Holiday Group 16 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor17 >= 0 ? User.UserHolidayGroupFloor17 : 0), "Floor Holiday Group 17 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor18 >= 0 ? User.UserHolidayGroupFloor18 : 0), "Floor Holiday Group 18 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor19 >= 0 ? User.UserHolidayGroupFloor19 : 0), "Floor Holiday Group 19 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor20 >= 0 ? User.UserHolidayGroupFloor20 : 0), "Floor Holiday Group 20 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor21 >= 0 ? User.UserHolidayGroupFloor21 : 0), "Floor Holiday Group 21 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor22 >= 0 ? User.UserHolidayGroupFloor22 : 0), "Floor Holiday Group 22 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor23 >= 0 ? User.UserHolidayGroupFloor23 : 0), "Floor Holiday Group 23 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor24 >= 0 ? User.UserHolidayGroupFloor24 : 0), "Floor Holiday Group 24 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor25 >= 0 ? User.UserHolidayGroupFloor25 : 0), "Floor Holiday Group 25 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor26 >= 0 ? User.UserHolidayGroupFloor26 : 0), "Floor Holiday Group 26 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor27 >= 0 ? User.UserHolidayGroupFloor27 : 0), "Floor Holiday Group 27 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor28 >= 0 ? User.UserHolidayGroupFloor28 : 0), "Floor Holiday Group 28 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor29 >= 0 ? User.UserHolidayGroupFloor29 : 0), "Floor Holiday Group 29 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor30 >= 0 ? User.UserHolidayGroupFloor30 : 0), "Floor Holiday Group 30 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor31 >= 0 ? User.UserHolidayGroupFloor31 : 0), "Floor Holiday Group 31 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor32 >= 0 ? User.UserHolidayGroupFloor32 : 0), "Floor Holiday Group 32 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor33 >= 0 ? User.UserHolidayGroupFloor33 : 0), "Floor Holiday Group 33 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor34 >= 0 ? User.UserHolidayGroupFloor34 : 0), "Floor Holiday Group 34 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor35 >= 0 ? User.UserHolidayGroupFloor35 : 0), "Floor Holiday Group 35 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor36 >= 0 ? User.UserHolidayGroupFloor36 : 0), "Floor Holiday Group 36 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor37 >= 0 ? User.UserHolidayGroupFloor37 : 0), "Floor Holiday Group 37 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor38 >= 0 ? User.UserHolidayGroupFloor38 : 0), "Floor Holiday Group 38 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor39 >= 0 ? User.UserHolidayGroupFloor39 : 0), "Floor Holiday Group 39 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor40 >= 0 ? User.UserHolidayGroupFloor40 : 0), "Floor Holiday Group 40 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor41 >= 0 ? User.UserHolidayGroupFloor41 : 0), "Floor Holiday Group 41 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor42 >= 0 ? User.UserHolidayGroupFloor42 : 0), "Floor Holiday Group 42 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor43 >= 0 ? User.UserHolidayGroupFloor43 : 0), "Floor Holiday Group 43 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor44 >= 0 ? User.UserHolidayGroupFloor44 : 0), "Floor Holiday Group 44 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor45 >= 0 ? User.UserHolidayGroupFloor45 : 0), "Floor Holiday Group 45 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor46 >= 0 ? User.UserHolidayGroupFloor46 : 0), "Floor Holiday Group 46 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor47 >= 0 ? User.UserHolidayGroupFloor47 : 0), "Floor Holiday Group 47 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor48 >= 0 ? User.UserHolidayGroupFloor48 : 0), "Floor Holiday Group 48 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor49 >= 0 ? User.UserHolidayGroupFloor49 : 0), "Floor Holiday Group 49 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor50 >= 0 ? User.UserHolidayGroupFloor50 : 0), "Floor Holiday Group 50 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor51 >= 0 ? User.UserHolidayGroupFloor51 : 0), "Floor Holiday Group 51 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor52 >= 0 ? User.UserHolidayGroupFloor52 : 0), "Floor Holiday Group 52 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor53 >= 0 ? User.UserHolidayGroupFloor53 : 0), "Floor Holiday Group 53 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor54 >= 0 ? User.UserHolidayGroupFloor54 : 0), "Floor Holiday Group 54 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor55 >= 0 ? User.UserHolidayGroupFloor55 : 0), "Floor Holiday Group 55 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor56 >= 0 ? User.UserHolidayGroupFloor56 : 0), "Floor Holiday Group 56 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor57 >= 0 ? User.UserHolidayGroupFloor57 : 0), "Floor Holiday Group 57 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor58 >= 0 ? User.UserHolidayGroupFloor58 : 0), "Floor Holiday Group 58 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor59 >= 0 ? User.UserHolidayGroupFloor59 : 0), "Floor Holiday Group 59 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor60 >= 0 ? User.UserHolidayGroupFloor60 : 0), "Floor Holiday Group 60 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor61 >= 0 ? User.UserHolidayGroupFloor61 : 0), "Floor Holiday Group 61 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor62 >= 0 ? User.UserHolidayGroupFloor62 : 0), "Floor Holiday Group 62 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor63 >= 0 ? User.UserHolidayGroupFloor63 : 0), "Floor Holiday Group 63 Time Zone")
                .WriteByte((byte)(User.UserHolidayGroupFloor64 >= 0 ? User.UserHolidayGroupFloor64 : 0), "Floor Holiday Group 64 Time Zone")

                ;
        }

        #region Serializers
        /// <summary>
        /// Builds the high-nibble flags of the security byte from four booleans. Example: a master
        /// who can triple swipe gives 0x80 | 0x10 = 0x90. The callers then OR in SecurityLevel, so
        /// level 3 gives 0x93.
        /// </summary>
        private UserSecuritySettings SerializeSecuritySettings()
        {
            // Starting from zero means an entry with none of the four flags yields 0x00, leaving
            // the security byte equal to SecurityLevel alone.
            var settings = (UserSecuritySettings)0;

            if (User.IsMaster) settings |= UserSecuritySettings.IsMaster;
            if (User.IsSupervisor) settings |= UserSecuritySettings.IsSupervisor;
            if (User.IsSecurity) settings |= UserSecuritySettings.IsSecurity;
            if (User.CanTripleSwipe) settings |= UserSecuritySettings.HasTripleSwipe;

            return settings;
        }
        /// <summary>
        /// Always sets USER_ENABLED, which fills the high nibble with 0xF0, and adds the low-nibble
        /// options on top of initialVal. Callers pass initialVal as either the per-reader flag or
        /// 0. Example: per-reader dates plus first card in gives 0xF0 | 0x08 | 0x01 = 0xF9, and no
        /// options gives 0xF0. Every combination stays within 0xFF, so the callers' byte cast loses
        /// nothing.
        /// </summary>
        private UserOptions SerializeUserOptions(UserOptions initialVal)
        {
            var settings = initialVal | UserOptions.USER_ENABLED;

            if (User.FirstCardInEnabled) settings |= UserOptions.FirstCardIn;
            if (User.HandicapOpener) settings |= UserOptions.HandicapEnabled;
            if (User.CanDisengageEmergencyAlarm) settings |= UserOptions.DisengageEmergencyAlarm;

            return settings;
        }

        /// <summary>
        /// Declared over Int16, but every value fits in the low byte, which is all the callers
        /// write. USER_ENABLED is a four-bit mask rather than a single bit, so HasFlag on it
        /// succeeds only when all of 0xF0 is set.
        /// </summary>
        [Flags]
        public enum UserOptions : Int16
        {
            DisengageEmergencyAlarm = 0x04,
            HandicapEnabled = 0x02,
            FirstCardIn = 0x01,
            UserValidPeriodPerReader = 0x08,
            USER_ENABLED = 0xF0,
        }
        /// <summary>
        /// These values occupy only the high nibble, leaving bits 0x01 to 0x08 of the security byte
        /// free for SecurityLevel, which the serializers OR in.
        /// </summary>
        [Flags]
        public enum UserSecuritySettings : Byte
        {
            IsMaster = 0x80,
            IsSupervisor = 0x40,
            IsSecurity = 0x20,
            HasTripleSwipe = 0x10,
        }
        #endregion
    }
}

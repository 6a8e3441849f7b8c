/*
 * Turns door override and resume requests into table packets for a Gen1 panel. The static
 * factories build one DoorOverrideDetails entry per door index and pass the dictionary and the
 * Unmanaged flag to a protected constructor. The entry's OverrideEnabled, Mode, length and
 * auto-resume values depend on whether the factory makes a resume, timed, endless or auto-resume
 * override. GetPayloadData later reads that dictionary and flag to emit one packet per door,
 * choosing each action byte from the entry's fields. GetUnmanagedPayloadData packs the same
 * entries into a single packet instead. OverrideDoorCommandOld keeps an 8-door bitmask format with
 * its own packet and response types.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Encodes door overrides and resumes as one table packet per door, keyed by door index in
    /// OverrideDetails.
    /// </summary>
    public class OverrideDoorCommand : CommandBase, IGen1Command
    {
        /// <summary>
        /// Backing store that is read and written only through the PanelId override further down.
        /// </summary>
        private UInt32 panelId;

        /// <summary>
        /// The constructor stores the caller's dictionary itself, not a copy, so entries changed
        /// before GetPayloadData runs show up in the packets. Keys are door indexes before the
        /// unmanaged shift of 8 is applied.
        /// </summary>
        public Dictionary<Int32, DoorOverrideDetails> OverrideDetails { get; protected set; }

        /// <summary>
        /// Per-door settings. Mode holds the raw value of either DoorTimeZoneMode or
        /// UnmanagedDoorTimeZoneMode, which is why it is an Int32 and not one of the enums.
        /// </summary>
        public struct DoorOverrideDetails
        {
            public Boolean AutoResumeOnNextTZ;
            /// <summary>
            /// Cast straight to a byte when encoded, so only its low 8 bits reach the panel.
            /// </summary>
            public Int32 Mode;
            /// <summary>
            /// Only a positive value counts: it selects action 0x03 and is cast to Int16, which
            /// keeps the low 16 bits, so 70000 is sent as 4464. Zero or a negative value sends a
            /// length of 0.
            /// </summary>
            public Int32 OverideLength;
            /// <summary>
            /// False makes GetPayloadData send a resume and ignore the other three fields.
            /// </summary>
            public Boolean OverrideEnabled;
        }

        /// <summary>
        /// When true, every door index is shifted by 8 on the wire, so unmanaged door 0 is sent as
        /// 8.
        /// </summary>
        public Boolean Unmanaged { get; set; }

        /// <summary>
        /// Protected, so outside code builds instances through the static factories. This overload
        /// takes a session, and the next one takes a bare panel id.
        /// </summary>
        protected OverrideDoorCommand(IGen1PanelSession panel, Dictionary<Int32, DoorOverrideDetails> overrideDetails, Boolean @unmanaged = false)
            : base(panel)
        {
            this.OverrideDetails = overrideDetails;
            Unmanaged = @unmanaged;
        }

        protected OverrideDoorCommand(UInt32 panelId, Dictionary<Int32, DoorOverrideDetails> overrideDetails, Boolean @unmanaged = false)
            : base(panelId)
        {
            this.OverrideDetails = overrideDetails;
            Unmanaged = @unmanaged;
        }

        #region Public Factory Methods

        /// <summary>
        /// Resume commands set only OverrideEnabled = false, so Mode, length and auto-resume stay
        /// at their defaults and are not sent. Duplicate indexes throw from Dictionary.Add; an
        /// empty list yields no packets.
        /// </summary>
        public static OverrideDoorCommand CreateResumeCommand(IGen1PanelSession panel, params Int32[] doorIndexes)
        {
            // The four resume factories all build these default-valued entries. They differ only
            // in taking a session or a panel id and in whether Unmanaged is set.
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = false
                });
            return new OverrideDoorCommand(panel, details);
        }

        public static OverrideDoorCommand CreateResumeCommand(UInt32 panelId, params Int32[] doorIndexes)
        {
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = false
                });
            return new OverrideDoorCommand(panelId, details);
        }

        public static OverrideDoorCommand CreateUnmanagedResumeCommand(IGen1PanelSession panel, params Int32[] doorIndexes)
        {
            // Unmanaged resume: the entries are the same, but passing true means each index goes
            // out with 8 added, so door 1 is sent as 9.
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = false
                });
            return new OverrideDoorCommand(panel, details, true);
        }

        public static OverrideDoorCommand CreateUnmanagedResumeCommand(UInt32 panelId, params Int32[] doorIndexes)
        {
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = false
                });
            return new OverrideDoorCommand(panelId, details, true);
        }

        /// <summary>
        /// A positive overrideTime makes GetPayloadData choose action byte 0x03. Zero or a negative
        /// value falls back to action 0x01, an endless override.
        /// </summary>
        public static OverrideDoorCommand CreateTimedOverrideCommand(IGen1PanelSession panel, DoorTimeZoneMode mode, Int32 overrideTime, params Int32[] doorIndexes)
        {
            // Every listed door gets the same mode and length. With overrideTime 30 the action
            // byte is 0x03 and 30 is sent as the length.
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = true,
                    Mode = (Int32)mode,
                    OverideLength = overrideTime,
                    AutoResumeOnNextTZ = false
                });
            return new OverrideDoorCommand(panel, details);
        }

        public static OverrideDoorCommand CreateTimedOverrideCommand(IGen1PanelSession panel, UnmanagedDoorTimeZoneMode mode, Int32 overrideTime, params Int32[] doorIndexes)
        {
            // Same as the managed timed factory, but it stores an UnmanagedDoorTimeZoneMode value
            // and passes true for Unmanaged.
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = true,
                    Mode = (Int32)mode,
                    OverideLength = overrideTime,
                    AutoResumeOnNextTZ = false
                });
            return new OverrideDoorCommand(panel, details, true);
        }

        public static OverrideDoorCommand CreateEndlessOverrideCommand(IGen1PanelSession panel, DoorTimeZoneMode mode, params Int32[] doorIndexes)
        {
            // OverideLength stays 0 and AutoResumeOnNextTZ is false, so GetPayloadData falls
            // through to action 0x01 and sends a length of 0.
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = true,
                    Mode = (Int32)mode,
                    AutoResumeOnNextTZ = false
                });
            return new OverrideDoorCommand(panel, details);
        }

        public static OverrideDoorCommand CreateEndlessOverrideCommand(UInt32 panelId, DoorTimeZoneMode mode, params Int32[] doorIndexes)
        {
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = true,
                    Mode = (Int32)mode,
                    AutoResumeOnNextTZ = false
                });
            return new OverrideDoorCommand(panelId, details);
        }

        public static OverrideDoorCommand CreateEndlessOverrideCommand(IGen1PanelSession panel, UnmanagedDoorTimeZoneMode mode, params Int32[] doorIndexes)
        {
            // Unmanaged variants store the UnmanagedDoorTimeZoneMode value as an Int32 in Mode and
            // pass true so that indexes are shifted by 8.
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = true,
                    Mode = (Int32)mode,
                    AutoResumeOnNextTZ = false
                });
            return new OverrideDoorCommand(panel, details, true);
        }

        public static OverrideDoorCommand CreateEndlessOverrideCommand(UInt32 panelId, UnmanagedDoorTimeZoneMode mode, params Int32[] doorIndexes)
        {
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = true,
                    Mode = (Int32)mode,
                    AutoResumeOnNextTZ = false
                });
            return new OverrideDoorCommand(panelId, details, true);
        }

        /// <summary>
        /// AutoResumeOnNextTZ only takes effect when the override length is 0. A positive length
        /// wins, so these factories leave the length unset.
        /// </summary>
        public static OverrideDoorCommand CreateAutoResumeOverrideCommand(IGen1PanelSession panel, DoorTimeZoneMode mode, params Int32[] doorIndexes)
        {
            // With length 0 and AutoResumeOnNextTZ true the action byte becomes 0x02. For example,
            // managed door 1 in mode 2 encodes as 01 02 01 02 followed by a zero length.
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = true,
                    Mode = (Int32)mode,
                    AutoResumeOnNextTZ = true
                });
            return new OverrideDoorCommand(panel, details);
        }

        public static OverrideDoorCommand CreateAutoResumeOverrideCommand(UInt32 panelId, DoorTimeZoneMode mode, params Int32[] doorIndexes)
        {
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = true,
                    Mode = (Int32)mode,
                    AutoResumeOnNextTZ = true
                });
            return new OverrideDoorCommand(panelId, details);
        }

        public static OverrideDoorCommand CreateAutoResumeOverrideCommand(IGen1PanelSession panel, UnmanagedDoorTimeZoneMode mode, params Int32[] doorIndexes)
        {
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = true,
                    Mode = (Int32)mode,
                    AutoResumeOnNextTZ = true
                });
            return new OverrideDoorCommand(panel, details, true);
        }

        public static OverrideDoorCommand CreateAutoResumeOverrideCommand(UInt32 panelId, UnmanagedDoorTimeZoneMode mode, params Int32[] doorIndexes)
        {
            var details = new Dictionary<Int32, DoorOverrideDetails>();
            foreach (var index in doorIndexes)
                details.Add(index, new DoorOverrideDetails
                {
                    OverrideEnabled = true,
                    Mode = (Int32)mode,
                    AutoResumeOnNextTZ = true
                });
            return new OverrideDoorCommand(panelId, details, true);
        }

        #endregion

        /// <summary>
        /// Builds one packet per door, in dictionary key order. Each payload is 6 bytes: 0x01,
        /// action, wire door index, mode, then a 16-bit length.
        /// </summary>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // Collects one packet per dictionary entry, so an empty dictionary returns an empty
            // list.
            var tablePackets = new List<TablePacket>();
            TablePacket packet;
            byte[] returnData;
            foreach (var key in this.OverrideDetails.Keys)
            {
                // Each door gets its own TablePacket, carrying this command's panel id, packet
                // type and expected responses.
                packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);
                // A fresh stream per door keeps the payloads apart. It is read back with ToArray
                // only after the writer callback has finished.
                using (var overrideDoor = new MemoryStream())
                {
                    ByteWriter.WriteTo(overrideDoor, false, writer =>
                    {
                        // The leading 0x01 is written for every door, in both the resume and the
                        // override branch.
                        writer.WriteByte(0x01);
                        // Resume is tested first, so a disabled entry sends action 0x00 whatever
                        // its Mode or length hold.
                        if (!this.OverrideDetails[key].OverrideEnabled)
                        {
                            // Resume payload: action 0x00, the shifted door index, mode 0 and
                            // length 0.
                            writer.WriteByte(0x00)
                                .WriteByte((Byte)(key + (this.Unmanaged ? 8 : 0)))
                                .WriteByte(0x00)
                                .WriteShort(0x0000);
                        }
                        else
                        {
                            // Action bytes: 0x03 for a timed override (length > 0), 0x02 for
                            // auto-resume on the next time zone, 0x01 for an endless override. For
                            // example, a managed door 2 in mode 1 with length 30 gives 01 03 02 01
                            // followed by 30 as a 16-bit value.
                            writer.WriteByte(this.OverrideDetails[key].OverideLength > 0 ? (Byte)0x03 : this.OverrideDetails[key].AutoResumeOnNextTZ ? (Byte)0x02 : (Byte)0x01)
                                .WriteByte((Byte)(key + (this.Unmanaged ? 8 : 0)))
                                .WriteByte((Byte)this.OverrideDetails[key].Mode)
                                .WriteShort(this.OverrideDetails[key].OverideLength > 0 ? (Int16)this.OverrideDetails[key].OverideLength : (Int16)0);
                        }
                    });
                    returnData = overrideDoor.ToArray();
                }
                // The payload buffer is sized to exactly the bytes the writer produced for this
                // door.
                packet.InitPayloadBuffer(0, returnData.Length);
                packet.SetPayload(returnData);
                tablePackets.Add(packet);
            }
            return tablePackets;
        }

        /// <summary>
        /// Packs every door into one fixed 51-byte payload: 0x06, a 2-byte door bitmask, 16 mode
        /// bytes, then 16 little-endian 16-bit lengths. The door index must be 0–15, or Set and the
        /// array writes throw.
        /// </summary>
        private TablePacket GetUnmanagedPayloadData(IGen1PanelSession session)
        {
            // Builds a single packet covering all doors, unlike GetPayloadData, which builds one
            // per door.
            var ar = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
            byte[] returnData;

            using (var overrideDoor = new MemoryStream())
            {
                ByteWriter.WriteTo(overrideDoor, false, writer =>
                {
                    writer.WriteByte(0x06);
                    // Bit n marks door n as overridden. The array holds 16 bits, which caps door
                    // indexes at 15.
                    var doorBits = new BitArray(16);
                    var modeBytes = new byte[16];
                    // Two bytes per door, so door n's length sits at offsets 2n and 2n+1.
                    var timeBytes = new byte[32];
                    foreach (var door in OverrideDetails.Keys)
                    {
                        // Doors marked as resume leave their bit, mode and time at zero.
                        if (!OverrideDetails[door].OverrideEnabled) continue;
                        doorBits.Set(door, true);
                        modeBytes[door] = (byte)OverrideDetails[door].Mode;
                        // Low byte first: a length of 300 writes 2C at offset 2n and 01 at 2n+1,
                        // and any bits above 16 are dropped.
                        timeBytes[door * 2] = (byte)OverrideDetails[door].OverideLength;
                        timeBytes[door * 2 + 1] = (byte)(OverrideDetails[door].OverideLength >> 8);
                    }
                    var doorIndex = new byte[2];
                    // BitArray.CopyTo puts bit 0 in the least significant bit of the first byte,
                    // so door 9 sets 0x02 in the second byte.
                    doorBits.CopyTo(doorIndex, 0);
                    // Wire order after the leading 0x06 is the bitmask, then the 16 mode bytes,
                    // then the 32 length bytes.
                    writer.WriteBytes(doorIndex);
                    writer.WriteBytes(modeBytes);
                    writer.WriteBytes(timeBytes);
                }
                    );
                returnData = overrideDoor.ToArray();
            }
            ar.InitPayloadBuffer(0, returnData.Length);
            ar.SetPayload(returnData);
            return ar;
        }

        #region ICommand Implementation

        /// <summary>
        /// Returns true, whereas OverrideODMDoorCommand returns false.
        /// </summary>
        public override Boolean HasIDByte { get { return true; } }

        public override ServerPacketType PacketType
        {
            get
            {
                // Every packet built above uses this type, and CommandIdentifier is this value
                // cast to a byte.
                return ServerPacketType.OverrideDoorTzMode2;
            }
        }

        public override UInt32 PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }
        public override PanelPacketType? SuccessResponse
        {
            get
            {
                // The panel is expected to answer with this acknowledgement type.
                return PanelPacketType.OverrideDoorTzMode2_Ack;
            }
        }
        public override PanelPacketType? FailedResponse
        {
            get
            {
                // No failure response type is given here, while OverrideDoorCommandOld names a
                // Nack.
                return null;
            }
        }
        public override Byte CommandIdentifier
        {
            get
            {
                return (byte)this.PacketType;
            }
        }

        public override bool IsAcknowledgement { get { return false; } }

        /// <summary>
        /// Returns true, so the command is flagged as needing a reply.
        /// </summary>
        public override bool RequiresReponse { get { return true; } }

        #endregion
    }

    /// <summary>
    /// Older encoding limited to doors 0–7 in a single 10-byte packet.
    /// </summary>
    [Obsolete]
    public class OverrideDoorCommandOld : CommandBase, IGen1Command
    {
        private UInt32 panelId;

        /// <summary>
        /// Per-door settings for the 8-door format. Only the auto-resume flag and the mode are
        /// encoded, with no length or enable flag.
        /// </summary>
        public struct DoorOverrideDetails
        {
            public Boolean AutoResumeOnNextTZ { get; set; }
            public DoorTimeZoneMode Mode { get; set; }
        }

        /// <summary>
        /// The mere presence of a key from 0 to 7 sets that door's override bit.
        /// </summary>
        public Dictionary<Int32, DoorOverrideDetails> OverrideDetails { get; protected set; }

        /// <summary>
        /// Takes a concrete PanelSession, not the Gen1 session interface that the newer class
        /// accepts.
        /// </summary>
        public OverrideDoorCommandOld(PanelSession panel, Dictionary<Int32, DoorOverrideDetails> overrideDetails)
            : base(panel)
        {
            this.OverrideDetails = overrideDetails;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // Fixed 10 bytes: two bitmask bytes followed by eight mode bytes.
            var payload = new byte[10];
            byte overrideByte = 0x00;
            byte resumeOnNextTZ = 0x00;
            // Walking mask for the current door. It starts at bit 0 for door 0 and moves one bit
            // left on each loop.
            byte currentBit = 0x01;
            var payloadOffset = 2;

            // payload[0] holds a bitmask of the overridden doors and payload[1] a bitmask of those
            // that auto-resume. Bytes 2–9 hold each door's mode, or 0x0F for a door not in the
            // dictionary. Keys outside 0–7 are ignored.
            for (int i = 0; i < 8; i++)
            {
                if (OverrideDetails.Keys.Contains(i))
                {
                    overrideByte |= currentBit;
                    if (OverrideDetails[i].AutoResumeOnNextTZ)
                        resumeOnNextTZ |= currentBit;
                    payload[payloadOffset + i] = (byte)OverrideDetails[i].Mode;
                }
                else
                {
                    payload[2 + i] = 0xF;
                }
                // After door 7 the shift pushes the bit out of the byte and leaves 0, but the loop
                // ends at that point.
                currentBit <<= 1;
            }

            // Example: keys 0 and 2, with only door 2 auto-resuming, give payload[0] = 0x05 and
            // payload[1] = 0x04.
            payload[0] = overrideByte;
            payload[1] = resumeOnNextTZ;

            var ar = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
            ar.InitPayloadBuffer(0, payload.Length);
            ar.SetPayload(payload);

            // Always returns exactly one packet, whereas the newer class returns one per door.
            return new List<TablePacket> { ar };
        }

        public override bool HasIDByte { get { return true; } }

        public override ServerPacketType PacketType
        {
            get
            {
                return ServerPacketType.OverrideDoorTzMode;
            }
        }

        public override UInt32 PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }
        public override PanelPacketType? SuccessResponse
        {
            get
            {
                return PanelPacketType.OverrideDoorTzMode_Ack;
            }
        }
        public override PanelPacketType? FailedResponse
        {
            get
            {
                // Unlike the newer door command, this one names a Nack type for failure.
                return PanelPacketType.OverrideDoorTzMode_Nack;
            }
        }
        public override Byte CommandIdentifier
        {
            get
            {
                return (byte)this.PacketType;
            }
        }

        public override bool IsAcknowledgement { get { return false; } }

        public override bool RequiresReponse { get { return true; } }
    }
}

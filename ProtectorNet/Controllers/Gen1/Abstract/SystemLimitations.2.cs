/*
 * Gathers the fixed limits used across Gen1 controllers: timing and license values, two fixed site
 * codes, per-device firmware version ranges, client upload sizes and capacity counts for each
 * controller model. Every value is a const except the firmware table. That table is private and is
 * reached only through three lookups, which return a minimum or maximum FirmwareVersion for a
 * device type. No value is computed from another, so editing one limit never moves a related one,
 * even where the numbers match today.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public static class SystemLimitations
    {
        /// <summary>
        /// Limits shared across Gen1 controllers. Changing a device limit here does not change what
        /// the device itself accepts.
        /// </summary>
        public const int LicenseGracePeriod = 15;
        /// <summary>
        /// Held as a whole number of minutes in an int, so code that needs a TimeSpan must convert
        /// it; 2 becomes 120 seconds.
        /// </summary>
        public const int DEFAULT_STATUS_TIMEOUT_TIME_IN_MINUTES = 2;
        /// <summary>
        /// The two fixed site codes sit one apart, 60001 here and 60000 for QR codes, so neither
        /// value can stand in for the other.
        /// </summary>
        public const int STIDGreenSiteCode = 60001;
        public const int QRCodeSiteCode = 60000;
        public const int ServiceAPIKeyLength = 12;

        /// <summary>
        /// The table is static readonly, so it is built once, when this class is first used.
        /// Callers only ever see FirmwareVersion values returned from it, never the dictionary.
        /// </summary>
        public static class FirmwareLimitations
        {
            /// <summary>
            /// One (min, max) range per device type. The ControllerVerX, ControllerVer2 and
            /// ControllerVer256 entries build their versions with ControllerVer1 as the device
            /// type, so they carry the same range as ControllerVer1 but with the 0x03 minimum.
            /// </summary>
            static readonly Dictionary<CommonActors.FirmwareDeviceType, (FirmwareVersion minVersion, FirmwareVersion maxVersion)> firmwareVersion = new()
            {
                { CommonActors.FirmwareDeviceType.ControllerVerX, (FirmwareVersion.GetVersion(new(2014, 5, 22), 0x03, CommonActors.FirmwareDeviceType.ControllerVer1, FirmwareVersion.FirmwareMode.Release), FirmwareVersion.GetAsMaxVersion(0x07, CommonActors.FirmwareDeviceType.ControllerVer1, FirmwareVersion.FirmwareMode.Release)) },
                { CommonActors.FirmwareDeviceType.ControllerVer2, (FirmwareVersion.GetVersion(new(2014, 5, 22), 0x03, CommonActors.FirmwareDeviceType.ControllerVer1, FirmwareVersion.FirmwareMode.Release), FirmwareVersion.GetAsMaxVersion(0x07, CommonActors.FirmwareDeviceType.ControllerVer1, FirmwareVersion.FirmwareMode.Release)) },
                { CommonActors.FirmwareDeviceType.ControllerVer256, (FirmwareVersion.GetVersion(new(2014, 5, 22), 0x03, CommonActors.FirmwareDeviceType.ControllerVer1, FirmwareVersion.FirmwareMode.Release), FirmwareVersion.GetAsMaxVersion(0x07, CommonActors.FirmwareDeviceType.ControllerVer1, FirmwareVersion.FirmwareMode.Release)) },
                { CommonActors.FirmwareDeviceType.ControllerVer5, (FirmwareVersion.GetVersion(new(2021, 7, 15), 0x00, CommonActors.FirmwareDeviceType.ControllerVer5, FirmwareVersion.FirmwareMode.Release), FirmwareVersion.GetAsMaxVersion(0x00, CommonActors.FirmwareDeviceType.ControllerVer5, FirmwareVersion.FirmwareMode.Release)) },
                { CommonActors.FirmwareDeviceType.ControllerVer1, (FirmwareVersion.GetVersion(new(2021, 7, 17), 0x05, CommonActors.FirmwareDeviceType.ControllerVer1, FirmwareVersion.FirmwareMode.Release), FirmwareVersion.GetAsMaxVersion(0x07, CommonActors.FirmwareDeviceType.ControllerVer1, FirmwareVersion.FirmwareMode.Release)) },
                { CommonActors.FirmwareDeviceType.ControllerVer3, (FirmwareVersion.GetVersion(new(2021, 7, 17), 0x05, CommonActors.FirmwareDeviceType.ControllerVer3, FirmwareVersion.FirmwareMode.Release), FirmwareVersion.GetAsMaxVersion(0x07, CommonActors.FirmwareDeviceType.ControllerVer3, FirmwareVersion.FirmwareMode.Release)) },
                { CommonActors.FirmwareDeviceType.ControllerVer4, (FirmwareVersion.GetVersion(new(2019, 7, 15), 0x00, CommonActors.FirmwareDeviceType.ControllerVer4, FirmwareVersion.FirmwareMode.Release), FirmwareVersion.GetAsMaxVersion(0x00, CommonActors.FirmwareDeviceType.ControllerVer4, FirmwareVersion.FirmwareMode.Release)) },
                { CommonActors.FirmwareDeviceType.ControllerVer6, (FirmwareVersion.GetVersion(new(2022, 02, 11), 0x00, CommonActors.FirmwareDeviceType.ControllerVer6, FirmwareVersion.FirmwareMode.Release), FirmwareVersion.GetAsMaxVersion(0x00, CommonActors.FirmwareDeviceType.ControllerVer6, FirmwareVersion.FirmwareMode.Release)) },
                { CommonActors.FirmwareDeviceType.ControllerVer7, (FirmwareVersion.GetVersion(new(2020, 11, 11), 0x00, CommonActors.FirmwareDeviceType.ControllerVer7, FirmwareVersion.FirmwareMode.Release), FirmwareVersion.GetAsMaxVersion(0x00, CommonActors.FirmwareDeviceType.ControllerVer7, FirmwareVersion.FirmwareMode.Release)) }
            };

            /// <summary>
            /// Returns only the minimum version. Unlike MinFirmwareVersionFor, a device type
            /// missing from the table yields default(FirmwareVersion) rather than an UnknownMin
            /// value.
            /// </summary>
            public static FirmwareVersion FindVersionForPanel(CommonActors.FirmwareDeviceType devType) => firmwareVersion.Where(a => a.Key == devType).Select(a => a.Value.minVersion).FirstOrDefault();


            /// <summary>
            /// Falls back to FirmwareVersion.UnknownMin for device types not in the table, so
            /// callers always get a value for any type.
            /// </summary>
            public static FirmwareVersion MinFirmwareVersionFor(CommonActors.FirmwareDeviceType deviceType)
            {
                // The key check runs before the indexer, so an unlisted type never reaches the
                // indexer, which would throw KeyNotFoundException. For example, ControllerVer5
                // returns its own entry's minimum, while any type absent from the table returns
                // UnknownMin built for that type.
                if (firmwareVersion.Keys.Contains(deviceType))
                    return firmwareVersion[deviceType].minVersion;
                else
                    return FirmwareVersion.UnknownMin(deviceType);
            }

            /// <summary>
            /// Mirrors MinFirmwareVersionFor, falling back to FirmwareVersion.UnknownMax when the
            /// type has no entry.
            /// </summary>
            public static FirmwareVersion MaxFirmwareVersionFor(CommonActors.FirmwareDeviceType deviceType)
            {
                // The lookup is the same as in MinFirmwareVersionFor, so a type missing from the
                // table gets UnknownMin from one method and UnknownMax from the other, never a mix
                // of a table value and an unknown one.
                if (firmwareVersion.Keys.Contains(deviceType))
                    return firmwareVersion[deviceType].maxVersion;
                else
                    return FirmwareVersion.UnknownMax(deviceType);
            }
        }

        /// <summary>
        /// Sizes are in megabytes, so a check against a byte count must multiply first; if
        /// megabytes are taken as binary, 25 becomes 25 × 1024 × 1024 = 26,214,400 bytes.
        /// </summary>
        public static class ClientSideLimitations
        {
            public const int MaxMapSizeInMb = 5;
            public const int MaxUserProfileSizeInMb = 5;
            public const int MaxImportSizeInMb = 25;
        }

        /// <summary>
        /// Capacity limits that configuration must stay within before it is sent to a panel.
        /// </summary>
        public static class DeviceLimitations
        {
            public const uint MaxUserHolidayGroups = 50;
            /// <summary>
            /// Users may have 50 holiday groups but doors only 8, the same as
            /// IO8Limitations.MaxHolidayGroups and ElevatorV1Limitations.MaxFloorHolidayGroups.
            /// </summary>
            public const uint MaxDoorHolidayGroups = 8;
            /// <summary>
            /// Eight doors per door panel, one for each bit of DoorFlag.
            /// </summary>
            public const uint MaxDoorsInaDoorPanel = 8;
            /// <summary>
            /// 50 matches IO8Limitations.MaxHolidays and
            /// ElevatorV1Limitations.MaxDaysPerFloorHolidayGroup, but each is a separate literal.
            /// </summary>
            public const uint MaxHolidays = 50;
            /// <summary>
            /// Typed int while its neighbours are uint, so comparing it with a uint count promotes
            /// both to long, and assigning between them needs a cast.
            /// </summary>
            public const int MaxSiteCodes = 98;

            /// <summary>
            /// Both values are int; 50 equals MaxUserHolidayGroups and 255 equals the uint
            /// MaxUserTimeZones of the ODM and elevator classes.
            /// </summary>
            public static class Partition
            {
                public const int MaxHolidayGroups = 50;
                public const int MaxTimeZones = 255;
            }

            public static class PRSDoorModuleLimitatons
            {
                public const uint MaxInputs = 8;
                public const uint MaxOutputs = 8;
                public const uint MaxExpanders = 16;

                public const uint MaxInputsPerDoor = 4;
                public const uint MaxOutputsPerDoor = 4;

                /// <summary>
                /// 32 equals MaxRealDoors (8) times MaxInputsPerDoor (4); MaxDoorRelays uses
                /// MaxOutputsPerDoor in the same way.
                /// </summary>
                public const uint MaxDoorInputs = 32;
                public const uint MaxDoorRelays = 32;

                public const uint MaxReaders = 8;

                public const uint MaxRealDoors = 8;
                public const uint MaxUnmanagedDoors = 64;
                /// <summary>
                /// 72 equals MaxRealDoors (8) plus MaxUnmanagedDoors (64).
                /// </summary>
                public const uint MaxDoors = 72;

                /// <summary>
                /// 96 is written directly; it is not MaxInputs times MaxExpanders (8 × 16 = 128),
                /// and it does not follow MaxDoorInputs.
                /// </summary>
                public const uint MaxTotalInputs = 96;
                public const uint MaxTotalOutputs = 96;

                /// <summary>
                /// 128 actions is a separate literal, not tied to the door or input counts.
                /// </summary>
                public const uint MaxActions = 128;
            }

            /// <summary>
            /// With 4 readers at most and 2 per board, reaching the reader limit takes 4 / 2 = 2
            /// boards.
            /// </summary>
            public static class PRSElevatorModuleLimitatons
            {
                public const uint MaxIOModules = 8;

                public const uint MaxReaders = 4;
                public const uint MaxReadersPerBoard = 2;
            }

            /// <summary>
            /// Shares 8 inputs, 8 outputs and 16 expanders with the door module, but allows 16
            /// unmanaged doors against the door module's 64.
            /// </summary>
            public static class PRSIOModuleLimitatons
            {
                public const uint MaxInputs = 8;
                public const uint MaxOutputs = 8;
                public const uint MaxExpanders = 16;

                public const uint MaxUnmanagedDoors = 16;
            }

            public static class ElevatorV1Limitations
            {
                public const uint MaxElevators = 4;
                /// <summary>
                /// The 64 floors equal MaxFloorTimeZones and MaxOneTimeRunTimeZones, each written
                /// separately.
                /// </summary>
                public const uint MaxFloors = 64;
                public const uint MaxReaders = 2;

                public const uint MaxFloorTimeZones = 64;
                public const uint MaxFloorTimeZoneTimeSpans = 8;
                /// <summary>
                /// 15 equals 2 × MaxFloorTimeZoneTimeSpans − 1, and the holiday value 7 equals 2 ×
                /// 4 − 1.
                /// </summary>
                public const uint MaxFloorTimeZoneTimeSpanBoundries = 15;

                public const uint MaxFloorHolidayTimeZoneTimeSpans = 4;
                public const uint MaxFloorHolidayTimeZoneTimeSpanBoundries = 7;

                public const uint MaxFloorHolidayGroups = 8;
                public const uint MaxDaysPerFloorHolidayGroup = 50;

                public const uint MaxOneTimeRunTimeZones = 64;

                public const uint MaxExpanders = 8;
                /// <summary>
                /// 100000 users fits easily in a uint and matches ODMV1Limitations.MaxUsers.
                /// </summary>
                public const uint MaxUsers = 100000;

                public const uint MaxUserTimeZones = 255;
                public const uint MaxUserTimeZoneTimeSpans = 8;
                /// <summary>
                /// 17 equals 2 × MaxUserTimeZoneTimeSpans + 1, and the holiday value 9 equals 2 × 4
                /// + 1.
                /// </summary>
                public const uint MaxUserTimeZoneTimeSpanBoundries = 17;

                public const uint MaxUserHolidayTimeZoneTimeSpans = 4;
                public const uint MaxUserHolidayTimeZoneTimeSpanBoundries = 9;
            }

            /// <summary>
            /// Outputs allow 11 time-zone spans against 5 for inputs, and 64 output time zones
            /// against 16 for inputs; holiday spans are 5 on both sides.
            /// </summary>
            public static class IO8Limitations
            {
                public const uint MaxRelays = 8;
                public const uint MaxInputs = 8;
                public const uint MaxExpanders = 8;

                public const uint MaxInputHolidayTimeZoneTimeSpans = 5;
                public const uint MaxOutputHolidayTimeZoneTimeSpans = 5;

                public const uint MaxOutputTimeZoneTimeSpans = 11;
                public const uint MaxInputTimeZoneTimeSpans = 5;

                public const uint MaxHolidayGroups = 8;
                public const uint MaxHolidays = 50;

                public const uint MaxInputTimeZones = 16;
                public const uint MaxOutputTimeZones = 64;
            }

            /// <summary>
            /// Of the 2 readers, only 1 may have motion, and the 8 doors equal
            /// DeviceLimitations.MaxDoorsInaDoorPanel.
            /// </summary>
            public static class ODMV1Limitations
            {
                /// <summary>
                /// Allows 254 areas, one fewer than the 255 user time zones.
                /// </summary>
                public const uint MaxAreas = 254;
                public const uint MaxDoors = 8;
                public const uint MaxReaders = 2;
                public const uint MaxReadersWithMotion = 1;
                public const uint MaxUsers = 100000;

                public const uint MaxUserTimeZones = 255;
                public const uint MaxUserTimeZoneTimeSpans = 8;
                /// <summary>
                /// Same user time-zone shape as the elevator: 17 equals 2 × 8 + 1, and the holiday
                /// value 9 equals 2 × 4 + 1.
                /// </summary>
                public const uint MaxUserTimeZoneTimeSpanBoundries = 17;

                public const uint MaxUserHolidayTimeZoneTimeSpans = 4;
                public const uint MaxUserHolidayTimeZoneTimeSpanBoundries = 9;

                public const uint MaxDoorTimeZones = 8;
                public const uint MaxDoorTimeZoneTimeSpans = 40;
                /// <summary>
                /// 79 equals 2 × MaxDoorTimeZoneTimeSpans (40) − 1, and the holiday value 7 equals
                /// 2 × 4 − 1.
                /// </summary>
                public const uint MaxDoorTimeZoneTimeSpanBoundries = 79;

                public const uint MaxDoorHolidayTimeZoneTimeSpans = 4;
                public const uint MaxDoorHolidayTimeZoneTimeSpanBoundries = 7;

                /// <summary>
                /// At 32 one-time-run time zones per door, a full 8-door controller can hold 8 × 32
                /// = 256 in total.
                /// </summary>
                public const uint MaxOneTimeRunTimeZonesPerDoor = 32;

                /// <summary>
                /// At 16 inputs and 16 relays per door, these per-door limits are higher than the
                /// PRS door module's 4.
                /// </summary>
                public const uint MaxInputsPerDoor = 16;
                public const uint MaxRelaysPerDoor = 16;
            }
        }
    }
}

/*
 * Holds a bootloader version decoded from a 32-bit value. Its eight hex digits give a two-digit
 * year past 2000, a month and a day, then one byte split into device type and major version with a
 * testing flag. The ByteParser extensions read four bytes, least significant first, and pass the
 * number to SetValue, which formats it back as eight hex digits before parsing. The comparison
 * operators order versions by date and then by MajorVersion, ignoring Mode and TypeOfDevice. The
 * static helpers build FirmwareVersion values, not instances of this struct.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;

namespace ProtectorNet
{
    public struct BootLoaderVersion
    {
        public const int MaxMajorVersion = 7;
        
        public DateTime FirmwareDate;
        public BootLoaderType TypeOfDevice;
        public uint MajorVersion;
        public FirmwareVersion.FirmwareMode Mode;

        /// <summary>
        /// Uses DateTime.MaxValue as the date; the operators in this struct treat that date as the
        /// cue to compare MajorVersion alone.
        /// </summary>
        public static FirmwareVersion GetAsMaxVersion(uint majorVersion, CommonActors.FirmwareDeviceType type, FirmwareVersion.FirmwareMode mode)
        {
            return new FirmwareVersion()
            {
                FirmwareDate = DateTime.MaxValue,
                MajorVersion = majorVersion,
                Mode = mode,
                TypeOfDevice = type
            };
        }
        public static FirmwareVersion GetVersion(DateTime versionDate, uint majorVersion , CommonActors.FirmwareDeviceType type, FirmwareVersion.FirmwareMode mode)
        {                        
            // A date whose Kind is not Utc is rebuilt as UTC midnight of the same year, month and
            // day, which drops the time without converting it; a UTC date keeps its time.
            return new FirmwareVersion()
            {
                FirmwareDate = versionDate.Kind != DateTimeKind.Utc  ? new DateTime(versionDate.Year, versionDate.Month, versionDate.Day, 0,0,0, DateTimeKind.Utc) : versionDate,
                MajorVersion = majorVersion,
                Mode = mode,
                TypeOfDevice = type
            };
        }

        /// <summary>
        /// Returns a fixed early date with major version 0 and mode value 0; UnknownMax differs
        /// only in using a fixed late date.
        /// </summary>
        public static FirmwareVersion UnknownMin(CommonActors.FirmwareDeviceType type)
        {
            return new FirmwareVersion() {
              FirmwareDate = new DateTime(2000,1,1, 0,0,0, DateTimeKind.Utc),
              MajorVersion = 0,
              Mode = (FirmwareVersion.FirmwareMode)0,
              TypeOfDevice = type
            };
        }

        public static FirmwareVersion UnknownMax(CommonActors.FirmwareDeviceType type)
        {
            return new FirmwareVersion()
            {
                FirmwareDate = new DateTime(2099, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                MajorVersion = 0,
                Mode = (FirmwareVersion.FirmwareMode)0,
                TypeOfDevice = type
            };
        }

        /// <summary>
        /// Reads four bytes as a little-endian Int32 and hands its eight hex digits to the string
        /// overload.
        /// </summary>
        public void SetValue(byte[] data, int startIndex)
        {
            SetValue(BitConverter.ToInt32(data, startIndex).ToString("X8"));
        }
        public void SetValue(string version)
        {
            // A string that is not eight characters is read as a decimal number and rewritten as
            // eight hex digits; the int overload always supplies exactly eight, so only direct
            // string callers reach this branch.
            if (version.Length != 8)
                version =  Convert.ToUInt32(version).ToString("X8");
            // Digits 0 to 5 are parsed as decimal year, month and day, so a hex letter among them
            // throws FormatException, and an impossible month or day makes the DateTime
            // constructor throw.
            int year = 2000 + int.Parse(version.Substring(0, 2));
            int month = int.Parse(version.Substring(2, 2));
            int day = int.Parse(version.Substring(4, 2));

            FirmwareDate = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);

            ByteTools.Nibble nibble = new ByteTools.Nibble();
            // The last two digits are read as one hex byte, and its high value becomes
            // TypeOfDevice.
            nibble.values = byte.Parse(version.Substring(6,2), System.Globalization.NumberStyles.HexNumber);
            TypeOfDevice = (BootLoaderType)nibble.GetHighValue();

            var lowValue = nibble.GetLowValue();

            if (lowValue > MaxMajorVersion)
            {
                // The top bit marks a testing build and the lower three bits are the version,
                // e.g. low nibble 9 gives version 1 and mode Testing.
                MajorVersion = (uint)(lowValue - (MaxMajorVersion + 1));
                Mode = FirmwareVersion.FirmwareMode.Testing;
            }
            else
            {
                // Mode is not assigned on this path, so it keeps its earlier value, which is the
                // enum's zero value on a fresh struct.
                MajorVersion = (uint)(lowValue);
            }
        }

        public void SetValue(int version)
        {
            SetValue(version.ToString("X8"));
        }
                                           
        public override bool Equals(object obj)
        {
            if (!(obj is BootLoaderVersion version))
                return false;

            // Equality needs all four fields to match, while the operators below look only at date
            // and major version.
            return FirmwareDate == version.FirmwareDate
                && MajorVersion == version.MajorVersion
                && Mode == version.Mode
                && TypeOfDevice == version.TypeOfDevice;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// For example, the same date with majors 2 and 1 gives true, and a later date wins
        /// whatever the majors. When the date and major are equal, both this operator and the
        /// less-than operator return false.
        /// </summary>
        public static bool operator >(BootLoaderVersion left, BootLoaderVersion right)
        {
            if (left.FirmwareDate == DateTime.MaxValue || right.FirmwareDate == DateTime.MaxValue)
                return left.MajorVersion > right.MajorVersion;
            else if (left.FirmwareDate == right.FirmwareDate)
                return left.MajorVersion > right.MajorVersion;
            else
                return left.FirmwareDate > right.FirmwareDate;
        }

        public static bool operator <(BootLoaderVersion left, BootLoaderVersion right)
        {
            if (left.FirmwareDate == DateTime.MaxValue || right.FirmwareDate == DateTime.MaxValue)
                return left.MajorVersion < right.MajorVersion;
            else if (left.FirmwareDate == right.FirmwareDate)
                return left.MajorVersion < right.MajorVersion;
            else
                return left.FirmwareDate < right.FirmwareDate;
        }

        public override string ToString()
        {
            // Joins the type number, the date as yyyyMMdd, the major version and the mode number
            // with dots.
            return $"{(int)TypeOfDevice}.{FirmwareDate:yyyyMMdd}.{MajorVersion}.{(int)Mode}";

        }


    }
    public static class ByteParserExtensions
    {        
        public static BootLoaderVersion ReadBootLoaderVersion(this ByteTools.ByteParser parser)
        {                             
            int build=0;


            // Bytes arrive least significant first, e.g. 0x01, 0x02, 0x03, 0x04 give 0x04030201.
            for (int i = 0; i < 4; i++)
            {
                build |= parser.ReadByte() << (8 * i);
            }


            var bootLoaderVersion = new BootLoaderVersion();
            bootLoaderVersion.SetValue(build);
            return bootLoaderVersion;
        }

        public static ProtectorNet.Controllers.Gen1.Abstract.FirmwareVersion ReadFirmwareVersion(this ByteTools.ByteParser parser)
        {
            // Uses the same byte order as ReadBootLoaderVersion, but the number goes to
            // FirmwareVersion.SetValue as a uint.
            uint version = 0;

            
            for (int i = 0; i < 4; i++)
            {                               
                version |= (uint)(parser.ReadByte() << (8 * i));                
            }

            var firmwareVersion = new ProtectorNet.Controllers.Gen1.Abstract.FirmwareVersion();
            firmwareVersion.SetValue(version);
            return firmwareVersion;
        }

        /// <summary>
        /// Reads a DST date time given as month, day and hour bytes
        /// </summary>
        /// <param name="parser"></param>
        /// <returns></returns>
        public static DateTime ReadDSTDateTime(this ByteTools.ByteParser parser)
        {

            // The data carries no year, so the current UTC year is used.
            int year = DateTime.UtcNow.Year;
            
            int month = parser.ReadByte();
            int day = parser.ReadByte();
            int hour = parser.ReadByte();

            ByteTools.Nibble tempNibble = new ByteTools.Nibble();
            tempNibble.values = (byte)day;

            // The names are swapped: lowValue holds GetHighValue and highValue holds GetLowValue.
            var lowValue = tempNibble.GetHighValue();
            var highValue = tempNibble.GetLowValue();
                        
            // When the low value is a DayOfWeek number from 0 to 6, FindNextOccurenceOf produces
            // the result, starting at the first of the month at the given hour and using the high
            // value cast to DateInterval. Any other low value makes the day byte itself the day of
            // the month.
            if(Enum.IsDefined(typeof(DayOfWeek), highValue))
                return ProtectorNet.Data.Helpers.DateHelpers.FindNextOccurenceOf(new DateTime(year, month, 1, hour,0,0, DateTimeKind.Unspecified), (DayOfWeek)highValue, (Data.Helpers.DateInterval)lowValue);
            else
                return new DateTime(year, month, day, hour, 0, 0, DateTimeKind.Unspecified);
        }
    }
}

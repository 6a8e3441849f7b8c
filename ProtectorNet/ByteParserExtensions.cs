/*
 * Reads version and daylight-saving rule fields from a ByteParser. Both version readers take four
 * bytes least significant first, so bytes 71 15 03 21 give 0x21031571, before passing that value
 * to SetValue.
 */
using System;
using ProtectorNet;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Data.Helpers;
using ProtectorNet.UDPFirmwareUpdater;

namespace ProtectorNet {
    public static class ByteParserExtensions
    {
        public static BootLoaderVersion ReadBootLoaderVersion(this ByteParser parser)
        {
            int data = 0;
            for (int i = 0; i < 4; i++)
            {
                data |= (parser.ReadByte() <<(8 * i));
            }

            BootLoaderVersion v = new BootLoaderVersion();
            v.SetValue(data);

            return v;
        }

        public static FirmwareVersion ReadFirmwareVersion(this ByteParser parser) {
            uint data = 0;
            for (int i = 0; i < 4; i++) {
                data |= (uint)(parser.ReadByte() << (8 * i));
            }

            FirmwareVersion v = default(FirmwareVersion);
            v.SetValue(data);

            return v;
        }

        public static DateTime ReadDSTDateTime(this ByteParser parser)
        {
            // The year always comes from the current UTC clock, since the record holds only a
            // month, a packed day byte and an hour.
            var year = DateTime.UtcNow.Year;
            var month = parser.ReadByte();

            var data = parser.ReadByte();
            var hour = parser.ReadByte();

            Nibble val = default(Nibble);
            val.values = data;
            var interval = val.GetHighValue();
            var dow = val.GetLowValue();
            // A low nibble of 0 to 6 is a day of week and, with the high nibble as interval, goes
            // to FindNextOccurenceOf starting from the first of the month. Any other low nibble
            // makes the whole byte the day of month, e.g. 0x1F gives day 31.
            if(Enum.IsDefined(typeof(DayOfWeek), dow))
                return ProtectorNet.Data.Helpers.DateHelpers.FindNextOccurenceOf(new DateTime(year, month, 1, hour, 0, 0), (DayOfWeek) dow, (DateInterval) interval);
            
            var dom = data;

            return new DateTime(year, month, dom, hour, 0, 0);
        }
    }
}

/*
 * Serializes the first row of an ODM panel configuration into the fixed byte image `TableRawByte`,
 * then slices that image into table packets. `PopulateDataArray` fills blank network fields with
 * defaults, reads the tenant's licensed card formats, and writes a packed header. It then jumps to
 * fixed offsets for the AES key, names, server host, card-format bytes and wifi passphrase.
 * Afterwards it records sector counts and the last bank/sector. `GetTablePackets` relies on those
 * counts, so it must run after `PopulateDataArray`. Each sector with data becomes one packet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Data.Helpers;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.Utilities;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ProtectorNet.ByteTable
{
    public class ODMPanelConfigTableFormatter : OneBankTableFormatter<ODMPanelConfigTable, ODMPanelConfigTableCollection>
    {
        #region Constructors

        public const string IPV4AddressExpression = @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";

        private readonly TCPServerConfiguration _tcpConfig;
        private readonly ILicenseManager _licenseManager;
        private readonly ILicenseDirector _licenseDirector;
        /// <summary>
        /// `timeProvider` and `licenseManager` are accepted, but only `licenseDirector` and
        /// `tcpConfig` are read by the methods here.
        /// </summary>
        public ODMPanelConfigTableFormatter(
            ITimeProvider timeProvider, 
            ILicenseManager licenseManager,
            ILicenseDirector licenseDirector,
            TCPServerConfiguration tcpConfig,
            uint panelId) : base(panelId)
        {
            _licenseManager = licenseManager;
            _tcpConfig = tcpConfig;
            _licenseDirector= licenseDirector;
        }

        #endregion

        /// <summary>
        /// The whole table lives in this one bank; `GetTablePackets` starts walking here and
        /// `LastBankNumber` is set to it.
        /// </summary>
        public override int StartBank
        {
            get { return 116; }
        }

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ODMPanelConfigTableCollection data)
        {
            // Only the first row is serialized; any further rows are ignored, and an empty
            // collection throws.
            ODMPanelConfigTable panelConfig = data.FirstOrDefault();

            if (panelConfig == null)
                throw new InvalidOperationException("Panel Configuration Contains No Data");

            // Blank network fields are replaced on the caller's object itself, so the regex and
            // `WriteIP` calls below always get a string. A blank `ServerAddress` becomes an IP
            // literal and therefore selects IP mode.
            if (string.IsNullOrEmpty(panelConfig.PanelIpAddress))
                panelConfig.PanelIpAddress = "0.0.0.0";

            if (string.IsNullOrEmpty(panelConfig.PanelSubnetMask))
                panelConfig.PanelSubnetMask = "255.255.255.0";

            if (string.IsNullOrEmpty(panelConfig.GatewayIpAddress))
                panelConfig.GatewayIpAddress = "0.0.0.0";

            if (string.IsNullOrEmpty(panelConfig.DnsIpAddress))
                panelConfig.DnsIpAddress = "8.8.8.8";

            if (string.IsNullOrEmpty(panelConfig.ServerAddress))
                panelConfig.ServerAddress = "0.0.0.0";

            var cardFormat = PanelAllowedCardFormats.None;

            // Any failure here, including a faulted task (rethrown by `Wait` as
            // `AggregateException`) or a null license, is swallowed. The card format then stays
            // `None`.
            try
            {
                // Get the licensed formats from the tenant
                Task<ILicenseInfo> t = _licenseDirector.GetLicense(tenantId, customer, false);
                t.Wait();

                ILicenseInfo licenseInfo = t.Result;

                cardFormat = licenseInfo.CardFormatsSupported;
            }
            catch
            {
                // Do nothing, defaulting to the value above
            }

            var connectionMode = Regex.Match(panelConfig.ServerAddress, "^" + IPV4AddressExpression + "$").Success
                                         ? ServerConnectWithMode.UsingIPAddress
                                         : ServerConnectWithMode.UsingDNSName;

            // The stream wraps the existing `TableRawByte` array, so writes land directly in it.
            // The stream cannot grow past the array's length.
            using (var data2 = new MemoryStream(TableRawByte))
            {
                ByteWriter.WriteTo(data2, true, writer =>
                {
                    var timeZoneInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(panelConfig.TimeZone);
                    // Offset in half hours, from the zone's base offset without summer time: UTC-5
                    // gives -10, UTC+5:30 gives 11.
                    var utcOffset = (int)(timeZoneInfo.BaseUtcOffset
                                               .TotalHours * 2);

                    Tuple<DateTime, DateTime> daylightTransitions = DaylightSavings.GetDaylightSavingsTransition(panelConfig.TimeZone);

                    // The packed header runs from offset 0. A `ListenPort` above 32767 still keeps
                    // its 16 bits through the short cast; for example, 50000 is written as -15536.
                    // When `PanelConnectionMode` is 1, fixed addresses replace the configured
                    // panel IP here and the subnet, gateway and DNS values further down.
                    writer.WriteInt(panelConfig.PanelId)
                          .WriteIP(panelConfig.PanelConnectionMode == 1 ? "1.1.1.1" : panelConfig.PanelIpAddress)
                          .WriteIP(connectionMode == ServerConnectWithMode.UsingIPAddress ? panelConfig.ServerAddress : "0.0.0.0")
                          .WriteShort((short)_tcpConfig.ListenPort)
                          .WriteShort((short)panelConfig.PanelPassword)
                          .WriteByte(panelConfig.PanelConnectionMode)
                          .WriteByte(panelConfig.RunMode)
                          .WriteByte((byte)connectionMode)
                          .WritePadding(1, 0)
                          .WriteByte((byte)cardFormat)
                          .WriteByte(panelConfig.LCDBackLightMode)
                          .WriteByte((byte)panelConfig.LCDBackLightDuty)
                          .WriteByte((byte)panelConfig.LCDBackLightOnTime)
                          .WriteBool(panelConfig.TamperSensorEnabled)
                          .WriteByte((byte)panelConfig.TamperSensorThreshhold)
                          .WriteShort((short)utcOffset)
                          .WriteBool(timeZoneInfo.SupportsDaylightSavingTime);

                    // Each transition is written as three bytes: month, a `Nibble` pairing day of
                    // week with week in month, and hour. A week number above 4 is written as 0.
                    // For example, a transition on the 2nd Sunday of March at 02:00 gives 3, (0,
                    // 2), 2. Zones without daylight saving, or with no transitions found, get the
                    // fixed six bytes instead.
                    if(timeZoneInfo.SupportsDaylightSavingTime && daylightTransitions != null)
                        writer.WriteBytes
                            (
                                new byte[]
                                {
                                    (byte)daylightTransitions.Item1.Month,
                                    new Nibble((int)daylightTransitions.Item1.DayOfWeek, daylightTransitions.Item1.GetWeekInMonth() > 4 ? 0 : daylightTransitions.Item1.GetWeekInMonth()).values,
                                    (byte)daylightTransitions.Item1.Hour,
                                    (byte)daylightTransitions.Item2.Month,
                                    new Nibble((int)daylightTransitions.Item2.DayOfWeek, daylightTransitions.Item2.GetWeekInMonth() > 4 ? 0 : daylightTransitions.Item2.GetWeekInMonth()).values,
                                    (byte)daylightTransitions.Item2.Hour
                                }
                            );
                    else
                        writer.WriteBytes(new byte[] { 0x01, 0x01, 0x01, 0x01, 0x01, 0x0C });

                    // `GetPanelFlags` and `GetPanelFlags2` each contribute a single flag byte
                    // here.
                    writer.WriteByte((byte)panelConfig.AesFlag)
                          .WriteBool(panelConfig.IntegratedMotionEnabled)
                          .WriteByte((byte)panelConfig.MotionTotalSampling)
                          .WriteByte((byte)panelConfig.MotionOnDetections)
                          .WriteByte((byte)panelConfig.MotionOffDetections)
                          .WriteByte((byte)panelConfig.MotionMinimumHoldTime)
                          .WriteByte((byte)panelConfig.ForcedOpenBuzzerAdditionalTime)
                          .WriteByte((byte)panelConfig.ForcedOpenBlockingTimeAfterDoorClosed)
                          .WriteByte((byte)GetPanelFlags(panelConfig))
                          .WriteIP(panelConfig.PanelConnectionMode == 1 ? "255.255.255.0" : panelConfig.PanelSubnetMask)
                          .WriteIP(panelConfig.PanelConnectionMode == 1 ? "0.0.0.0" : panelConfig.GatewayIpAddress)
                          .WriteIP(panelConfig.PanelConnectionMode == 1 ? "8.8.8.8" : panelConfig.DnsIpAddress)
                          .WriteByte(panelConfig.HTTPServerMode)
                          .WriteByte(0) // Reserved
                          .WriteByte(0) // Reserved
                          .WriteByte(0) // Reserved
                          .WriteByte(0) // Reserved
                          .WriteByte((byte)GetPanelFlags2(panelConfig))
                          .WriteByte(0x00).WriteByte(0x00); // Skip over wiFi stuff

                    // Fixed-offset fields start at 64. `MoveToPos` positions each field regardless
                    // of how many bytes the header chain above actually wrote.
                    writer.MoveToPos(64);
                    // With AES off, the 32-byte key slot is filled entirely with 0xFF.
                    if (panelConfig.AesFlag == AESMode.None)
                        writer.WriteString("",32, (byte)0xFF);
                    else
                    {
                        // With AES on but no stored key, a fresh GUID in "N" format is used. Its
                        // 32 hex characters exactly fill the slot, so each call without a key
                        // produces a different key.
                        if(string.IsNullOrEmpty(panelConfig.AesKey))
                            writer.WriteString(Guid.NewGuid().ToString("N"), 32, (byte)0x00);
                        else
                            writer.WriteString(panelConfig.AesKey); 
                    }

                    // Write in area name at offset 96
                    writer.MoveToPos(96);
                    writer.WriteString(panelConfig.AreaName, 32, (byte)0x00);

                    // Write in Panel Name 
                    writer.MoveToPos(128);
                    writer.WriteString(panelConfig.PanelName, 32, (byte)0x00);

                    // Write in server address 
                    writer.MoveToPos(160);
                    writer.WriteString(connectionMode == ServerConnectWithMode.UsingIPAddress ? string.Empty : panelConfig.ServerAddress, 64, (byte)0x00);

                    writer.MoveToPos(224);
                    // Three bytes carry paired card-format selections; the five reserved bytes
                    // keep the block at 8 bytes, ending at 232.
                    writer.WriteByte(GetCardFormat32_26(panelConfig), "cardFormat32_26")
                          .WriteByte(GetCardFormat36_34(panelConfig), "cardFormat36_34")
                          .WriteByte(GetCardFormat40_37(panelConfig), "cardFormat40_37")
                          .WriteByte(0, "cardFormatReserved1")
                          .WriteByte(0, "cardFormatReserved2")
                          .WriteByte(0, "cardFormatReserved3")
                          .WriteByte(0, "cardFormatReserved4")
                          .WriteByte(0, "cardFormatReserved5");

                    // Write wifi passphrase at the very end
                    writer.MoveToPos(256);
                    // An empty passphrase is passed as null; otherwise the stored value goes
                    // through `AsDecrypted` before being written into a 63-byte zero-padded slot.
                    var passphrase = string.IsNullOrEmpty(panelConfig.WifiPassphrase)
                        ? null
                        : panelConfig.WifiPassphrase.AsDecrypted();
                    writer.WriteString(passphrase, 63, 0);
                }, $"ODM_PanelConfig_{PanelId}");
            }

            // The per-sector word counts computed here feed `MakeBridgeBetweenSectors`, and its
            // result becomes the valid-sector count used by `GetTablePackets`.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;

            // The last sector index is the count minus one; for example, 2 valid sectors give 1. A
            // zero count leaves it at 0.
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        /// <summary>
        /// The 26-bit and 32-bit selections share one byte via `Nibble`; the other two helpers pair
        /// 34/36-bit and 37-bit with 0 the same way.
        /// </summary>
        private byte GetCardFormat32_26(ODMPanelConfigTable panelConfig)
        {
            Nibble n = default(Nibble);
            n.SetValue((int) panelConfig.CardFormat26Bit, (int) panelConfig.CardFormat32Bit);
            return n.values;
        }

        private byte GetCardFormat36_34(ODMPanelConfigTable panelConfig)
        {
            Nibble n = default(Nibble);
            n.SetValue((int)panelConfig.CardFormat34Bit, (int)panelConfig.CardFormat36Bit);
            return n.values;
        }

        private byte GetCardFormat40_37(ODMPanelConfigTable panelConfig)
        {
            Nibble n = default(Nibble);
            n.SetValue((int) panelConfig.CardFormat37Bit, 0);
            return n.values;
        }

        /// <summary>
        /// The walk starts at `StartBank`, sector 0, and follows `GetTheNextBankSector` until it
        /// returns null. Sectors with zero valid words are skipped, but `packetNumber` still
        /// advances, so packet numbers can have gaps.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bankNumber = (byte)StartBank;
            byte sectorNumber = 0;
            List<TablePacket> tablePacketList = new List<TablePacket>();
            Tuple<byte, byte> tuple = null;
            uint packetNumber = 1;
            do
            {
                if (tuple != null)
                {
                    bankNumber = tuple.Item1;
                    sectorNumber = tuple.Item2;
                }
                if (NumOfValidWordsInSector[(int)sectorNumber] != 0)
                {
                    TablePacket tablePacket = new TablePacket((uint)PanelId, ServerPacketType.PacketTable, PanelPacketType.PacketTableAck, PanelPacketType.PacketTableNack, packetNumber);
                    // The header is four bytes: bank, sector, valid sector count, and word count
                    // for this sector.
                    byte[] array = new byte[] { bankNumber, (byte)sectorNumber, NumOfValidSectorsInBank, NumOfValidWordsInSector[(int)sectorNumber] };
                    tablePacket.InitPayloadBuffer(array.Length, (int)NumOfValidWordsInSector[(int)sectorNumber] * 2);
                    byte[] array2 = new byte[NumOfValidWordsInSector[(int)sectorNumber] * 2];
                    // Each sector occupies 256 bytes of the image, so sector 1's payload is copied
                    // from offset 256. The bank number plays no part in the offset.
                    for (int i = 0; i < array2.Length; i++)
                        array2[i] = TableRawByte[(int)(sectorNumber << 8) + i];

                    tablePacket.SetPayloadHeader(array);
                    tablePacket.SetPayload(array2);
                    tablePacket.SetPacketIdentifiers(packetNumber, bankNumber, sectorNumber);
                    tablePacketList.Add(tablePacket);
                }
                Tuple<byte, byte> tuple2 = GetTheNextBankSector(bankNumber, sectorNumber);
                // This stops the loop with an exception if the next position equals the current
                // one, instead of looping on the same sector forever.
                if (tuple2 != null && tuple != null && tuple2.Item1 == tuple.Item1 && tuple2.Item2 == tuple.Item2)
                {
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                }
                tuple = tuple2;
                packetNumber += 1U;
            } while (tuple != null);
            return tablePacketList;
        }

        public uint IPAddressToInt(string ipAddress)
        {
            var dotEndSplitted = ipAddress.Split('.');

            var res = (uint)byte.Parse(dotEndSplitted[ 3 ]) << 24;
            res |= (uint)byte.Parse(dotEndSplitted[ 2 ]) << 16;
            res |= (uint)byte.Parse(dotEndSplitted[ 1 ]) << 8;
            res |= byte.Parse(dotEndSplitted[ 0 ]);

            return res;
        }

        private enum BitFieldValues : byte
        {
            HIDDEN_SSID = 1,
            NO_POWER_SAVING = 2,
        }

        private enum PanelFlags : byte
        {
            RESET_APB_MIDNIGHT = 1,
            Vertex36BitFormat = 2, 
            Honeywell37BitFormat = 4,
            Fairway37BitFormat = 8,  
            Indala37BitFormat = 16,
            CSN32BitFormat = 64,
            CSN32BitType2Format = 128,
        }

        private enum PanelFlags2 : byte
        {
            ENABLE_USER_DISABLE_FEATURE = 1 << 0,
            HID34BITC10001Format = 1 << 1,
            HID34Bit0009PFormat = 1 << 2,
            /// <summary>
            /// This is the two HID bits combined, so telling it apart needs a test of both bits
            /// together.
            /// </summary>
            HoneywellFS42Format = 1 << 1 | 1 << 2,
            HELD_OPEN_EXTBUZZER_DRIVE_MODE = 1 << 3,
            IGNORE_SITE_CODE = 1 << 4,
            SiteCode0To60000 = 1 << 6,
            ExtendedCardFormats = 1 << 7
        }

        private PanelFlags GetPanelFlags(ODMPanelConfigTable panelConfig)
        {
            PanelFlags flags = 0;

            return flags;
        }

        /// <summary>
        /// `ENABLE_USER_DISABLE_FEATURE` and `ExtendedCardFormats` are always set. For example,
        /// with only `IgnoreSiteCode` true the byte is 1|16|128 = 145.
        /// </summary>
        private PanelFlags2 GetPanelFlags2(ODMPanelConfigTable panelConfig)
        {
            PanelFlags2 flag = 0;

            flag |= PanelFlags2.ENABLE_USER_DISABLE_FEATURE;

            if(panelConfig.IgnoreSiteCode)
                flag |= PanelFlags2.IGNORE_SITE_CODE;

            if (panelConfig.ContinuousHeldOpenBuzzer)
                flag |= PanelFlags2.HELD_OPEN_EXTBUZZER_DRIVE_MODE;

            if (panelConfig.RemapSiteCode0)
                flag |= PanelFlags2.SiteCode0To60000;

            // For now, the panel will simply always allow the extended card formats
            flag |= PanelFlags2.ExtendedCardFormats;

            return flag;
        }
    }
}

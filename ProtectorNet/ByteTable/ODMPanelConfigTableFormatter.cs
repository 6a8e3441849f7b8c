/*
 * Fills the single-bank panel configuration table in TableRawByte from the first
 * ODMPanelConfigTable entry, then cuts that buffer into per-sector packets. PrepareAsync should
 * run first, because PopulateDataArray writes the licensed card formats it caches.
 * PopulateDataArray defaults missing addresses and decides static-IP versus name-based server
 * connection. It writes each field at fixed byte offsets and then records the valid sector counts
 * from the filled buffer. GetTablePackets reads those counts back and walks the sectors to build
 * the packets, so it must run after PopulateDataArray.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ProtectorNet.ByteTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Owns one table in bank StartBank; the shared state between population and packet building is
    /// TableRawByte plus the sector and word counts set by the base helpers.
    /// </summary>
    public class ODMPanelConfigTableFormatter : OneBankTableFormatter<ODMPanelConfigTable, ODMPanelConfigTableCollection>
    {
        /// <summary>
        /// Matches a dotted quad with each octet 0-255 between word boundaries; the caller anchors
        /// it, so only an address that is such a quad as a whole matches.
        /// </summary>
        public const string IPV4AddressExpression = @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";

        [Flags]
        private enum BitFieldValues : byte
        {
            HIDDEN_SSID = 1,
            NO_POWER_SAVING = 2,
        }

        /// <summary>
        /// Bit layout of the byte written as panelFlags; GetPanelFlags sets only HTTPServerEnabled
        /// (0x08) and HeldOpenExtBuzzerDriveMode (0x10).
        /// </summary>
        [Flags]
        private enum PanelFlags : byte
        {
            ReservedBit1 = 0x01,
            ReservedBit2 = 0x02,
            ReservedBit3 = 0x04,
            HTTPServerEnabled = 0x08,
            HeldOpenExtBuzzerDriveMode = 0x10,
            DisableInternalbuzzer = 0x20,   // Used in Email or NCE application only
            TempUserEventFlag = 0x40,
            APBResetToOutside = 0x80
        }

        /// <summary>
        /// Bit layout of the byte written as PanelFlags2; bits 0 and 1 together hold a two-bit
        /// auto-reboot hold-off code that only has meaning when AutoRebootEnable is set.
        /// </summary>
        [Flags]
        private enum PanelFlags2 : byte
        {
            AutoRebootHoldOffTime0 = (1 << 0),
            AutoRebootHoldOffTime1 = (1 << 1),
            AutoRebootEnable = (1 << 2),
            DisableWorkedDayReport = (1 << 3),
            DisableSubBoardWorkedDayReport = (1 << 4),
            DisableSubBoardDeviceIDReport = (1 << 5),
            SamePinsInUserTempTable = (1 << 6)
        }

        private readonly ITimeProvider _timeProvider;
        private readonly TCPServerConfiguration _tcpConfig;
        private readonly ILicenseManager _licenseManager;
        private readonly ILicenseDirector _licenseDirector;
        /// <summary>
        /// Stays None until PrepareAsync manages to read a license, so a table built without it
        /// advertises no licensed formats.
        /// </summary>
        private PanelAllowedCardFormats _licensedCardFormats = PanelAllowedCardFormats.CyvonixOnly;

        public ODMPanelConfigTableFormatter(ITimeProvider timeProvider,
            ILicenseManager licenseManager, ILicenseDirector licenseDirector,
            TCPServerConfiguration tcpConfig,
            uint panelId) : base(panelId)
        {
            _timeProvider = timeProvider;
            _licenseManager = licenseManager;
            _tcpConfig = tcpConfig;
            _licenseDirector = licenseDirector;
        }

        public override int StartBank
        {
            // Used both as the bank byte in every packet header and as LastBankNumber.
            get { return 116; }
        }

        /// <summary>
        /// Any failure, including a missing license, is swallowed and leaves _licensedCardFormats
        /// unchanged rather than failing table preparation.
        /// </summary>
        public override async Task PrepareAsync(Guid tenantId, Customer customer)
        {
            try
            {
                var license = await _licenseDirector.GetLicense(tenantId, customer, false);
                _licensedCardFormats = license.CardFormatsSupported;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only the first entry of the collection is used; missing addresses are defaulted by
        /// assigning to that entry, so the caller's object is changed as well.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ODMPanelConfigTableCollection data)
        {
            var panelConfig = data.FirstOrDefault();
            if (panelConfig == null)
                throw new InvalidOperationException("Panel Configuration Contains No Data");

            if (String.IsNullOrEmpty(panelConfig.PanelIpAddress))
                panelConfig.PanelIpAddress = "0.0.0.0";

            if (String.IsNullOrEmpty(panelConfig.PanelSubnetMask))
                panelConfig.PanelSubnetMask = "255.255.255.0";

            if (String.IsNullOrEmpty(panelConfig.GatewayIpAddress))
                panelConfig.GatewayIpAddress = "0.0.0.0";

            if (String.IsNullOrEmpty(panelConfig.DnsIpAddress))
                panelConfig.DnsIpAddress = "8.8.8.8";

            if (String.IsNullOrEmpty(panelConfig.ServerAddress))
                panelConfig.ServerAddress = "0.0.0.0";

            // Read from the field now so the value cached by PrepareAsync is the one written to
            // cardFormats.
            var cardFormat = _licensedCardFormats;
            // A server address that is a dotted quad is sent as an IP; anything else, such as a
            // host name, is sent as a DNS name at offset 160 and the IP field is zeroed.
            var connectionMode = Regex.Match(panelConfig.ServerAddress, "^" + IPV4AddressExpression + "$").Success
                    ? ServerConnectWithMode.IPAddress
                    : ServerConnectWithMode.HostName;
            // The stream wraps TableRawByte itself, so every write and MoveToPos lands directly in
            // the table buffer at that byte offset.
            using (var stream = new MemoryStream(TableRawByte))
            {
                ByteWriter.WriteTo(stream, true, writer =>
                {
                    var timeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(panelConfig.TimeZone);
                    var timeSettings = DaylightSavings.GetPanelTimeSettings(timeZone, _timeProvider.UtcNow());
                    // The offset is stored in half-hour units so fractional zones fit in a short,
                    // e.g. UTC-5 gives -10 and UTC+5:30 gives 11.
                    var timeZoneOffset = (int)(timeSettings.StandardOffset.TotalHours * 2);
                    var daylightSavingsTransition = timeSettings.DaylightSavingsTransition;

                    writer.WriteInt((int)panelConfig.PanelId, "panelID")
                        .WriteIP(panelConfig.PanelConnectionMode == 1 ? "1.1.1.1" :
                            panelConfig.PanelIpAddress, "panelIP")
                        .WriteIP(connectionMode == ServerConnectWithMode.IPAddress ? panelConfig.ServerAddress : "0.0.0.0", "panelTCPServerIP")
                        .WriteShort(_tcpConfig.OverridePort > 0 ? _tcpConfig.OverridePort : (int)_tcpConfig.ListenPort, "panelTCPServerIPPort")
                        .WriteShort((int)panelConfig.PanelPassword, "pPassword")
                        .WriteByte(panelConfig.PanelConnectionMode, "pConnectionMode")
                        .WriteByte(panelConfig.RunMode, "runMode")
                        .WriteByte((byte)connectionMode, "cnMode")
                        .WritePadding(1, 0, "resv1") //Reserved 1
                        .WriteByte((byte)cardFormat, "cardFormats")
                        .WriteByte(panelConfig.LCDBackLightMode, "lcdBLMode")
                        .WriteByte(panelConfig.LCDBackLightDuty, "lcdBLDuty")
                        .WriteByte(panelConfig.LCDBackLightOnTime, "lcdBLOnTime")
                        .WriteByte((byte)(panelConfig.TamperSensorEnabled ? 0x01 : 0x00), "tamperEnable")
                        .WriteByte(panelConfig.TamperSensorThreshhold, "tamperThreshold")
                        .WriteShort(timeZoneOffset, "tZone")
                        .WriteByte((byte)(daylightSavingsTransition != null ? 0x01 : 0x00), "dayLightEnable");

                    // Six bytes follow: month, packed day and hour, first for the start
                    // transition, then for the end.
                    if (daylightSavingsTransition != null)
                    {
                        var start = daylightSavingsTransition.Item1;
                        var end = daylightSavingsTransition.Item2;
                        writer.WriteBytes(new byte[]
                        {
                            (byte)start.Month,
                            GetDaylightSavingsDay(start),
                            (byte)start.Hour,
                            (byte)end.Month,
                            GetDaylightSavingsDay(end),
                            (byte)end.Hour
                        }, "dls");
                    }
                    else
                    {
                        // With no daylight saving the six bytes still have to be written so the
                        // following fields stay at their offsets; dayLightEnable 0 marks them as
                        // unused.
                        writer.WriteBytes(new byte[] { 1, 1, 1, 1, 1, 12 }, "dls");
                    }

                    // The second half of the header runs up to offset 64; the last-sector bytes
                    // and the notify, access point, LCD and doorbell bytes are always fixed values
                    // here.
                    writer.WriteByte((byte)panelConfig.AesFlag, "aesFlag")
                        .WriteByte((byte)(panelConfig.IntegratedMotionEnabled ? 0x01 : 0x00), "integratedMotionEnable")
                        .WriteByte(panelConfig.MotionTotalSampling, "motionTotalSampling")
                        .WriteByte(panelConfig.MotionOnDetections, "motionOnDetections")
                        .WriteByte(panelConfig.MotionOffDetections, "motionOffDetections")
                        .WriteByte(panelConfig.MotionMinimumHoldTime, "motionMinimumHoldTime")
                        .WriteByte(panelConfig.ForcedOpenBuzzerAdditionalTime, "forcedOpenBuzzerAdditionalTime")
                        .WriteByte(panelConfig.ForcedOpenBlockingTimeAfterDoorClosed, "foBlockingTimeAfterDoorClosed")
                        .WriteByte((byte)GetPanelFlags(panelConfig), "panelFlags")
                        .WriteIP(panelConfig.PanelConnectionMode == 1 ? "255.255.255.0" :
                            panelConfig.PanelSubnetMask, "subnetmask")
                        .WriteIP(panelConfig.PanelConnectionMode == 1 ? "0.0.0.0" : panelConfig.GatewayIpAddress, "gatewayip")
                        .WriteIP(panelConfig.PanelConnectionMode == 1 ? "8.8.8.8" : panelConfig.DnsIpAddress, "dnsip")
                        .WriteByte(0xFF, "fPanelLastBankSectorNumber")
                        .WriteByte(0x00, "fPanelLastSehterWordNumber")
                        .WriteByte(0x00, "fPanelLastSehterByteNumber")
                        .WriteByte(0x00, "eventWebAdminSoundNotify")
                        .WriteByte(0x00, "WirelessAccessPointConfig")
                        .WriteByte((byte)GetPanelFlags2(panelConfig), "PanelFlags2")
                        .WriteByte(0, "LcdFlags")
                        .WriteByte(0, "DoorbellFlags")
                        .MoveToPos(64);


                    // Outside AES mode the 32-byte key field is filled with 0xFF. In AES mode with
                    // no stored key, a GUID in "N" format supplies exactly 32 hex characters; a
                    // new one is made on each call while AesKey stays empty.
                    if (panelConfig.AesFlag != AESMode.Enabled256Bit)
                    {
                        writer.WriteString("", 32, 0xFF, "aesKey");
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(panelConfig.AesKey))
                            //Generate AES Key
                            writer.WriteString(Guid.NewGuid().ToString("N"), 32, 0x00, "aesKey");
                        else
                            writer.WriteString(panelConfig.AesKey, panelConfig.AesKey.Length, 0x00, "aesKey");
                    }

                    // Strings go into fixed slots zero-padded to their width: area name at 96 and
                    // panel name at 128, each 32 bytes, and the server DNS name at 160 with 64
                    // bytes. The DNS slot is left empty when the server is reached by IP.
                    writer.
                        MoveToPos(96).
                        WriteString(panelConfig.AreaName ?? string.Empty, 32, 0x00, "areaName").
                        MoveToPos(128).
                        WriteString(panelConfig.PanelName ?? string.Empty, 32, 0x00, "panelName").
                        MoveToPos(160).
                        WriteString((connectionMode == ServerConnectWithMode.IPAddress ? string.Empty : panelConfig.ServerAddress) ?? string.Empty, 64, 0x00, "panelServerDNS");

                    // From offset 224 each card format byte packs two per-length settings into its
                    // nibbles. The custom format bytes follow, then a fixed trailer at 252-255
                    // ending with database version 222.
                    writer.
                        MoveToPos(224);
                        //Supported Card Formats
                        writer.WriteByte(GetCardFormat32_26(panelConfig), "cardFormat32_26")
                        .WriteByte(GetCardFormat36_34(panelConfig), "cardFormat36_34")
                        .WriteByte(GetCardFormat40_37(panelConfig), "cardFormat40_37")
                        .WriteByte(0, "cardFormatReserved1")
                        .WriteByte(GetCardFormat56_50(panelConfig), "cardFormat56_50")
                        .WriteByte(0, "cardFormatReserved3")
                        .WriteByte(0, "cardFormatReserved4")
                        .WriteByte(0, "cardFormatReserved5")
                        .WriteByte(panelConfig.NumOfBits, "customCardNumOfBits")
                        .WriteByte(panelConfig.SiteCodeStart, "customCardSiteCodeStartBit")
                        .WriteByte(panelConfig.SiteCodeLength, "customCardSiteCodeNumOfBits")
                        .WriteByte(panelConfig.CardNumberStart, "customCardCardNumberStartBit")
                        .WriteByte(panelConfig.CardNumberLength, "customCardCardNumberNumOfBits")
                        .WriteByte(panelConfig.FixedSiteCode, "customCardFixedSiteCode").MoveToPos(252)
                        .WriteByte(0xff, "Reserved1")
                        .WriteByte(0xff, "Reserved2")
                        .WriteByte(0xff, "Reserved3")
                        .WriteByte(222, "Database Version");
                }, $"ODM_PanelConfig_{PanelId}");
            }

            // The valid sector count is recomputed from the filled buffer and then adjusted by
            // MakeBridgeBetweenSectors; GetTablePackets relies on both counts.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0x00;

            // With zero valid sectors the last sector stays 0 instead of wrapping to 255 from 0 -
            // 1.
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        /// <summary>
        /// Packs the day of week (Sunday 0) and the week of the month into one byte; a week number
        /// above 4 is sent as 0. For example, the second Sunday gives day 0 and week 2.
        /// </summary>
        private static byte GetDaylightSavingsDay(DateTime date)
        {
            var weekInMonth = ProtectorNet.Data.Helpers.DateHelpers.GetWeekInMonth(date);
            return new Nibble((int)date.DayOfWeek, weekInMonth > 4 ? 0 : weekInMonth).values;
        }

        /// <summary>
        /// Builds the byte from two settings: HTTPServerMode 0 sets 0x08 and a continuous held-open
        /// buzzer sets 0x10, so both give 0x18.
        /// </summary>
        private PanelFlags GetPanelFlags(ODMPanelConfigTable panelConfig)
        {
            var flags = 0;

            if (panelConfig.HTTPServerMode == 0) //HTTPServerModeDIP
                flags |= (int)PanelFlags.HTTPServerEnabled;

            if (panelConfig.ContinuousHeldOpenBuzzer)
                flags |= (int)PanelFlags.HeldOpenExtBuzzerDriveMode;

            return (PanelFlags)flags;
        }

        /// <summary>
        /// The duplicate-PIN bit (0x40) is set before the early return so it survives a disabled
        /// reboot. Otherwise 0x04 is added with the hold-off code in bits 0-1, e.g. Offline1Hr with
        /// duplicates allowed gives 0x46. A hold-off value not listed in the switch keeps code 00.
        /// </summary>
        private PanelFlags2 GetPanelFlags2(ODMPanelConfigTable panelConfig)
        {
            var flags = 0;

            if (panelConfig.AllowDuplicatePINs)
                flags |= (int)PanelFlags2.SamePinsInUserTempTable;            

            if (panelConfig.AutoRebootHoldOffTime == AutoRebootHoldOffTime.Disabled)
                return (PanelFlags2)flags;

            flags |= (int)PanelFlags2.AutoRebootEnable;

            switch (panelConfig.AutoRebootHoldOffTime)
            {
                case AutoRebootHoldOffTime.TenMinutes: //00 - 5 minutes

                    break;
                case AutoRebootHoldOffTime.TwoHours: //01 - 30 minutes

                    flags |= (int)PanelFlags2.AutoRebootHoldOffTime0;
                    break;
                case AutoRebootHoldOffTime.EightHours: //10 - 60 minutes

                    flags |= (int)PanelFlags2.AutoRebootHoldOffTime1;
                    break;
                case AutoRebootHoldOffTime.OneDay: //11 - 90 minutes

                    flags |= (int)PanelFlags2.AutoRebootHoldOffTime0;
                    flags |= (int)PanelFlags2.AutoRebootHoldOffTime1;
                    break;                
            }

            return (PanelFlags2)flags;
        }

        /// <summary>
        /// Puts the 26-bit setting and the 32-bit setting into the two nibbles of one byte.
        /// </summary>
        private byte GetCardFormat32_26(ODMPanelConfigTable panelConfig)
        {
            var nibble = new Nibble();
            nibble.SetValue((int)panelConfig.CardFormat26Bit, (int)panelConfig.CardFormat32Bit);
            return nibble.values;
        }

        private byte GetCardFormat36_34(ODMPanelConfigTable panelConfig)
        {
            var nibble = new Nibble();
            nibble.SetValue((int)panelConfig.CardFormat34Bit, (int)panelConfig.CardFormat36Bit);
            return nibble.values;
        }

        /// <summary>
        /// Only the 37-bit setting is carried; the other nibble is always 0.
        /// </summary>
        private byte GetCardFormat40_37(ODMPanelConfigTable panelConfig)
        {
            var nibble = new Nibble();
            nibble.SetValue((int)panelConfig.CardFormat37Bit, 0);
            return nibble.values;
        }

        /// <summary>
        /// Only the 56-bit setting is carried, in the second nibble; the first is always 0.
        /// </summary>
        private byte GetCardFormat56_50(ODMPanelConfigTable panelConfig)
        {
            var nibble = new Nibble();
            nibble.SetValue(0, (int)panelConfig.CardFormat56Bit);
            return nibble.values;
        }

        /// <summary>
        /// Starts at StartBank sector 0 and follows GetTheNextBankSector until it returns null. A
        /// packet is made only for sectors holding valid words, and the counts come from
        /// NumOfValidWordsInSector indexed by sector alone. The increment grows for every visited
        /// sector, so packet numbers skip empty ones.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            var bank = (byte)StartBank;
            byte sector = 0;

            List<TablePacket> tableSectorPackets = new List<TablePacket>();

            Tuple<byte, byte> nextBankSectorWord = null;
            uint increment = 1;
            do
            {
                if (nextBankSectorWord != null)
                {
                    bank = nextBankSectorWord.Item1;
                    sector = nextBankSectorWord.Item2;
                }

                if (NumOfValidWordsInSector[sector] != 0)
                {
                    var tablePacket = new TablePacket((uint)PanelId, ServerPacketType.UpdateFlashPanelCfgTable, PanelPacketType.UpdateFlashPanelCfgTable_Ack, PanelPacketType.UpdateFlashPanelCfgTable_Nack, increment);

                    // The four header bytes tell the panel where the data goes: bank, sector,
                    // total valid sectors, and the word count of this sector.
                    byte[] headerData = new byte[]
                    {
                        bank,
                        sector,
                        NumOfValidSectorsInBank,
                        NumOfValidWordsInSector[sector],
                    };

                    tablePacket.InitPayloadBuffer(headerData.Length, NumOfValidWordsInSector[sector] * 2);

                    // Each sector is 256 bytes in TableRawByte, so sector 1 with 10 valid words
                    // copies bytes 256-275.
                    var sectorData = new byte[NumOfValidWordsInSector[sector] * 2];
                    for (int i = 0; i < sectorData.Length; i++)
                        sectorData[i] = TableRawByte[((sector << 8) + i)];

                    tablePacket.SetPayloadHeader(headerData);
                    tablePacket.SetPayload(sectorData);
                    tablePacket.SetPacketIdentifiers(increment, bank, sector);

                    tableSectorPackets.Add(tablePacket);
                }

                var currentBankSectorWord = GetTheNextBankSector(bank, sector);
                // If the next position equals the one just processed, the loop would never end, so
                // it stops with an exception; the check is skipped on the first pass because
                // nextBankSectorWord is still null.
                if (currentBankSectorWord != null && nextBankSectorWord != null && currentBankSectorWord.Item1 == nextBankSectorWord.Item1 && currentBankSectorWord.Item2 == nextBankSectorWord.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                nextBankSectorWord = currentBankSectorWord;
                increment++;
            } while (nextBankSectorWord != null);

            return tableSectorPackets;
        }

        public UInt32 IPAddressToInt( string ipAddress)
		{
            string[] ipSplit = ipAddress.Split('.');
            uint retValue = ((uint)byte.Parse(ipSplit[3])) << 24;
            retValue |= ((uint)byte.Parse(ipSplit[2])) << 16;
            retValue |= ((uint)byte.Parse(ipSplit[1])) << 8;
            retValue |= (uint)byte.Parse(ipSplit[0]);

            return retValue;
        }
    }
}

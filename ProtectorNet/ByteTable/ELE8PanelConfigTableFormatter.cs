/*
 * Fills the panel configuration table with the first record of the collection and splits it into
 * packets for sending. PopulateDataArray fills empty network fields with defaults, reads the
 * supported card formats from the license, and picks between an IP or a host-name connection. It
 * then writes every field at fixed offsets into the inherited TableRawByte buffer and records the
 * sector and word counts. GetTablePackets must run after PopulateDataArray, because it reads the
 * buffer and the word counts that PopulateDataArray fills. The two methods share no other state.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ProtectorNet.ByteTable;

public class ELE8PanelConfigTableFormatter : OneBankTableFormatter<ELE8PanelConfigTable, ELE8PanelConfigTableCollection>
{
    /// <summary>
    /// Each of the four groups matches a single octet from 0 to 255; the alternatives run from
    /// 250–255, through 200–249, down to 0–199.
    /// </summary>
    public const string IPV4AddressExpression = @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";
    private readonly ITimeProvider _timeProvider;
    private readonly TCPServerConfiguration _tcpConfig;
    private readonly ILicenseManager _licenseManager;
    private readonly ILicenseDirector _licenseDirector;

    public ELE8PanelConfigTableFormatter(ILicenseManager licenseManager, ITimeProvider timeProvider, ILicenseDirector licenseDirector, TCPServerConfiguration tcpConfig, uint panelId) : base(panelId)
    {
        _licenseManager = licenseManager;
        _tcpConfig = tcpConfig;
        _timeProvider = timeProvider;
        _licenseDirector = licenseDirector;
    }

    /// <summary>
    /// The table occupies a single bank, so this value is also written to LastBankNumber and is
    /// where GetTablePackets starts.
    /// </summary>
    public override int StartBank => 0b1110100;

    public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ELE8PanelConfigTableCollection data)
    {
        // Only the first record is written; any further records in the collection are ignored.
        var panelConfig = data.FirstOrDefault();

        if (panelConfig == null)
            throw new InvalidOperationException("Panel Configuration Contains No Data");

        // Empty addresses get defaults here, so later WriteIP calls and the server-address regex
        // never receive null or empty text.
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

        // Standard stays in force if the license lookup throws, because the empty catch keeps the
        // default. A failed Wait() throws an AggregateException, and that lands there too.
        var cardFormat = PanelAllowedCardFormats.Standard;
        try
        {
            var licenseTask = _licenseDirector.GetLicense(tenantId, customer, false);
            licenseTask.Wait();
            var license = licenseTask.Result;
            cardFormat = license.CardFormatsSupported;
        }
        catch { }

        var connectionMode = (Regex.Match(panelConfig.ServerAddress, "^" + IPV4AddressExpression + "$").Success) ? ServerConnectWithMode.PrimaryAddress : ServerConnectWithMode.DNSName;

        using (var ms = new MemoryStream(TableRawByte))
        {
            // Write our TIME Table
            ByteWriter.WriteTo(ms, true, writer =>
            {
                var timezone = SystemTimeZoneHelper.FindTimeZoneByStandardName(panelConfig.TimeZone);
                // Offset is in half-hours from the time zone's base offset, without summer time.
                // For example, UTC-5 gives -10 and UTC+5:30 gives 11. The int cast truncates
                // toward zero, so +5:45 (11.5) becomes 11.
                var currentOffset = (int)(timezone.BaseUtcOffset.TotalHours * 2);
                // The transition is null when none is found, and the writer then falls back to the
                // fixed rule bytes.
                var daylightSavingTransition = DaylightSavings.GetDaylightSavingsTransition(panelConfig.TimeZone);

                // The order of these calls is the byte layout the panel reads, so inserting or
                // reordering any call shifts every later field. When PanelConnectionMode is 1,
                // fixed values replace the configured panel IP here and the subnet, gateway and
                // DNS below.
                writer
                    .WriteInt(panelConfig.PanelId)                                               //PanelID (single unique ID) - Bytes 0 - 3
                    .WriteIP(panelConfig.PanelConnectionMode == 1 ? "1.1.1.1" : panelConfig.PanelIpAddress)          //PanelIPAddress (single unique ip address)       
                    .WriteIP(connectionMode == ServerConnectWithMode.PrimaryAddress ? panelConfig.ServerAddress : "0.0.0.0")
                    .WriteShort(_tcpConfig.ListenPort)                                    //Server Port Number
                    .WriteShort(panelConfig.PanelPassword)
                    .WriteByte(panelConfig.PanelConnectionMode)                                  //Panel Connected Mode : CLIENT = 0, SERVER = 1
                    .WriteByte(panelConfig.RunMode)                                              //Run Mode
                    .WriteByte((byte)connectionMode)                                             //ConnectionMode
                    .WritePadding(1)
                    .WriteByte((byte)cardFormat)
                    .WriteByte(panelConfig.LCDBackLightMode)
                    .WriteByte(panelConfig.LCDBackLightDuty)
                    .WriteByte(panelConfig.LCDBackLightOnTime)
                    .WriteBool(panelConfig.TamperSensorEnabled)
                    .WriteByte(panelConfig.TamperSensorThreshhold)
                    .WriteShort(currentOffset)                                   //TimeZone Offset From UTC in half-hour intervals
                    .WriteBool(timezone.SupportsDaylightSavingTime);                            //Day light savings enabled

                // Each transition takes three bytes: month, a Nibble that packs day-of-week with
                // week-in-month, and hour. A transition whose week number is above 4 is written
                // with week 0.
                if (timezone.SupportsDaylightSavingTime && daylightSavingTransition != null)
                {
                    writer.WriteBytes(new byte[]
                    {
                         (byte)daylightSavingTransition.Item1.Month,
                         new Nibble((int)daylightSavingTransition.Item1.DayOfWeek, Data.Helpers.DateHelpers.GetWeekInMonth(daylightSavingTransition.Item1) > 4 ? 0 : Data.Helpers.DateHelpers.GetWeekInMonth(daylightSavingTransition.Item1)).values,
                         (byte)(daylightSavingTransition.Item1.Hour),

                         (byte)daylightSavingTransition.Item2.Month,
                         new Nibble((int)daylightSavingTransition.Item2.DayOfWeek, Data.Helpers.DateHelpers.GetWeekInMonth(daylightSavingTransition.Item2) > 4 ? 0 : Data.Helpers.DateHelpers.GetWeekInMonth(daylightSavingTransition.Item2)).values,
                         (byte)(daylightSavingTransition.Item2.Hour)
                    });
                }
                else
                {
                    // Six fixed bytes are written when there is no daylight-saving rule, so the
                    // rule block keeps the same length either way.
                    writer.WriteBytes(new byte[]
                    {
                         1,
                         1,
                         1,
                         1,
                         1,
                         12
                    });
                }

                //Secure Communication
                writer
                       .WriteByte((byte)panelConfig.AesFlag)
                       .WriteBool(panelConfig.IntegratedMotionEnabled)                      //IntegratedMotionEnabled
                       .WriteByte(panelConfig.MotionTotalSampling)                  //MotionTotalSampling
                       .WriteByte(panelConfig.MotionOnDetections)                   //MotionOnDetections
                       .WriteByte(panelConfig.MotionOffDetections)                  //MotionOffDetections
                       .WriteByte(panelConfig.MotionMinimumHoldTime)                //MotionMinimumHoldTime 
                       .WriteByte(panelConfig.ForcedOpenBuzzerAdditionalTime)       //ForcedOpenBuzzerAdditionalTime
                       .WriteByte(panelConfig.ForcedOpenBlockingTimeAfterDoorClosed)//ForcedOpenBlockingTimeAfterDoorClosed
                       .WriteByte((byte)GetPanelFlags(panelConfig))                                     //Feature Control Bits 0
                       .WriteIP(panelConfig.PanelConnectionMode == 1 ? "255.255.255.0" : panelConfig.PanelSubnetMask)     //Subnet mask
                       .WriteIP(panelConfig.PanelConnectionMode == 1 ? "0.0.0.0" : panelConfig.GatewayIpAddress)          //Gateway
                       .WriteIP(panelConfig.PanelConnectionMode == 1 ? "8.8.8.8" : panelConfig.DnsIpAddress)              //primaryDNS
                       .WriteByte(panelConfig.HTTPServerMode)
                       .WriteByte(panelConfig.WifiNetworkType)
                       .WriteByte(panelConfig.WifiSecurityType)
                       .WriteByte(CalculateWifiBitFieldValues(panelConfig))
                       .WriteByte(0)
                       .WriteByte((byte)GetPanelFlags2(panelConfig))                                     //Feature Control Bits 1
                       .WriteByte(0)
                       .WriteByte(0)
                       .MoveToPos(64);

                // The key field is 32 bytes starting at offset 64. When AES is disabled, it is
                // filled with 0xff.
                if (panelConfig.AesFlag == AESMode.Disabled)
                {
                    writer.WriteString(string.Empty, 32, 0xff);
                }
                else
                {
                    // When AES is on and no key is set, a new Guid in "N" form (32 hex characters)
                    // is written. Nothing here stores that key back into panelConfig.
                    if (string.IsNullOrEmpty(panelConfig.AesKey))
                        writer.WriteString(Guid.NewGuid().ToString("N"), 32, 0);
                    else
                        writer.WriteString(panelConfig.AesKey);
                }
                // Each string sits at a fixed offset, so an overlong earlier field cannot push
                // later ones. The three card-format bytes follow straight after the 64-byte
                // server-name field that starts at 160.
                writer
                    .MoveToPos(96)
                    .WriteString(panelConfig.AreaName, 32, 0)
                    .MoveToPos(128)
                    .WriteString(panelConfig.PanelName, 32, 0)
                    .MoveToPos(160)
                    .WriteString(connectionMode == ServerConnectWithMode.PrimaryAddress ? string.Empty : panelConfig.ServerAddress, 64, 0)
                    .WriteByte(GetCardFormat32_26(panelConfig), "cardFormat32_26")
                    .WriteByte(GetCardFormat36_34(panelConfig), "cardFormat36_34")
                    .WriteByte(GetCardFormat40_37(panelConfig), "cardFormat40_37")
                    .WriteByte(0, "cardFormatReserved1")
                    .WriteByte(0, "cardFormatReserved2")
                    .WriteByte(0, "cardFormatReserved3")
                    .WriteByte(0, "cardFormatReserved4")
                    .WriteByte(0, "cardFormatReserved5")
                    .MoveToPos(256)
                    .WriteString(string.IsNullOrEmpty(panelConfig.WifiPassphrase) ? null : panelConfig.WifiPassphrase.AsDecrypted(), 63, 0);
            }, $"ELEV_PanelConfig_{PanelId}");
        }

        // The valid-word counts are computed first, and MakeBridgeBetweenSectors then adjusts the
        // sector count based on them.
        NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
        NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

        LastBankNumber = (byte)StartBank;
        LastSectorNumberOfTheLastBank = 0;
        // With for example 3 valid sectors, the last sector number becomes 2; with none it stays
        // 0.
        if (NumOfValidSectorsInBank != 0)
            LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
    }

    #region Header
    private enum PanelFlags : byte
    {
        RESET_APB_MIDNIGHT = 0b0000_0001,
        Vertex36BitFormat = 0b0000_0010,
        Reserved = 0b0000_0100,
        Fairway37BitFormat = 0b0000_1000,
        Indala37BitFormat = 0b0001_0000,
        CSN32BitFormat = 0b0100_0000,
        CSN32BitType2Format = 0b1000_0000,
    }

    private PanelFlags GetPanelFlags(ELE8PanelConfigTable panelConfig)
    {
        var panelFlags = new PanelFlags();

        return panelFlags;
    }

    private enum PanelFlags2 : byte
    {
        ENABLE_USER_DISABLE_FEATURE = 0b0000_0001,
        HID34BITC10001Format = 0b0000_0010,
        HELD_OPEN_EXTBUZZER_DRIVE_MODE = 0b0000_1000,
        IGNORE_SITE_CODE = 0b0001_0000,
        ExtendedCardFormats = 0b1000_0000,
    }

    /// <summary>
    /// ENABLE_USER_DISABLE_FEATURE and ExtendedCardFormats are set every time, which gives 0x81.
    /// Held-open buzzer adds 0x08 and ignore-site-code adds 0x10, so with all options on the result
    /// is 0x99.
    /// </summary>
    private PanelFlags2 GetPanelFlags2(ELE8PanelConfigTable panelConfig)
    {
        var panelFlags2 = new PanelFlags2();

        panelFlags2 |= PanelFlags2.ENABLE_USER_DISABLE_FEATURE;

        if (panelConfig.ContinuousHeldOpenBuzzer)
            panelFlags2 |= PanelFlags2.HELD_OPEN_EXTBUZZER_DRIVE_MODE;

        if (panelConfig.IgnoreSiteCode)
            panelFlags2 |= PanelFlags2.IGNORE_SITE_CODE;

        panelFlags2 |= PanelFlags2.ExtendedCardFormats;

        return panelFlags2;
    }

    /// <summary>
    /// Nibble packs the 26-bit and 32-bit format codes into one byte. The next two methods do the
    /// same for 34/36 and for 37 paired with 0.
    /// </summary>
    private byte GetCardFormat32_26(ELE8PanelConfigTable panelConfig)
    {
        var nibble = new Nibble();
        nibble.SetValue((int)panelConfig.CardFormat26Bit, (int)panelConfig.CardFormat32Bit);

        return nibble.values;
    }
    private byte GetCardFormat36_34(ELE8PanelConfigTable panelConfig)
    {
        var nibble = new Nibble();
        nibble.SetValue((int)panelConfig.CardFormat34Bit, (int)panelConfig.CardFormat36Bit);

        return nibble.values;
    }
    private byte GetCardFormat40_37(ELE8PanelConfigTable panelConfig)
    {
        var nibble = new Nibble();
        nibble.SetValue((int)panelConfig.CardFormat37Bit, 0);

        return nibble.values;
    }
    #endregion Header

    /// <summary>
    /// Walks the bank and sector sequence that GetTheNextBankSector returns, from StartBank sector
    /// 0 until it returns null, and builds one packet for each sector that has data.
    /// </summary>
    public override IEnumerable<TablePacket> GetTablePackets()
    {
        byte currBank = (byte)StartBank;
        byte currSector = 0x00;

        var toReturn = new List<TablePacket>();

        Tuple<byte, byte> next = null;
        // The transmission ID goes up on every step, including skipped empty sectors, so packet
        // IDs can have gaps.
        uint transmissionID = 1;
        do
        {
            if (next != null)
            {
                currBank = next.Item1;
                currSector = next.Item2;
            }


            // Sectors with a zero word count produce no packet.
            if (NumOfValidWordsInSector[currSector] != 0)
            {
                var tablePacket = new TablePacket(
                    PanelId,
                    ServerPacketType.ValidTablishArrived,
                    PanelPacketType.Conf_IDS_SUCCESS,
                    PanelPacketType.Conf_IDS_FAIL,
                    transmissionID);

                // The four-byte header holds the bank, the sector, the total valid sectors and
                // this sector's word count.
                var buffer = new byte[] { currBank, currSector, NumOfValidSectorsInBank, NumOfValidWordsInSector[currSector] };
                tablePacket.InitPayloadBuffer(buffer.Length, NumOfValidWordsInSector[currSector] * 2);

                byte[] bytes = new byte[NumOfValidWordsInSector[currSector] * 2];
                for (int j = 0; j < bytes.Length; j++)
                {
                    // A sector is 256 bytes, so sector n starts at n << 8. Only the bytes of valid
                    // words are copied (words × 2). Only the sector sets the offset, because the
                    // table uses a single bank.
                    bytes[j] = TableRawByte[(currSector << 8) + j];
                }

                tablePacket.SetPayloadHeader(buffer);
                tablePacket.SetPayload(bytes);
                tablePacket.SetPacketIdentifiers(transmissionID, currBank, currSector);

                toReturn.Add(tablePacket);
            }

            var temp = GetTheNextBankSector(currBank, currSector);

            // This stops an endless loop if GetTheNextBankSector keeps returning the same
            // position.
            if (temp != null && next != null && temp.Item1 == next.Item1 && temp.Item2 == next.Item2)
                throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

            next = temp;
            ++transmissionID;
        } while (next != null);

        return toReturn;
    }

    /// <summary>
    /// The first octet goes in the lowest byte, so "a.b.c.d" becomes d&lt;&lt;24 | c&lt;&lt;16 |
    /// b&lt;&lt;8 | a. Fewer than four segments throws IndexOutOfRangeException, and an octet above
    /// 255 makes byte.Parse throw OverflowException.
    /// </summary>
    public uint IPAddressToInt(string ipAddress)
    {
        var segments = ipAddress.Split('.');
        uint ipInt = (uint)byte.Parse(segments[3]) << 24;
        ipInt |= (uint)byte.Parse(segments[2]) << 16;
        ipInt |= (uint)byte.Parse(segments[1]) << 8;
        ipInt |= (uint)byte.Parse(segments[0]);
        return ipInt;
    }
    private enum BitFieldValues : byte
    {
        HIDDEN_SSID = 0x01,
        NO_POWER_SAVING = 0x02,
    }
    /// <summary>
    /// Power-saving-off sets 0x02 and hidden SSID sets 0x01, so both together give 0x03.
    /// </summary>
    public byte CalculateWifiBitFieldValues(ELE8PanelConfigTable config)
    {
        var bitField = new BitFieldValues();

        if (config.WifiDisablePowerSaving)
            bitField |= BitFieldValues.NO_POWER_SAVING;

        if (config.WifiHiddenSSID)
            bitField |= BitFieldValues.HIDDEN_SSID;

        return (byte)bitField;
    }
}

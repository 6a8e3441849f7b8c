/*
 * Turns a single panel configuration row into the raw byte image of one table bank starting at
 * bank 0x74, then splits that image into table-write packets for the panel. PopulateDataArray
 * fills blank addresses with defaults and reads the card formats allowed by the tenant's license.
 * It then writes fixed-position fields followed by strings at set offsets and records how many
 * sectors hold data. GetTablePackets must run after it, because it reads TableRawByte,
 * NumOfValidWordsInSector and NumOfValidSectorsInBank and walks the sectors through
 * GetTheNextBankSector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Data.Helpers;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.Utilities;

namespace ProtectorNet.ByteTable;

public class IO64PanelConfigTableFormatter : OneBankTableFormatter<IO64PanelConfigTable,
    IO64PanelConfigTableCollection>
{
    /// <summary>
    /// Matches four dot-separated octets, each from 0 to 255. The caller adds ^ and $ so that the
    /// whole server address has to match.
    /// </summary>
    public const string IPV4AddressExpression =
        @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";

    private readonly ILicenseDirector _licenseDirector;
    private readonly ILicenseManager _licenseManager;
    /// <summary>
    /// Supplies the ListenPort written into the image.
    /// </summary>
    private readonly TCPServerConfiguration _tcpConfig;

    public IO64PanelConfigTableFormatter(ILicenseManager licenseManager,
        ITimeProvider timeProvider,
        ILicenseDirector licenseDirector,
        TCPServerConfiguration tcpConfig,
        uint panelId) : base(panelId)
    {
        _licenseManager = licenseManager;
        _licenseDirector = licenseDirector;
        _tcpConfig = tcpConfig;
    }

    /// <summary>
    /// Used both as the bank number in the first packet header and as LastBankNumber, because this
    /// table fills only one bank.
    /// </summary>
    public override int StartBank { get; } = 0x74;

    /// <summary>
    /// Only the first row of data is used, and an empty collection throws. The blank-field defaults
    /// below are written back into that row object, so the caller's row is changed too.
    /// </summary>
    public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone,
        IO64PanelConfigTableCollection data)
    {
        var panelConfig = data.FirstOrDefault();
        if (panelConfig == null) throw new InvalidOperationException("Panel Configuration Contains No Data");
        if (string.IsNullOrEmpty(panelConfig.PanelIpAddress)) panelConfig.PanelIpAddress = "0.0.0.0";
        if (string.IsNullOrEmpty(panelConfig.PanelSubnetMask)) panelConfig.PanelSubnetMask = "255.255.255.0";
        if (string.IsNullOrEmpty(panelConfig.GatewayIpAddress)) panelConfig.GatewayIpAddress = "0.0.0.0";
        if (string.IsNullOrEmpty(panelConfig.DnsIpAddress)) panelConfig.DnsIpAddress = "8.8.8.8";
        if (string.IsNullOrEmpty(panelConfig.ServerAddress)) panelConfig.ServerAddress = "0.0.0.0";

        // If the license lookup throws for any reason, templs stays None and the card-format byte
        // is written as None. Wait blocks the calling thread until the lookup finishes.
        var templs = PanelAllowedCardFormats.None;
        try
        {
            var licenseInfoTask = _licenseDirector.GetLicense(tenantId, customer, false);
            licenseInfoTask.Wait();
            var licInfo = licenseInfoTask.Result;
            templs = licInfo.CardFormatsSupported;
        }
        catch
        {
            // can't sweat it if it goes wrong. License is just Invalid.
        }

        // A server address that is a dotted IPv4 address goes into the IP field. Any other text
        // counts as a hostname and goes into the string at 0xa0.
        var connMode = Regex.Match(panelConfig.ServerAddress, "^" + IPV4AddressExpression + "$").Success
            ? ServerConnectWithMode.IpAddress
            : ServerConnectWithMode.Hostname;

        // The stream wraps TableRawByte directly, so every write lands in that array and nothing
        // can be written past its length.
        using (var ms = new MemoryStream(TableRawByte))
        {
            ms.WriteTo(true, writer =>
            {
                // The (int) cast truncates toward zero, so UTC+5:45 gives 11.5 and is written as
                // 11.
                var pst = SystemTimeZoneHelper.FindTimeZoneByStandardName(panelConfig.TimeZone);
                // Offset in half hours, taken from the zone's base offset so summer time
                // is left out. UTC-5 becomes -10 and UTC+5:30 becomes 11.
                var gmtOffset =
                    (int)(pst.BaseUtcOffset
                        .TotalHours * 2);

                // May be null, and that case takes the fixed six-byte fallback below just like a
                // zone without daylight saving.
                var transition = DaylightSavings.GetDaylightSavingsTransition(panelConfig.TimeZone);
                // When PanelConnectionMode is 1, the stored panel IP is replaced by a fixed
                // address. The subnet, gateway and DNS fields further down are replaced by fixed
                // values the same way. The server IP field is written only in IP mode; a hostname
                // goes into the string at 0xa0 instead.
                writer.WriteInt(panelConfig.PanelId)
                    .WriteIP(panelConfig.PanelConnectionMode == 1 ? "1.1.1.1" : panelConfig.PanelIpAddress)
                    .WriteIP(connMode == ServerConnectWithMode.IpAddress ? panelConfig.ServerAddress : "0.0.0.0")
                    .WriteShort(_tcpConfig.ListenPort)
                    .WriteShort(panelConfig.PanelPassword)
                    .WriteByte(panelConfig.PanelConnectionMode)
                    .WriteByte(panelConfig.RunMode)
                    .WriteByte((byte)connMode)
                    .WritePadding(1)
                    .WriteByte((byte)templs)
                    .WriteByte(panelConfig.LCDBackLightMode)
                    .WriteByte(panelConfig.LCDBackLightDuty)
                    .WriteByte(panelConfig.LCDBackLightOnTime)
                    .WriteBool(panelConfig.TamperSensorEnabled)
                    .WriteByte(panelConfig.TamperSensorThreshhold)
                    .WriteShort(gmtOffset)
                    .WriteBool(pst.SupportsDaylightSavingTime);

                // Both branches write exactly six bytes, so the fields after this block keep the
                // same positions. For each of start and end, the block holds the month, a nibble
                // pair of day of week and week in month, and the hour. A week number above 4 is
                // written as 0.
                if (pst.SupportsDaylightSavingTime && transition != null)
                    writer.WriteBytes(new[]
                    {
                        (byte)transition.Item1.Month, // TOD Summer Time Start (Month)
                        new Nibble((int)transition.Item1.DayOfWeek,
                            transition.Item1.GetWeekInMonth() > 4 ? 0 : transition.Item1.GetWeekInMonth()).values,
                        // TOD Summer Time Start (Week|Sun)
                        (byte)transition.Item1.Hour, // TOD Summer Time Start (Hour)

                        (byte)transition.Item2.Month, // TOD Summer Time End (Month)
                        new Nibble((int)transition.Item2.DayOfWeek,
                            transition.Item2.GetWeekInMonth() > 4 ? 0 : transition.Item2.GetWeekInMonth()).values,
                        // TOD Summer Time End (Week|Sun)
                        (byte)transition.Item2.Hour // TOD Summer Time End (Hour)
                    });
                else
                    writer.WriteBytes(new byte[] { 1, 1, 1, 1, 1, 12 });

                // Continues the fixed layout straight after the daylight-saving bytes; the zero
                // bytes written here keep later fields in place.
                writer.WriteByte((byte)panelConfig.AesFlag)
                    .WriteBool(panelConfig.IntegratedMotionEnabled)
                    .WriteByte(panelConfig.MotionTotalSampling)
                    .WriteByte(panelConfig.MotionOnDetections)
                    .WriteByte(panelConfig.MotionOffDetections)
                    .WriteByte(panelConfig.MotionMinimumHoldTime)
                    .WriteByte(panelConfig.ForcedOpenBuzzerAdditionalTime)
                    .WriteByte(panelConfig.ForcedOpenBlockingTimeAfterDoorClosed)
                    .WriteByte(0)
                    .WriteIP(panelConfig.PanelConnectionMode == 1 ? "255.255.255.0" : panelConfig.PanelSubnetMask)
                    .WriteIP(panelConfig.PanelConnectionMode == 1 ? "0.0.0.0" : panelConfig.GatewayIpAddress)
                    .WriteIP(panelConfig.PanelConnectionMode == 1 ? "8.8.8.8" : panelConfig.DnsIpAddress)
                    .WriteByte(panelConfig.HTTPServerMode)
                    .WriteByte(panelConfig.WifiNetworkType)
                    .WriteByte(panelConfig.WifiSecurityType)
                    .WriteByte(CalculateWifiBitFieldValues(panelConfig))
                    .WriteByte(0)
                    .WriteByte((byte)GetPanelFlags2(panelConfig))
                    .WriteByte(0)
                    .WriteByte(0)
                    .MoveToPos(0x40); // 64 encryption key start

                // With AES disabled the 32-byte key area is filled with 0xff. With AES on but no
                // key stored, a new GUID in "N" format supplies 32 hex characters. That key is not
                // saved back to panelConfig, so every run writes a different key.
                if (panelConfig.AesFlag == AESMode.Disabled)
                {
                    writer.WriteString("", 32, 0xff);
                }
                else
                {
                    if (string.IsNullOrEmpty(panelConfig.AesKey))
                        writer.WriteString(Guid.NewGuid().ToString("N"), 32);
                    else
                        writer.WriteString(panelConfig.AesKey);
                }

                // Each string has a fixed slot that ends before the next offset. Area name and
                // panel name get 32 bytes each, and the server hostname gets 64, from 0xa0 to
                // 0xe0. The SSID gets 31 and the passphrase 63. The passphrase is written
                // decrypted, and null is passed when none is stored.
                writer
                    .MoveToPos(0x60) // 96 Area Name
                    .WriteString(panelConfig.AreaName, 32)
                    .MoveToPos(0x80) // 128 Panel Name
                    .WriteString(panelConfig.PanelName, 32)
                    .MoveToPos(0xa0) // 160 Server Address
                    .WriteString(
                        connMode == ServerConnectWithMode.IpAddress ? string.Empty : panelConfig.ServerAddress, 64)
                    .MoveToPos(0xe0) // 224 WiFi SSID
                    .WriteString(panelConfig.WifiSSID, 31)
                    .MoveToPos(0x100) // 256 WiFi Passphrase
                    .WriteString(string.IsNullOrEmpty(panelConfig.WifiPassphrase)
                        ? null
                        : panelConfig.WifiPassphrase.AsDecrypted(), 63);
            }, $"IO8_PanelConfig_{PanelId}");
        }

        // The sector count is first taken from the filled image and then replaced by the result of
        // MakeBridgeBetweenSectors. Both work with NumOfValidWordsInSector, which GetTablePackets
        // later reads sector by sector.
        NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);

        NumOfValidSectorsInBank = MakeBridgeBetweenSectors(
            TableRawByte,
            NumOfValidWordsInSector,
            NumOfValidSectorsInBank);

        // The last bank is always StartBank. The last sector is the count minus one, or 0 when no
        // sector holds data.
        LastBankNumber = (byte)StartBank;
        LastSectorNumberOfTheLastBank = 0;
        if (NumOfValidSectorsInBank != 0) LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
    }


    /// <summary>
    /// Flag bits combined by CalculateWifiBitFieldValues into one byte of the image.
    /// </summary>
    private enum BitFieldValues : byte
    {
        HIDDEN_SSID = 1,
        NO_POWER_SAVING = 2
    }

    private enum PanelFlags2 : byte
    {
        ENABLE_USER_DISABLE_FEATURE = 1,

        HID34BITC10001Format = 1 << 1
    }

    /// <summary>
    /// The user-disable bit is always set. The result is 3 when the 34-bit card format is
    /// HID34BIT_1000_1 and 1 otherwise.
    /// </summary>
    private PanelFlags2 GetPanelFlags2(IO64PanelConfigTable panelConfig)
    {
        PanelFlags2 flags = 0;

        flags |= PanelFlags2.ENABLE_USER_DISABLE_FEATURE;

        if (panelConfig.CardFormat34Bit == CardFormat34Bit.HID34BIT_1000_1)
        {
            flags |= PanelFlags2.HID34BITC10001Format;
        }

        return flags;
    }

    /// <summary>
    /// Emits one packet for each sector that holds data, starting at StartBank sector 0, and stops
    /// when GetTheNextBankSector returns null.
    /// </summary>
    public override IEnumerable<TablePacket> GetTablePackets()
    {
        byte bankNo = (byte)StartBank;
        byte sectorNo = 0;
        var packets = new List<TablePacket>();
        Tuple<byte, byte> nextSectorBank = null;
        uint packetCounter = 1;
        do
        {
            if (nextSectorBank != null)
            {
                bankNo = nextSectorBank.Item1;
                sectorNo = nextSectorBank.Item2;
            }


            // Sectors with no valid words get no packet, but packetCounter still goes up, so
            // packet numbers can skip.
            if (NumOfValidWordsInSector[sectorNo] != 0)
            {
                var packet = new TablePacket(
                    PanelId,
                    ServerPacketType.SetTableBankNo,
                    PanelPacketType.UpdateWrittenBankInfo,
                    PanelPacketType.TableWriteError,
                    packetCounter);

                // The four-byte header gives the bank, sector, the bank's valid sector count and
                // this sector's word count.
                var header =
                    new[] { bankNo, sectorNo, NumOfValidSectorsInBank, NumOfValidWordsInSector[sectorNo] };
                packet.InitPayloadBuffer(
                    header.Length,
                    NumOfValidWordsInSector[sectorNo] * 2);

                var payload = new byte[NumOfValidWordsInSector[sectorNo] * 2];
                // Each sector takes 256 bytes of TableRawByte, so sector 2 starts at offset 0x200.
                // The copy length is the word count times two bytes.
                for (var j = 0; j < payload.Length; j++) payload[j] = TableRawByte[(sectorNo << 8) + j];
                packet.SetPayloadHeader(header);
                packet.SetPayload(payload);
                packet.SetPacketIdentifiers(packetCounter, bankNo, sectorNo);
                packets.Add(packet);
            }

            // Throws if the next bank and sector match the previous result, because otherwise the
            // loop would never end. A null result ends the loop.
            var t = GetTheNextBankSector(bankNo, sectorNo);
            if (t != null && nextSectorBank != null && t.Item1 == nextSectorBank.Item1 &&
                t.Item2 == nextSectorBank.Item2) throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

            nextSectorBank = t;
            packetCounter++;
        } while (nextSectorBank != null);

        return packets;
    }

    public uint IPAddressToInt(string ipAddress)
    {
        var tokens = ipAddress.Split('.');
        var ip = (uint)byte.Parse(tokens[3]) << 24;
        ip |= (uint)byte.Parse(tokens[2]) << 16;
        ip |= (uint)byte.Parse(tokens[1]) << 8;
        ip |= byte.Parse(tokens[0]);
        return ip;
    }

    /// <summary>
    /// Gives 3 when both options are set, 1 for a hidden SSID only, 2 for no power saving only, and
    /// 0 when neither is set.
    /// </summary>
    public byte CalculateWifiBitFieldValues(IO64PanelConfigTable config)
    {
        BitFieldValues values = 0;

        if (config.WifiDisablePowerSaving) values |= BitFieldValues.NO_POWER_SAVING;
        if (config.WifiHiddenSSID) values |= BitFieldValues.HIDDEN_SSID;

        return (byte)values;
    }
}

/*
 * Builds the single-bank configuration table for one PRS panel as a byte image and splits it into
 * packets for sending. PopulateDataArray takes the first configuration record and fills its empty
 * network fields with defaults, writing them back into that record. It then reads the licensed
 * card formats and writes fields at fixed offsets into TableRawByte through a stream writer. After
 * that it derives the per-sector word counts and the last bank and sector values. GetTablePackets
 * needs PopulateDataArray to have run first, because it reads TableRawByte,
 * NumOfValidWordsInSector and NumOfValidSectorsInBank to build one packet per non-empty sector.
 */
using System.Text.RegularExpressions;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Data.Helpers;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using DaylightSavings = ProtectorNet.DateHelpers.DaylightSavings;

namespace ProtectorNet.ByteTable;

/// <summary>
/// Each instance is bound to the panel id given to the base constructor; the TCP configuration
/// supplies the listen port and the APB reset flag written into the table.
/// </summary>
public class PRSPanelConfigTableFormatter : PRSOneBankTableFormatter<PRSPanelConfigTable, PRSPanelConfigTableCollection>
{
    public const string IPV4AddressExpression = @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";
    private readonly TCPServerConfiguration _tcpConfig;
    private readonly ILicenseManager _licenseManager;
    /// <summary>
    /// Used only to read which card formats the tenant's license supports.
    /// </summary>
    private readonly ILicenseDirector _licenseDirector;

    public PRSPanelConfigTableFormatter(ILicenseManager licenseManager, ITimeProvider timeProvider,
        ILicenseDirector licenseDirector,
        TCPServerConfiguration tcpConfig,
        uint panelId) : base(panelId)
    {
        _tcpConfig = tcpConfig;
        _licenseManager = licenseManager;
        _licenseDirector = licenseDirector;
    }

    /// <summary>
    /// The table always starts at this bank; GetTablePackets begins its walk here and
    /// PopulateDataArray records it as LastBankNumber.
    /// </summary>
    public override int StartBank => 0x1A0;


    public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSPanelConfigTableCollection data)
    {
        // Only the first record is used. An empty collection throws instead of producing a blank
        // table.
        var panelConfig = data.FirstOrDefault();
        if (panelConfig == null) throw new InvalidOperationException("Panel Configuration Contains No Data");
        if (String.IsNullOrEmpty(panelConfig.PanelIpAddress))
        {
            panelConfig.PanelIpAddress = "0.0.0.0";
        }

        if (String.IsNullOrEmpty(panelConfig.PanelSubnetMask))
        {
            panelConfig.PanelSubnetMask = "255.255.255.0";
        }

        if (String.IsNullOrEmpty(panelConfig.GatewayIpAddress))
        {
            panelConfig.GatewayIpAddress = "0.0.0.0";
        }

        if (String.IsNullOrEmpty(panelConfig.DnsIpAddress))
        {
            panelConfig.DnsIpAddress = "8.8.8.8";
        }

        if (String.IsNullOrEmpty(panelConfig.ServerAddress))
        {
            panelConfig.ServerAddress = "0.0.0.0";
        }
        
        // Stays None if the license lookup throws or its task faults, because the catch takes
        // every exception, so the panel then gets no licensed card formats.
        PanelAllowedCardFormats cardFormat = PanelAllowedCardFormats.None;
        try
        {
            Task<ILicenseInfo> licenseTask = _licenseDirector.GetLicense(tenantId, customer, false);
            // Blocks on the task because the table is filled by a synchronous writer and needs the
            // result first.
            licenseTask.Wait();
            var licenseInfo = licenseTask.Result;
            cardFormat = licenseInfo.CardFormatsSupported;
        }
        catch { }

        // Only an address that is a dotted IPv4 address counts as direct connect; a host
        // name selects remote connect, and is then written as text at offset 160 while the IP
        // field gets 0.0.0.0.
        ServerConnectWithMode connectionMode =
            Regex.Match(panelConfig.ServerAddress, "^" + IPV4AddressExpression + "$").Success
                ? ServerConnectWithMode.DirectConnect
                : ServerConnectWithMode.RemoteConnect;

        // The stream wraps TableRawByte itself, so every write lands in the buffer that the sector
        // counting and GetTablePackets read later; a MemoryStream over an existing array cannot
        // grow, so writing past its end throws.
        using var stream = new MemoryStream(TableRawByte);
        stream.WriteTo(true, writer =>
        {
            // The zone comes from the record's TimeZone name, not from the siteTimeZone argument,
            // so the offset and summer-time data follow the panel's own setting.
            var siteTimeZone = panelConfig.TimeZone.FindTimeZoneByStandardName();
            // The offset is stored in half hours, from the zone's base offset without summer time; for
            // a zone at UTC-5 that is -10, and for UTC+5:30 it is 11. The cast truncates toward
            // zero.
            var utcOffsetTotalHours = (int)(siteTimeZone.BaseUtcOffset.TotalHours * 2);

            // A null result leads to the fixed six bytes in the else branch even when the zone
            // observes summer time.
            var dstTransitions = ProtectorNet.DateHelpers.DaylightSavings.GetDaylightSavingsTransition(panelConfig.TimeZone);
            writer
                .WriteInt(panelConfig.PanelId)
                .WriteIP(panelConfig.PanelConnectionMode == 1 ? "1.1.1.1" : panelConfig.PanelIpAddress)
                .WriteIP(connectionMode == ServerConnectWithMode.DirectConnect ? panelConfig.ServerAddress : "0.0.0.0")
                .WriteShort(_tcpConfig.ListenPort)
                .WriteShort(panelConfig.PanelPassword) //Panel Password based on Server Password setting
                
                .WriteByte(panelConfig.PanelConnectionMode) //Connection mode, 0-remote connect, 1-serial direct connect server, 2-TCP direct connect server
                .WriteByte(panelConfig.RunMode) //Run Mode - 0-normal, 1-noEncryptedServerCommVer1, 2-noEncryptedServerCommVer2, 3-newTASECodeMode
                .WriteByte((byte)connectionMode) //connect with mode: 1-direct connect, 2-reverse connect
                .WritePadding(1) //Reserved2
                .WriteByte((byte)cardFormat)
                .WriteByte(panelConfig.LCDBackLightMode)
                .WriteByte(panelConfig.LCDBackLightDuty)
                .WriteByte(panelConfig.LCDBackLightOnTime)
                .WriteBool(panelConfig.TamperSensorEnabled)
                .WriteByte(panelConfig.TamperSensorThreshhold)
                .WriteShort(utcOffsetTotalHours)
                .WriteBool(siteTimeZone.SupportsDaylightSavingTime);
            // Either branch writes exactly six bytes. Each of the two transitions gets its month,
            // a Nibble byte built from weekday and week-in-month, and its hour. A week number
            // above 4 is written as 0, so a transition computed as week 5 carries 0 in that field.
            if (siteTimeZone.SupportsDaylightSavingTime && dstTransitions != null)
            {
                writer.WriteBytes(new byte[]
                    {
                        (byte)dstTransitions.Item1.Month,
                        new Nibble((int)dstTransitions.Item1.DayOfWeek,
                            dstTransitions.Item1.GetWeekInMonth() > 4 ? 0 : dstTransitions.Item1.GetWeekInMonth()).values,
                        (byte)dstTransitions.Item1.Hour, // time of day
                        (byte)dstTransitions.Item2.Month, new Nibble((int)dstTransitions.Item2.DayOfWeek,
                            dstTransitions.Item2.GetWeekInMonth() > 4 ? 0 : dstTransitions.Item2.GetWeekInMonth()).values,
                        (byte)dstTransitions.Item2.Hour
                    }
                );
            }
            else
            {
                // Used when the zone has no summer time or no transitions were found; it keeps the
                // block at six bytes so the following fields stay in place.
                writer.WriteBytes(new byte[] { 0x1, 0x1, 0x1, 0x1, 0x01, 0x0c });
            }
             
            // The same AesFlag also selects how the area at 64 is filled below. With connection
            // mode 1, the subnet, gateway and DNS fields get fixed values instead of the record's.
            // MoveToPos(64) then jumps to the start of the AES area, whatever the length of the
            // fields before it.
            writer.WriteByte((byte)panelConfig.AesFlag) ////AESFlag (0), AESBytes (96-127), AES Key (128-319)> value 255 to reset initialization vector and send notification to TASEC Server - and IGNORE AES BYTES
                .WritePadding(5, 0xFF)//Reserved 2
                .WriteByte(panelConfig.ForcedOpenBuzzerAdditionalTime) //Force open buzzer additional time | 0-255 s
                .WriteByte(panelConfig.ForcedOpenBlockingTimeAfterDoorClosed) //Forced Open Blocking time after door closed | 0-255 min
                .WriteByte((byte)GetPanelFlags(panelConfig))
                .WriteIP(panelConfig.PanelConnectionMode == 1 ? "255.255.255.0" : panelConfig.PanelSubnetMask) 
                .WriteIP(panelConfig.PanelConnectionMode == 1 ? "0.0.0.0" : panelConfig.GatewayIpAddress) //Gateway IP - Only for v4.1.9 or better
                .WriteIP(panelConfig.PanelConnectionMode == 1 ? "8.8.8.8" : panelConfig.DnsIpAddress)  //Domain Name Server (DNS) - Only for v4.1.9 or better
                .WriteByte(panelConfig.HTTPServerMode) // 1 -> enable, 0 - disable
                .WriteByte((byte)0) //RESERVED
                .WriteByte((byte)0)
                .WriteByte((byte)0)
                .WriteByte(panelConfig.OSDPCode) // OSDPCommandResponseCode
                .WriteByte((byte)GetPanelFlags2(panelConfig)) //PanelFlags2
                .WriteByte((byte)255) //Wireless Connection Type
                .WriteByte(0xFF) //SSID Scan Mode - Only For v 5or better
                .MoveToPos(64); //NEXT to AES

            //IVBytes | 64 to 95
            if (panelConfig.AesFlag == AESMode.Off)
            {
                // With AES off, the 32-byte area is written as an empty string padded with 0xFF.
                writer.WriteString("", 32, (byte)0xFF);
            }
            else if (String.IsNullOrEmpty(panelConfig.AesKey))
            {
                // With AES on but no stored key, a new GUID in "N" form, which is 32 hex
                // characters, fills the area exactly. It is not stored back into the record, so
                // each call writes a different value.
                writer.WriteString(Guid.NewGuid().ToString("N"), 32, (byte)0);
            }
            else
            {
                // Written without a length or pad argument, so the key's own length decides how
                // many bytes are written from 64; MoveToPos(96) then sets where the next field
                // starts.
                writer.WriteString(panelConfig.AesKey);
            }

            // The remaining fields sit at fixed offsets: area name at 96 and panel name at 128,
            // each 32 bytes. The server host name at 160 takes 64 bytes and is empty in direct
            // connect. The card format bytes start at 224, and the Wi-Fi passphrase at 256 is
            // decrypted here, with an empty one passed as null.
            writer.MoveToPos(96) //Start Area Name
                .WriteString(panelConfig.AreaName, 32, (byte)0)
                .MoveToPos(128) //Start Panel Name
                .WriteString(panelConfig.PanelName, 32, (byte)0) //Panel Name
                .MoveToPos(160) //start remote server                
                .WriteString(connectionMode == ServerConnectWithMode.DirectConnect ? "" : panelConfig.ServerAddress, 64, (byte)0)
                .MoveToPos(224) //Start Card Formats #
                .WriteByte(GetCardFormat32_26(panelConfig), "cardFormat32_26")
                .WriteByte(GetCardFormat36_34(panelConfig), "cardFormat36_34")
                .WriteByte(GetCardFormat40_37(panelConfig), "cardFormat40_37")
                .WriteByte((byte)0, "cardFormatReserved1")
                .WriteByte((byte)0, "cardFormatReserved2")
                .WriteByte((byte)0, "cardFormatReserved3")
                .WriteByte((byte)0, "cardFormatReserved4")
                .WriteByte((byte)0, "cardFormatReserved5")
                .MoveToPos(256) //start wifi password
                .WriteString(String.IsNullOrEmpty(panelConfig.WifiPassphrase) ? null : panelConfig.WifiPassphrase.AsDecrypted(),  63, (byte)0);
        }, $"PRS_PanelConfig_{PanelId}");

        // The sector count comes from the filled buffer and is then passed through
        // MakeBridgeBetweenSectors; GetTablePackets writes the result as numOfSectors in every
        // packet header.
        NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
        NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

        // The table fits in one bank, so the last bank is the start bank and the last sector is
        // the count minus one; for example 3 valid sectors gives 2, and with none it stays 0.
        LastBankNumber = (ushort)StartBank;
        LastSectorNumberOfTheLastBank = 0;
        if (NumOfValidSectorsInBank != 0)
            LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
    }
    /// <summary>
    /// Only APBResetToOutside (0x80) is ever set here, taken from the TCP configuration rather than
    /// the record.
    /// </summary>
    private PanelFlags GetPanelFlags(PRSPanelConfigTable panelConfig)
    {
        PanelFlags flags = 0;
        if (_tcpConfig.APBResetToOutside) flags |= PanelFlags.APBResetToOutside;
        return flags;
    }

    /// <summary>
    /// ENABLE_USER_DISABLE_FEATURE and ExtendedCardFormats are always set, and three bits follow
    /// the record. For example, with only IgnoreSiteCode true the byte is 0x01 | 0x10 | 0x80 =
    /// 0x91.
    /// </summary>
    private PanelFlags2 GetPanelFlags2(PRSPanelConfigTable panelConfig)
    {
        PanelFlags2 flags = 0;

        /*
          If set - Enables User Enable and Disable features
          If not-Disable both User Enable and Disable features
        */

        flags |= PanelFlags2.ENABLE_USER_DISABLE_FEATURE;

        /*
          If set - The held open extension buzzer is turned on when the entry photocell is in the normal state
        */
        if (panelConfig.ContinuousHeldOpenBuzzer) flags |= PanelFlags2.HELD_OPEN_EXTBUZZER_DRIVE_MODE;

        /*
          If set - Ignore site code stored in card
        */
        if (panelConfig.IgnoreSiteCode) flags |= PanelFlags2.IGNORE_SITE_CODE;

        if (panelConfig.RemapSiteCode0) flags |= PanelFlags2.SiteCode0To60000;

        flags |= PanelFlags2.ExtendedCardFormats;

		return flags;
	}

    /// <summary>
    /// Packs the 26-bit and 32-bit format choices into one byte through Nibble, with the 26-bit
    /// value as the first argument. The 36/34 and 40/37 methods below follow the same order, and
    /// the last one puts 0 in the second place.
    /// </summary>
    private byte GetCardFormat32_26(PRSPanelConfigTable panelConfig)
    {
        var @return = new Nibble();
        @return.SetValue((int)panelConfig.CardFormat26Bit, (int)panelConfig.CardFormat32Bit);
        return @return.values;
    }

    private byte GetCardFormat36_34(PRSPanelConfigTable panelConfig)
    {
        var @return = new Nibble();
        @return.SetValue((int)panelConfig.CardFormat34Bit, (int)panelConfig.CardFormat36Bit);
        return @return.values;
    }

    private byte GetCardFormat40_37(PRSPanelConfigTable panelConfig)
    {
        var @return = new Nibble();
        @return.SetValue((int)panelConfig.CardFormat37Bit, 0x00);
        return @return.values;
    }

    /// <summary>
    /// Walks bank and sector positions from the start bank and sector 0 until GetTheNextBankSector
    /// returns null. packetSeq rises on every step, including sectors with no valid words, so
    /// sequence numbers can skip values.
    /// </summary>
    public override IEnumerable<TablePacket> GetTablePackets()
    {
        var bankNumber = (ushort)StartBank;
        byte sectorNumber = 0;
        var packets = new List<TablePacket>();
        Tuple<ushort, byte> next = null;
        uint packetSeq = 1;
        do
        {
            if (next != null)
            {
                bankNumber = next.Item1;
                sectorNumber = next.Item2;
            }
            // Sectors with no valid words produce no packet.
            if (NumOfValidWordsInSector[sectorNumber] != 0)
            {
                var packet = new TablePacket(PanelId, ServerPacketType.MasterDataSent, PanelPacketType.ACKMasterDataSent, PanelPacketType.NAckMasterDataSent, packetSeq);
                // The bank number goes low byte first, so 0x1A0 is sent as 0xA0, 0x01; the device
                // reads these five header bytes by position.
                var packetPayloadBuffer = new byte[]
                {
                    //Do not change order of indexes
                    (byte)bankNumber, (byte)(bankNumber >> 8), //BankNumber
                    sectorNumber, //startSectorNumber
                    (byte)(NumOfValidSectorsInBank), //numOfSectors
                    (byte)NumOfValidWordsInSector[sectorNumber], //numOfWords
                };
                packet.InitPayloadBuffer(packetPayloadBuffer.Length, NumOfValidWordsInSector[sectorNumber] * 2);
                var data = new byte[NumOfValidWordsInSector[sectorNumber] * 2];
                for (var i = 0; i < data.Length; i++)
                {
                    // Sector data starts at sectorNumber × 256 and spans two bytes per word; for
                    // example, sector 1 with 10 words copies bytes 256 to 275.
                    data[i] = TableRawByte[(sectorNumber << 8) + i];
                }
                packet.SetPayloadHeader(packetPayloadBuffer);
                packet.SetPayload(data);
                packet.SetPacketIdentifiers(packetSeq, bankNumber, sectorNumber);
                packets.Add(packet);
            }
            var newNext = GetTheNextBankSector(bankNumber, sectorNumber);
            // Throws when the next position equals the one computed on the previous step, which
            // stops the loop from repeating forever.
            if (newNext != null && next != null && newNext.Item1 == next.Item1 && newNext.Item2 == next.Item2) throw new Exception($"This Bank and Sector are the same as last calculated. Something has gone wrong");
            next = newNext;
            packetSeq++;
        } while (next != null);
        return packets;
    }

    public uint IPAddressToInt(string ipAddress)
    {
        var addrArray = ipAddress.Split('.');
        uint num = 0;
        num = (uint)(byte.Parse(addrArray[3]) << 24);
        num |= (uint)(byte.Parse(addrArray[2]) << 16);
        num |= (uint)(byte.Parse(addrArray[1]) << 8);
        num |= byte.Parse(addrArray[0]);

        return num;
    }

    [Flags]
    private enum BitFieldValues : byte
    {
        HIDDEN_SSID = 0x1,
        NO_POWER_SAVING = 0x2,
    }

    /// <summary>
    /// Bit values for the byte written by GetPanelFlags.
    /// </summary>
    [Flags]
    private enum PanelFlags : byte
    {
        RESET_APB_MIDNIGHT = 0x1,
        Vertex36BitFormat = 0x02,
        Honeywell37BitFormat = 0x04,
        Fairway37BitFormat = 0x08,
        Indala37BitFormat = 0x10,
        CSN32BitFormat = 0x40,
        APBResetToOutside = 0x80,
    }

    /// <summary>
    /// HoneywellFS42Format (0x06) equals HID34BITC10001Format and HID34Bit0009PFormat combined, so
    /// in the byte it reads the same as both of those set.
    /// </summary>
    [Flags]
    private enum PanelFlags2 : byte
    {
        ENABLE_USER_DISABLE_FEATURE = 0x1,
        HID34BITC10001Format = 0x2,
        HID34Bit0009PFormat = 0x4,
        HoneywellFS42Format = 0x06,
        HELD_OPEN_EXTBUZZER_DRIVE_MODE = 0x08,
        IGNORE_SITE_CODE = 0x10,
        SiteCode0To60000 = 0x40,
        ExtendedCardFormats = 0x80
    }
}

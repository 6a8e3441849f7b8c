/*
 * Writes one panel configuration row into the single-bank buffer TableRawByte at fixed byte
 * offsets, then works out how many words and sectors of it are valid and splits them into upload
 * packets. PrepareAsync should run first so the licensed card formats are written; without it, or
 * if the licence lookup fails, NotEnabled is written. PopulateDataArray must run before
 * GetTablePackets, because the packets read the buffer and the sector counts it sets. Network
 * fields are defaulted when empty or replaced with fixed values in lock-client mode.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Utilities;
using ProtectorNet.Licensing;
using System.Text.RegularExpressions;
using static ProtectorNet.Data.Helpers.DateHelpers;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.ByteTools;
using ProtectorNet.Data.Helpers;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.ByteTable;

public class IO64PanelConfigTableFormatter : OneBankTableFormatter<IO64PanelConfigTable, IO64PanelConfigTableCollection>
{
    public const string IPV4AddressExpression = @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";

    private readonly ITimeProvider _timeProvider;
    private readonly TCPServerConfiguration _tcpConfig;
    private readonly ILicenseManager _licenseManager;
    private readonly ILicenseDirector _licenseDirector;

    /// <summary>
    /// Stays NotEnabled unless PrepareAsync reads a licence.
    /// </summary>
    private PanelAllowedCardFormats _licensedCardFormats = PanelAllowedCardFormats.CyvonixOnly;

    /// <summary>
    /// Bank 0x74 is the first bank sent in packets and is recorded as LastBankNumber.
    /// </summary>
    public override int StartBank => 0x74;

    public IO64PanelConfigTableFormatter(ILicenseManager licenseManager, ITimeProvider timeProvider, ILicenseDirector licenseDirector, TCPServerConfiguration tcpConfig, uint panelId) : base(panelId)
    {
        _licenseManager = licenseManager;
        _licenseDirector = licenseDirector;
        _tcpConfig = tcpConfig;
        _timeProvider = timeProvider;
    }            

    /// <summary>
    /// Any failure while reading the licence is swallowed, and the previous card-format value is
    /// kept.
    /// </summary>
    public override async Task PrepareAsync(Guid tenantId, Customer customer)
    {
        try
        {
            ILicenseInfo license = await _licenseDirector.GetLicense(tenantId, customer, false);
            _licensedCardFormats = license.CardFormatsSupported;
        }
        catch
        {
        }
    }

    public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, IO64PanelConfigTableCollection data)
    {
        // Only the first row is written, and an empty collection throws.
        IO64PanelConfigTable? panelConfig = data.FirstOrDefault() ?? throw new InvalidOperationException("Panel Configuration Contains No Data");

        // Blank addresses get defaults so that each WriteIP call always gets a dotted address; the
        // defaults are stored back on the caller's row.
        if (string.IsNullOrEmpty(panelConfig.PanelIpAddress))
        {
            panelConfig.PanelIpAddress = "0.0.0.0";
        }

        if (string.IsNullOrEmpty(panelConfig.PanelSubnetMask))
        {
            panelConfig.PanelSubnetMask = "255.255.255.0";
        }

        if (string.IsNullOrEmpty(panelConfig.GatewayIpAddress))
        {
            panelConfig.GatewayIpAddress = "0.0.0.0";
        }

        if (string.IsNullOrEmpty(panelConfig.DnsIpAddress))
        {
            panelConfig.DnsIpAddress = "8.8.8.8";
        }

        if (string.IsNullOrEmpty(panelConfig.ServerAddress))
        {
            panelConfig.ServerAddress = "0.0.0.0";
        }

        var compensatedCardFormat = _licensedCardFormats;

        var compensatedConnectionMode = Regex.Match(panelConfig.ServerAddress, "^" + IPV4AddressExpression + "$").Success ? ServerConnectWithMode.IPAddress : ServerConnectWithMode.HostName;

        // A MemoryStream over an existing array writes straight into TableRawByte and cannot grow
        // past its length.
        using (var tkop = new MemoryStream(TableRawByte))
        {
            ByteTools.ByteWriter.WriteTo(tkop, true, writer =>
            {   
                var timeZoneInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(panelConfig.TimeZone);
                var panelSettings = DaylightSavings.GetPanelTimeSettings(timeZoneInfo, _timeProvider.UtcNow());
                // The offset is counted in half hours and truncated toward zero: -5h gives -10,
                // +5:30 gives 11, and +5:45 gives 11.5, which becomes 11.
                int offsetTimeData = (int)(panelSettings.StandardOffset.TotalHours * 2);

                var dstSet = panelSettings.DaylightSavingsTransition;
                bool dstEnabled = dstSet != null;

                
                writer.WriteInt(panelConfig.PanelId)
                      .WriteIP(panelConfig.PanelConnectionMode == (byte)TCPConnectionMode.DHCP ? "1.1.1.1" : panelConfig.PanelIpAddress) 
                      .WriteIP(compensatedConnectionMode == ServerConnectWithMode.IPAddress ? panelConfig.ServerAddress : "0.0.0.0")
                      .WriteShort(_tcpConfig.OverridePort > 0 ? _tcpConfig.OverridePort : _tcpConfig.ListenPort)
                      .WriteShort(panelConfig.PanelPassword)
                      .WriteByte(panelConfig.PanelConnectionMode)
                      .WriteByte(panelConfig.RunMode)
                      .WriteByte((byte)compensatedConnectionMode)
                      .WritePadding(1)
                      .WriteByte((byte)compensatedCardFormat)
                      .WriteByte(panelConfig.LCDBackLightMode)
                      .WriteByte(panelConfig.LCDBackLightDuty)
                      .WriteByte(panelConfig.LCDBackLightOnTime)
                      .WriteBool(panelConfig.TamperSensorEnabled)
                      .WriteByte(panelConfig.TamperSensorThreshhold)
                      .WriteShort(offsetTimeData)
                      .WriteBool(dstEnabled);

                if (dstEnabled)
                {
                    // Each transition takes three bytes: month, a nibble pair of day of week and
                    // week in month, and hour. A week number above 4 is written as 0.
                    writer.WriteBytes(new byte[] {
                            ((byte)dstSet.Item1.Month),
                            new Nibble((int)dstSet.Item1.DayOfWeek, dstSet.Item1.GetWeekInMonth() > 4 ? 0 : dstSet.Item1.GetWeekInMonth()).values,
                            ((byte)dstSet.Item1.Hour),
                            ((byte)dstSet.Item2.Month),
                            new Nibble((int)dstSet.Item2.DayOfWeek, dstSet.Item2.GetWeekInMonth() > 4 ? 0 : dstSet.Item2.GetWeekInMonth()).values,
                            ((byte)dstSet.Item2.Hour)
                        });
                }
                else
                {
                    // These six filler bytes are the same length as the transition block, so every
                    // later field stays at the same offset.
                    writer.WriteBytes(new byte[] { 0x01, 0x01, 0x01, 0x01, 0x01, 12 }); //6 empty bytes to fill up the space once transition turned off
                }

                // The reserved bytes fill the record up to offset 64, where the key area begins;
                // in lock-client mode the subnet, gateway and DNS are fixed values.
                writer.WriteByte((byte)panelConfig.AesFlag)
                      .WriteBool(panelConfig.IntegratedMotionEnabled)
                      .WriteByte(panelConfig.MotionTotalSampling)
                      .WriteByte(panelConfig.MotionOnDetections)
                      .WriteByte(panelConfig.MotionOffDetections)
                      .WriteByte(panelConfig.MotionMinimumHoldTime)
                      .WriteByte(panelConfig.ForcedOpenBuzzerAdditionalTime)
                      .WriteByte(panelConfig.ForcedOpenBlockingTimeAfterDoorClosed)
                      .WriteByte(0) //reserved motion
                      .WriteIP(panelConfig.PanelConnectionMode == (byte)TCPConnectionMode.DHCP ? "255.255.255.0" : panelConfig.PanelSubnetMask)
                      .WriteIP(panelConfig.PanelConnectionMode == (byte)TCPConnectionMode.DHCP ? "0.0.0.0" : panelConfig.GatewayIpAddress)
                      .WriteIP(panelConfig.PanelConnectionMode == (byte)TCPConnectionMode.DHCP ? "8.8.8.8" : panelConfig.DnsIpAddress)
                      .WriteByte(panelConfig.HTTPServerMode)
                      .WriteByte(panelConfig.WifiNetworkType)
                      .WriteByte(panelConfig.WifiSecurityType)
                      .WriteByte(this.CalculateWifiBitFieldValues(panelConfig))
                      .WriteByte(0x00) //reserved 
                      .WriteByte((byte)GetPanelFlags2(panelConfig))
                      .WriteByte(0x00) // same thing again 0
                      .WriteByte(0x00) // same thing again 0
                      .MoveToPos(64);

                // The key area spans offsets 64 to 95. Disabled AES fills it with 0xff; an enabled
                // mode with no key gets a random GUID, which is 32 hex digits with "N" formatting
                // and so fills the space exactly. A stored key is written without a length, and
                // MoveToPos(96) then puts the area name at its fixed place.
                if (panelConfig.AesFlag == AESMode.Disabled)
                {
                    writer.WriteString(string.Empty,32,0xff);
                }
                else
                {
                    //the panel doesn't like the uuid stuff before it's enabled 
                    if (string.IsNullOrEmpty(panelConfig.AesKey))
                    {
                        writer.WriteString(Guid.NewGuid().ToString("N"), 32, 0x00); //chew up space so the area name stuff is still in the right place
                    }
                    else
                    {
                        writer.WriteString(panelConfig.AesKey);
                    }
                }


                // The strings sit at fixed offsets: area 96, name 128, server host 160 (64 bytes),
                // SSID 224 (31) and passphrase 256 (63). The passphrase is decrypted before it is
                // written, and null is written when it is empty.
                writer.MoveToPos(96)
                      .WriteString(panelConfig.AreaName, 32, 0x00)
                      .MoveToPos(128)
                      .WriteString(panelConfig.PanelName,32,0x00)
                      .MoveToPos(160)
                      .WriteString(compensatedConnectionMode == ServerConnectWithMode.IPAddress ? string.Empty : panelConfig.ServerAddress, 64, 0x00)
                      .MoveToPos(224) 
                      .WriteString(panelConfig.WifiSSID, 31, 0x00) 
                      .MoveToPos(256)
                      .WriteString(string.IsNullOrEmpty(panelConfig.WifiPassphrase) ? null : panelConfig.WifiPassphrase.AsDecrypted(), 63, 0x00);

            }, $"IO8_PanelConfig_{PanelId}");
        }

        //calculate the length of the valid words in each configuration sector
        NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);

        //calculate the bridge between low and last sector so that the panel recognizes them as valid
        NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

        //the last sector has special title as mentioned in the document
        LastBankNumber = (byte)StartBank;
        LastSectorNumberOfTheLastBank = 0; //zero sector is the MAX+1 -> calculating here
        // The last sector is the valid sector count minus one, so three valid sectors give sector
        // 2; with none it stays 0.
        if (NumOfValidSectorsInBank != 0)
        {
            LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }
    }

    /// <summary>
    /// These flags are combined into the wifi byte that follows the security type.
    /// </summary>
    [Flags]
    private enum BitFieldValues : byte
    {
        HIDDEN_SSID = 0x01,
        NO_POWER_SAVING = 0x02
    }

    [Flags]
    private enum PanelFlags2 : byte
    {
        ENABLE_USER_DISABLE_FEATURE = 0x01,
        HID34BITC10001Format = 0x02
    }

    /// <summary>
    /// The user-disable bit is always set, so HID1 34-bit cards give 0x03 and all other formats
    /// give 0x01.
    /// </summary>
    private PanelFlags2 GetPanelFlags2(IO64PanelConfigTable panelConfig)
    {
        PanelFlags2 result = 0;
        result |= PanelFlags2.ENABLE_USER_DISABLE_FEATURE;

        if (panelConfig.CardFormat34Bit == CardFormat34Bit.HID)
        {
            result |= PanelFlags2.HID34BITC10001Format;
        }

        return result;
    }


    /// <summary>
    /// Walks bank and sector from StartBank, sector 0, using GetTheNextBankSector until it returns
    /// null. Sectors with no valid words are skipped, but packetNumber still rises, so packet
    /// numbers can have gaps.
    /// </summary>
    public override IEnumerable<TablePacket> GetTablePackets()
    {
        byte currentBank = (byte)StartBank;
        byte currentSector = 0;

        var result = new List<TablePacket>();

        Tuple<byte,byte> nextBankSector = null;

        uint packetNumber = 1;

        do
        {
            if (nextBankSector != null)
            {
                currentBank = nextBankSector.Item1;
                currentSector = nextBankSector.Item2;
            }

            if (NumOfValidWordsInSector[currentSector] != 0)
            {
                //create a packet
                var packet = new TablePacket(PanelId, ServerPacketType.UpdateFlashPanelCfgTable, PanelPacketType.UpdateFlashPanelCfgTable_Ack, PanelPacketType.UpdateFlashPanelCfgTable_Nack, packetNumber);

                // The four-byte header is bank, sector, valid sector count in the bank, and word
                // count of this sector.
                var header = new byte[] {
                    (currentBank), //bank
                    (currentSector), //sector
                    (NumOfValidSectorsInBank),
                    NumOfValidWordsInSector[currentSector],
                };

                packet.InitPayloadBuffer(header.Length, (int)NumOfValidWordsInSector[currentSector] * 2);

                // The payload is word count times two bytes; sector 1 with 20 words sends bytes
                // 256 to 295 of TableRawByte.
                var wordArray = new byte[NumOfValidWordsInSector[currentSector] * 2];

                for (int i = 0; i < wordArray.Length; i++)
                {
                    // Each sector occupies 256 bytes of the buffer, so it starts at the sector
                    // number shifted left by 8.
                    wordArray[i] = TableRawByte[(currentSector << 8) + i];
                }

                packet.SetPayloadHeader(header);
                packet.SetPayload(wordArray);
                packet.SetPacketIdentifiers(packetNumber, currentBank, currentSector);

                result.Add(packet);
            }

            var followingBankSector = GetTheNextBankSector(currentBank, currentSector);

            //it is for debugging only, but could be useful for validation later on
            if (followingBankSector != null && nextBankSector != null && followingBankSector.Item1 == nextBankSector.Item1 && followingBankSector.Item2 == nextBankSector.Item2)
            {
                throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");                
            }

            nextBankSector = followingBankSector;

            packetNumber++;
        } while (nextBankSector != null);

        return result;
    }

    public uint IPAddressToInt(string ipAddress)
    {
        //ok, I tried to be so clever, but forgot about the processor handling. You can do all of this in one line once you
        //cast to uint from byte
        var parts = ipAddress.Split('.');
                
        uint result = ((uint)byte.Parse(parts[3])) << 24;
        result |= ((uint)byte.Parse(parts[2])) << 16;
        result |= ((uint)byte.Parse(parts[1])) << 8;
        result |= byte.Parse(parts[0]);

        return result;
    }

    /// <summary>
    /// Both options set give 0x03; hidden SSID alone gives 0x01 and no power saving alone gives
    /// 0x02.
    /// </summary>
    public byte CalculateWifiBitFieldValues(IO64PanelConfigTable config)
    {
        BitFieldValues result = 0;

        if (config.WifiDisablePowerSaving)
            result |= BitFieldValues.NO_POWER_SAVING;

        if(config.WifiHiddenSSID)
            result |= BitFieldValues.HIDDEN_SSID;

        return (byte)result;
    }
}

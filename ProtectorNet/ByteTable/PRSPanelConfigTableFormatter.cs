/*
 * Turns one panel configuration record into a fixed byte image in TableRawByte and then cuts that
 * image into store-table packets. PrepareAsync is expected to run first: it reads the tenant
 * license and keeps its card formats in a field that PopulateDataArray later writes into the
 * image. PopulateDataArray fills in blank network settings and chooses between an IPv4 server
 * address and a server name. It then writes every field at fixed offsets and records how many
 * sectors of the single bank hold data. GetTablePackets reads those sector counts and the image to
 * build one packet for each sector that has data, numbered in the order the sectors are visited.
 */
using System;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Abstract;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ProtectorNet.CommonActors;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
	/// <summary>
	/// Prs_BankID = {
	///     LSB = BankID,
	///     MSB = BankType
	/// }
    /// </summary>
    public class PRSPanelConfigTableFormatter : PRSOneBankTableFormatter<PRSPanelConfigTable, PRSPanelConfigTableCollection>
    {
        #region Constants

        /// <summary>
        /// The pattern has no ^ or $ anchors; the caller adds them, so only an address that is a
        /// dotted quad of four 0–255 parts as a whole counts as a match. Each part allows at most three
        /// digits, with optional leading zeros.
        /// </summary>
        public const string IPV4AddressExpression = @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";

        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Supplies the port written into the image and the server-wide anti-passback reset flag,
        /// so every panel image built with the same configuration shares them.
        /// </summary>
        private readonly TCPServerConfiguration _tcpConfig;
        private readonly ILicenseManager _licenseManager;
        private readonly ILicenseDirector _licenseDirector;

        #endregion

        #region fields

        /// <summary>
        /// Starts as None and is replaced only by a successful PrepareAsync. When the license
        /// lookup fails, the value from the last successful call, or None, is what
        /// PopulateDataArray writes.
        /// </summary>
        private PanelAllowedCardFormats _licensedCardFormats = PanelAllowedCardFormats.None;

        #endregion

        #region Enum

        [Flags]
        private enum BitFieldValues : byte
        {
            HIDDEN_SSID = (byte)(1 << 0),
            NO_POWER_SAVING = (byte)(1 << 1)
        }
        /// <summary>
        /// Bits of the PanelFlags byte. GetPanelFlags sets only HTTPServerEnabled,
        /// HeldOpenExtBuzzerDriveMode and APBResetToOutside, so the other bits are always written
        /// as 0.
        /// </summary>
        [Flags]
        private enum PanelFlags : byte
        {
            ReservedBit1 = (byte)(1 << 0), // reserved
            ReservedBit2 = (byte)(1 << 1), // reserved
            ReservedBit3 = (byte)(1 << 2), // reserved
            HTTPServerEnabled = (byte)(1 << 3),
            HeldOpenExtBuzzerDriveMode = (byte)(1 << 4),
            DisableInternalbuzzer = (byte)(1 << 5),
            TempUserEventFlag = (byte)(1 << 6),
            APBResetToOutside = (byte)(1 << 7)
        }
        /// <summary>
        /// Bits 0 and 1 together hold a two-bit auto-reboot hold-off code, bit 2 turns auto-reboot
        /// on and bit 6 allows duplicate PINs. GetPanelFlags2 never sets bits 3 to 5.
        /// </summary>
        [Flags]
        private enum PanelFlags2 : byte
        {
            AutoRebootHoldOffTime0 = (byte)(1 << 0),
            AutoRebootHoldOffTime1 = (byte)(1 << 1),
            AutoRebootEnable = (byte)(1 << 2),
            DisableWorkedDayReport = (byte)(1 << 3),
            DisableSubBoardWorkedDayReport = (byte)(1 << 4),
            DisableSubBoardDeviceIDReport = (byte)(1 << 5),
            SamePinsInUserTempTable = (byte)(1 << 6)
        }

        #endregion

        #region Initializing
        public PRSPanelConfigTableFormatter(ILicenseManager licenseManager, ITimeProvider timeProvider, ILicenseDirector licenseDirector, TCPServerConfiguration tcpConfig, uint panelId) : base(panelId)
        {
            _tcpConfig = tcpConfig;
            _licenseManager = licenseManager;
            _licenseDirector = licenseDirector;
            _timeProvider = timeProvider;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The whole image lives in this one bank. PopulateDataArray records it as the last bank,
        /// and GetTablePackets starts its walk from it.
        /// </summary>
        public override int StartBank => 416; //1A0

        #endregion

        #region Method

        /// <summary>
        /// Must complete before PopulateDataArray, since the card-format byte comes from the field
        /// set here.
        /// </summary>
        public override async System.Threading.Tasks.Task PrepareAsync(Guid tenantId, Db.Customer customer)
        {
            // Any failure is swallowed so the image can still be built, and _licensedCardFormats
            // is left unchanged. This includes a null license, which throws when its property is
            // read.
            try
            {
                ILicenseInfo license = await _licenseDirector.GetLicense(tenantId, customer, false);
                _licensedCardFormats = license.CardFormatsSupported;
            }
            catch
            {
                //ignored, compatibility mode
            }
        }

        /// <summary>
        /// Only the first record in data is used, and an empty collection throws. Blank address
        /// fields are filled with defaults on the caller's record itself, so those values stay on
        /// the object after the call.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Db.Customer customer, TimeZoneInfo siteTimeZone, PRSPanelConfigTableCollection data)
        {
	        PRSPanelConfigTable panelConfig = data.FirstOrDefault();
            if (panelConfig == null) throw new InvalidOperationException("Panel Configuration Contains No Data");
            if (string.IsNullOrEmpty(panelConfig.PanelIpAddress)) panelConfig.PanelIpAddress = "0.0.0.0";
            if (string.IsNullOrEmpty(panelConfig.PanelSubnetMask)) panelConfig.PanelSubnetMask = "255.255.255.0";
            if (string.IsNullOrEmpty(panelConfig.GatewayIpAddress)) panelConfig.GatewayIpAddress = "0.0.0.0";
            if (string.IsNullOrEmpty(panelConfig.DnsIpAddress)) panelConfig.DnsIpAddress = "8.8.8.8";
            if (string.IsNullOrEmpty(panelConfig.ServerAddress)) panelConfig.ServerAddress = "0.0.0.0";
            PanelAllowedCardFormats cardFormat = _licensedCardFormats;
            ServerConnectWithMode connectionMode;

            // A match selects IPv4 mode: the address goes into the 4-byte server IP field and the
            // 64-byte name field is left empty. Otherwise the IP field holds the zero address and
            // the full text goes into the name field at offset 160.
            if (Regex.Match(panelConfig.ServerAddress, "^" + IPV4AddressExpression + "$").Success)
                connectionMode = ServerConnectWithMode.IPV4Address;
            else
                connectionMode = ServerConnectWithMode.ServerName;

            using (MemoryStream ms = new MemoryStream(TableRawByte))
            {
                ByteWriter.WriteTo(ms, true, writer =>
                {
                    // The time zone is looked up by its standard name and evaluated at the
                    // provider's current UTC time, so the DST transitions written are those
                    // PanelTimeSettings gives for that moment.
                    TimeZoneInfo timezone = SystemTimeZoneHelper.FindTimeZoneByStandardName(panelConfig.TimeZone);
	                PanelTimeSettings panelTimeSettings = DaylightSavings.GetPanelTimeSettings(timezone, _timeProvider.UtcNow());
                    // Stores the standard offset in half-hour units, truncated toward zero: +5:30
                    // gives 11, -3:30 gives -7, and +5:45 (5.75 × 2 = 11.5) gives 11.
                    int twiceOffset = (int)(panelTimeSettings.StandardOffset.TotalHours * 2.0);
                    Tuple<DateTime, DateTime> dst = panelTimeSettings.DaylightSavingsTransition;

                    // Field order here is the wire layout, so adding, removing or resizing a write
                    // shifts every later field up to the MoveToPos(64) call. When
                    // PanelConnectionMode is 1, fixed addresses replace the configured panel IP,
                    // subnet, gateway and DNS. The port is OverridePort when it is above zero,
                    // otherwise ListenPort.
                    writer.WriteInt(panelConfig.PanelId)
                        .WriteIP((panelConfig.PanelConnectionMode == 1) ? "1.1.1.1" : panelConfig.PanelIpAddress)
                        .WriteIP((connectionMode == ServerConnectWithMode.IPV4Address) ? panelConfig.ServerAddress : "0.0.0.0")
                        .WriteShort(_tcpConfig.OverridePort > 0 ? _tcpConfig.OverridePort : _tcpConfig.ListenPort)							// panel connection port
                        .WriteShort(panelConfig.PanelPassword) // panel password
                        .WriteByte(panelConfig.PanelConnectionMode)
                        .WriteByte(panelConfig.RunMode)
                        .WriteByte((byte)connectionMode) //Connection mode
                        .WritePadding(1, 0)
                        .WriteByte((byte)cardFormat) // ReaderCardFormat
                        .WriteByte(panelConfig.LCDBackLightMode)
                        .WriteByte(panelConfig.LCDBackLightDuty)
                        .WriteByte(panelConfig.LCDBackLightOnTime)
                        .WriteBool(panelConfig.TamperSensorEnabled)
                        .WriteByte(panelConfig.TamperSensorThreshhold)
                        .WriteShort(twiceOffset) // StandardOffset
                        .WriteBool(dst != null);

                    // Each transition takes three bytes: the month, then a Nibble of the day of
                    // week (Sunday = 0) and the week in the month, then the hour. A week number
                    // above 4 is written as 0. Without DST a fixed six-byte pattern is written, so
                    // the AES flag and later fields keep their offsets.
                    if (dst != null)
                        writer.WriteBytes(new byte[] // DaylightSavings
                                          {
                                              (byte)dst.Item1.Month,
                                              (new Nibble((int)dst.Item1.DayOfWeek, dst.Item1.GetWeekInMonth() > 4 ? 0 : dst.Item1.GetWeekInMonth())).values,
                                              (byte)dst.Item1.Hour,
                                              (byte)dst.Item2.Month,
                                              (new Nibble((int)dst.Item2.DayOfWeek, dst.Item2.GetWeekInMonth() > 4 ? 0 : dst.Item2.GetWeekInMonth())).values,
                                              (byte)dst.Item2.Hour
                                          });
                    else
                        writer.WriteBytes(new byte[] { 1, 1, 1, 1, 1, 12 });

                    // Everything written from here on must end before offset 64, where MoveToPos
                    // jumps to the key field.
                    writer
                        .WriteByte((byte)panelConfig.AesFlag) // AesFlag
                        .WritePadding(5, (byte)255) // Reserved
                        .WriteByte(panelConfig.ForcedOpenBuzzerAdditionalTime)
                        .WriteByte(panelConfig.ForcedOpenBlockingTimeAfterDoorClosed)  //Normal open-buzzer blocking time after door closed (sec)
                        .WriteByte((byte)GetPanelFlags(panelConfig)) // PanelFlags
                        .WriteIP((panelConfig.PanelConnectionMode == 1) ? "255.255.255.0" : panelConfig.PanelSubnetMask)
                        .WriteIP((panelConfig.PanelConnectionMode == 1) ? "0.0.0.0" : panelConfig.GatewayIpAddress)
                        .WriteIP((panelConfig.PanelConnectionMode == 1) ? "8.8.8.8" : panelConfig.DnsIpAddress)
                        .WriteByte(0xFF) // vendsubbrdUnlockExtTimeOut
                        .WriteByte(0x00) // InformationSchedule
                        .WriteByte(0x00) // SsidBitField
                        .WriteByte(panelConfig.OSDPSiteEncryptionCode)
                        .WriteByte(panelConfig.OSDPCode)
                        .WriteByte((byte)GetPanelFlags2(panelConfig)) // PanelFlags2
                        .WriteByte(0xFF) // IOBrdDefBitFiel
                        .WriteByte(0xFF) // Panel Area Closed to Auth
                        .MoveToPos(64);

                    // The key field spans offsets 64 to 95, and with AES off it is 32 bytes of
                    // 0xFF. With AES on and no stored key, a new random GUID in 32-hex-digit form
                    // is written. That key is not saved to panelConfig, so each call produces a
                    // different one. A stored key is written with the WriteString overload that
                    // takes no length.
                    if (panelConfig.AesFlag == AESMode.Disabled)
                    {
                        writer.WriteString(string.Empty, 32, 0xff);
                    }
                    else
                    {
	                    if (string.IsNullOrEmpty(panelConfig.AesKey)) writer.WriteString(Guid.NewGuid().ToString("N"), 32, 0);
						else writer.WriteString(panelConfig.AesKey);
					}

                    // Each string has a fixed slot padded with 0: area name at 96–127, panel name
                    // at 128–159 and server name at 160–223. Card-format bytes follow at 224, and
                    // the trailer bytes sit at 252 to 255, the last one labelled as the database
                    // version.
                    writer.MoveToPos(96)
                        .WriteString(panelConfig.AreaName, 32, 0)
                        .MoveToPos(128)
                        .WriteString(panelConfig.PanelName, 32, 0)
                        .MoveToPos(160)
                        .WriteString((connectionMode == ServerConnectWithMode.IPV4Address) ? string.Empty : panelConfig.ServerAddress, 64, 0)
                        .MoveToPos(224)
                        .WriteByte(GetCardFormat32_26(panelConfig), "cardFormat32_26")
                        .WriteByte(GetCardFormat36_34(panelConfig), "cardFormat36_34")
                        .WriteByte(GetCardFormat40_37(panelConfig), "cardFormat40_37")
                        .WriteByte(0x00, "cardFormatReserved1")
                        .WriteByte(GetCardFormat56_50(panelConfig), "cardFormat56_50")
                        .WriteByte(0x00, "cardFormatReserved3")
                        .WriteByte(0x00, "cardFormatReserved4")
                        .WriteByte(0x00, "cardFormatReserved5")
                        .WriteByte(panelConfig.NumOfBits, "customCardNumOfBits")
                        .WriteByte(panelConfig.SiteCodeStart, "customCardSiteCodeStartBit")
                        .WriteByte(panelConfig.SiteCodeLength, "customCardSiteCodeNumOfBits")
                        .WriteByte(panelConfig.CardNumberStart, "customCardCardNumberStartBit")
                        .WriteByte(panelConfig.CardNumberLength, "customCardCardNumberNumOfBits")
                        .WriteByte(panelConfig.FixedSiteCode, "customCardFixedSiteCode")
                        .MoveToPos(252)
                        .WriteByte(0xFF, "Reserved1")
                        .WriteByte(0xFF, "Reserved2")
                        .WriteByte(0xFF, "Reserved3")
                        .WriteByte(0xde, "Database Version");
                }, $"PRS_PanelConfig_{PanelId}");
            }

            // Sector counts come from the finished image, so this must follow the write block.
            // When no sector holds data, the last sector number stays 0 instead of wrapping to
            // 255.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
            LastBankNumber = (ushort)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0) LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        /// <summary>
        /// Only APBResetToOutside comes from the server configuration. The other flags follow the
        /// record, and HTTPServerEnabled is set when HTTPServerMode is 0. For example,
        /// anti-passback reset plus a continuous held-open buzzer with HTTPServerMode 1 gives 0x80
        /// | 0x10 = 0x90.
        /// </summary>
        private PanelFlags GetPanelFlags(PRSPanelConfigTable panelConfig)
        {
            PanelFlags panelFlags = 0;

            if (_tcpConfig.APBResetToOutside) panelFlags |= PanelFlags.APBResetToOutside;
            if (panelConfig.HTTPServerMode == 0) panelFlags |= PanelFlags.HTTPServerEnabled;
            if (panelConfig.ContinuousHeldOpenBuzzer) panelFlags |= PanelFlags.HeldOpenExtBuzzerDriveMode;
            return panelFlags;
        }
        /// <summary>
        /// Duplicate PINs set bit 6 before the disabled check, so that bit is written even when
        /// auto-reboot is off. Any other hold-off sets bit 2 and then the two-bit code: 1 hour
        /// gives 2, 2 hours gives 1 and 3 hours gives 3. A value not listed in the switch sets only
        /// bit 2. Example: 3 hours with duplicate PINs gives 0x40 | 0x04 | 0x03 = 0x47.
        /// </summary>
        private PanelFlags2 GetPanelFlags2(PRSPanelConfigTable panelConfig)
        {
            PanelFlags2 panelFlags2 = 0;
            if (panelConfig.AllowDuplicatePINs) panelFlags2 |= PanelFlags2.SamePinsInUserTempTable;
            if (panelConfig.AutoRebootHoldOffTime == AutoRebootHoldOffTime.Disabled) return panelFlags2;

            panelFlags2 |= PanelFlags2.AutoRebootEnable;
            switch (panelConfig.AutoRebootHoldOffTime)
            {
                case AutoRebootHoldOffTime.Enabled1Hour:
                    panelFlags2 |= PanelFlags2.AutoRebootHoldOffTime1;
                    break;
                case AutoRebootHoldOffTime.Enabled2Hours:
                    panelFlags2 |= PanelFlags2.AutoRebootHoldOffTime0;
                    break;
                case AutoRebootHoldOffTime.Enabled3Hours:
                    panelFlags2 |= (PanelFlags2.AutoRebootHoldOffTime0 | PanelFlags2.AutoRebootHoldOffTime1);
                    break;
            }
            return panelFlags2;
        }
        /// <summary>
        /// Each card-format byte packs two 4-bit format codes through Nibble. This one pairs the
        /// 26-bit and 32-bit settings.
        /// </summary>
        private byte GetCardFormat32_26(PRSPanelConfigTable panelConfig)
        {
            Nibble cardFormat;

            cardFormat = new Nibble((int)panelConfig.CardFormat26Bit, (int)panelConfig.CardFormat32Bit);
			return cardFormat.values;
        }
        private byte GetCardFormat36_34(PRSPanelConfigTable panelConfig)
        {
            Nibble cardFormat;

            cardFormat = new Nibble((int)panelConfig.CardFormat34Bit, (int)panelConfig.CardFormat36Bit);
			return cardFormat.values;
		}
        /// <summary>
        /// The second slot is fixed at 0, so only the 37-bit setting reaches this byte.
        /// </summary>
        private byte GetCardFormat40_37(PRSPanelConfigTable panelConfig)
        {
            Nibble cardFormat;

            cardFormat = new Nibble((int)panelConfig.CardFormat37Bit, 0x00); // a zero will disable this option (undocumented)
			return cardFormat.values;
        }
        private byte GetCardFormat56_50(PRSPanelConfigTable panelConfig)
        {
            Nibble cardFormat;

            // The first slot is fixed at 0, so only the 56-bit setting is sent.
            cardFormat = new Nibble(0x00, (int)panelConfig.CardFormat56Bit);
			return cardFormat.values;
        }

        /// <summary>
        /// Walks bank and sector positions from StartBank sector 0, using GetTheNextBankSector
        /// until it returns null. Sectors whose word count is 0 produce no packet but still use up
        /// a sequence number, so sequence values can skip.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            ushort bank = (ushort)StartBank;
            byte sector = 0;
            List<TablePacket> result = new List<TablePacket>();
            uint sequence = 1;

            Tuple<ushort, byte> next = null;

            do
            {
                if (next != null)
                {
                    bank = next.Item1;
                    sector = next.Item2;
                }

                // Word counts are indexed by sector only, so every bank visited reads the same
                // counts and the same image offsets.
                if (NumOfValidWordsInSector[sector] != 0)
                {
                    TablePacket storeTable = new TablePacket(PanelId,
                        ServerPacketType.UpdateFlashPanelCfgTable, PanelPacketType.UpdateFlashPanelCfgTable_Ack, PanelPacketType.UpdateFlashPanelCfgTable_Nack,
                        sequence);
                    // The five-byte header is the bank low byte, the bank high byte, the sector,
                    // the valid sector count and the word count. Bank 416 gives 0xA0 and then
                    // 0x01.
                    var temp = new[] { (byte)bank, (byte)(bank >> 8), sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };

                    storeTable.InitPayloadBuffer(temp.Length, NumOfValidWordsInSector[sector] * 2);

                    var tablePayload = new byte[NumOfValidWordsInSector[sector] * 2];

                    // Each sector takes 256 bytes of the image, so sector 2 is copied from offset
                    // 512, and a count of 10 words copies 20 bytes.
                    for (int i = 0; i < tablePayload.Length; i++)
                        tablePayload[i] = this.TableRawByte[(sector << 8) + i];

                    storeTable.SetPayloadHeader(temp);
                    storeTable.SetPayload(tablePayload);
                    storeTable.SetPacketIdentifiers(sequence, bank, sector);

                    result.Add(storeTable);
                }

                var nextt = this.GetTheNextBankSector(bank, sector);

                // Throws if two successive calculations return the same position, which would
                // otherwise repeat the same sector forever.
                if (nextt != null && next != null && nextt.Item1 == next.Item1 && nextt.Item2 == next.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                next = nextt;

                sequence++;

            } while (next != null);

            return result;
        }

        /// <summary>
        /// Splits on dots and packs the parts with the first part in the low byte, so a.b.c.d
        /// becomes d &lt;&lt; 24 | c &lt;&lt; 16 | b &lt;&lt; 8 | a. Fewer than four parts throws
        /// IndexOutOfRangeException, and a part outside 0 to 255 makes byte.Parse throw
        /// OverflowException. Parts after the fourth are ignored.
        /// </summary>
        public uint IPAddressToInt(string ipAddress)
        {
            string[] strIndex = ipAddress.Split('.');
            uint result = ((uint)(byte.Parse(strIndex[3]))) << 24;
            result |= ((uint)(byte.Parse(strIndex[2]))) << 16;
            result |= ((uint)(byte.Parse(strIndex[1]))) << 8;
            result |= byte.Parse(strIndex[0]);
            return result;
        }

        #endregion
    }
}

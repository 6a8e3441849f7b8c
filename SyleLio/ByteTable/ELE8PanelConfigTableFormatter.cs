/*
 * Builds the panel configuration table as a fixed-layout byte image and splits it into per-sector
 * upload packets. PrepareAsync reads the tenant's license and keeps its card-format mask in a
 * field, which PopulateDataArray later writes into the image, so PrepareAsync must run first.
 * PopulateDataArray fills defaults into the first configuration record and writes a packed header.
 * It then seeks to fixed offsets for the key, names, server host name, card formats and Wi-Fi
 * passphrase, and records how many sectors hold data. GetTablePackets walks bank and sector pairs
 * from StartBank and wraps each non-empty sector of TableRawByte in a packet.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Data.Helpers;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using System.Text.RegularExpressions;

namespace ProtectorNet.ByteTable
{
	public class ELE8PanelConfigTableFormatter : OneBankTableFormatter<ELE8PanelConfigTable, ELE8PanelConfigTableCollection>
    {
		/// <summary>
		/// Matches four dot-separated decimal octets, each 0 to 255. PopulateDataArray uses Match
		/// rather than an anchored test, so a match anywhere in the server address counts.
		/// </summary>
		public const string IPV4AddressExpression = @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";

		private readonly ITimeProvider _timeProvider;
		private readonly TCPServerConfiguration _tcpConfig;
        private readonly ILicenseManager _licenseManager;
        private readonly ILicenseDirector _licenseDirector;
        /// <summary>
        /// Stays 0 until PrepareAsync reads a license. This value, not the record's own fields,
        /// becomes the card-format byte in the header.
        /// </summary>
        private PanelAllowedCardFormats _licensedCardFormats = 0;

        public ELE8PanelConfigTableFormatter(ILicenseManager licenseManager, ITimeProvider timeProvider, ILicenseDirector licenseDirector, TCPServerConfiguration tcpConfig, uint panelId) : base(panelId)
		{
			_licenseManager = licenseManager;
			_tcpConfig = tcpConfig;
			_timeProvider = timeProvider;
            _licenseDirector = licenseDirector;
        }

        /// <summary>
        /// The whole table lives in this one bank, so it is both the first bank of the packet walk
        /// and LastBankNumber.
        /// </summary>
        public override int StartBank => 0x74;

        public override async Task PrepareAsync(Guid tenantId, Db.Customer customer)
        {
            // Any exception from the license lookup is dropped, and the previous mask stays in
            // place, which is 0 on a fresh instance.
            try
            {
                var license = await _licenseDirector.GetLicense(tenantId, customer, false);
                _licensedCardFormats = license.CardFormatsSupported;
            }
            catch (Exception)
            {
            }
        }

		public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ELE8PanelConfigTableCollection data)
		{
			var panelConfig = data.FirstOrDefault();
			// Only the first record of the collection is used, and an empty collection stops the
			// build here.
			if (panelConfig == null) throw new InvalidOperationException("Panel Configuration Contains No Data");
			
			// These defaults are written back into the caller's record, so they persist after the
			// call.
			if (string.IsNullOrEmpty(panelConfig.PanelIpAddress)) panelConfig.PanelIpAddress = "0.0.0.0";
			if (string.IsNullOrEmpty(panelConfig.PanelSubnetMask)) panelConfig.PanelSubnetMask = "255.255.255.0";
			if (string.IsNullOrEmpty(panelConfig.GatewayIpAddress)) panelConfig.GatewayIpAddress = "0.0.0.0";
			if (string.IsNullOrEmpty(panelConfig.DnsIpAddress)) panelConfig.DnsIpAddress = "8.8.8.8";
			if (string.IsNullOrEmpty(panelConfig.ServerAddress)) panelConfig.ServerAddress = "0.0.0.0";

			var cardFormat = _licensedCardFormats;
			var connectionMode = (Regex.Match(panelConfig.ServerAddress, "^" + IPV4AddressExpression + "$").Success ? ServerConnectWithMode.IPAddress : ServerConnectWithMode.HostName);
			// The stream wraps the existing TableRawByte buffer, so writes land directly in the
			// table and cannot grow it past its length.
			using (MemoryStream stream = new MemoryStream(TableRawByte))
			{
				ByteWriter.WriteTo(stream, true, writer =>
				{
                    var timeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(panelConfig.TimeZone);
					PanelTimeSettings settings = DaylightSavings.GetPanelTimeSettings(timeZone, _timeProvider.UtcNow());
					// The standard offset is stored in half-hour units, so -5 hours becomes -10
					// and +5.5 hours becomes 11.
					int offset = (int)(settings.StandardOffset.TotalHours * 2);
					var transition = settings.DaylightSavingsTransition;

					// A PullFromServerEner8 panel gets a fixed address instead of its own IP. The
					// port falls back to ListenPort unless OverridePort is positive.
					writer
						.WriteInt(panelConfig.PanelId)
						.WriteIP(panelConfig.PanelConnectionMode == (byte)TCPConnectionMode.DHCP ? "1.1.1.1" : panelConfig.PanelIpAddress)
						.WriteIP(connectionMode == ServerConnectWithMode.IPAddress ? panelConfig.ServerAddress : "0.0.0.0")
                        .WriteShort(_tcpConfig.OverridePort > 0 ? _tcpConfig.OverridePort : _tcpConfig.ListenPort)
						.WriteShort(panelConfig.PanelPassword)
						.WriteByte(panelConfig.PanelConnectionMode)
						.WriteByte(panelConfig.RunMode)
						.WriteByte((byte)connectionMode)
						.WritePadding(1)
						.WriteByte((byte)cardFormat)
						.WriteByte(panelConfig.LCDBackLightMode)
						.WriteByte(panelConfig.LCDBackLightDuty)
						.WriteByte(panelConfig.LCDBackLightOnTime)
						.WriteBool(panelConfig.TamperSensorEnabled)
						.WriteByte(panelConfig.TamperSensorThreshhold)
						.WriteShort(offset)
						.WriteBool(transition != null);

					// Each daylight-saving transition becomes three bytes: month, a nibble byte of
					// day of week and week in month, and hour. A week number above 4 is written as
					// 0.
					if (transition != null)
						writer.WriteBytes(new byte[] {
							(byte)transition.Item1.Month,
							new Nibble((int)transition.Item1.DayOfWeek, Data.Helpers.DateHelpers.GetWeekInMonth(transition.Item1) > 4 ? 0 : Data.Helpers.DateHelpers.GetWeekInMonth(transition.Item1)).values,
							(byte)transition.Item1.Hour,
							(byte)transition.Item2.Month,
							new Nibble((int)transition.Item2.DayOfWeek, Data.Helpers.DateHelpers.GetWeekInMonth(transition.Item2) > 4 ? 0 : Data.Helpers.DateHelpers.GetWeekInMonth(transition.Item2)).values,
							(byte)transition.Item2.Hour });
					else writer.WriteBytes(new byte[] { 1, 1, 1, 1, 1, 12 });

					writer.WriteByte((byte)panelConfig.AesFlag)
						.WriteBool(panelConfig.IntegratedMotionEnabled)
						.WriteByte(panelConfig.MotionTotalSampling)
						.WriteByte(panelConfig.MotionOnDetections)
						.WriteByte(panelConfig.MotionOffDetections)
						.WriteByte(panelConfig.MotionMinimumHoldTime)
						.WriteByte(panelConfig.ForcedOpenBuzzerAdditionalTime)
						.WriteByte(panelConfig.ForcedOpenBlockingTimeAfterDoorClosed)
						.WriteByte((byte)GetPanelFlags(panelConfig))
						.WriteIP(panelConfig.PanelConnectionMode == (byte)TCPConnectionMode.DHCP ? "255.255.255.0" : panelConfig.PanelSubnetMask)
						.WriteIP(panelConfig.PanelConnectionMode == (byte)TCPConnectionMode.DHCP ? "0.0.0.0" : panelConfig.GatewayIpAddress)
						.WriteIP(panelConfig.PanelConnectionMode == (byte)TCPConnectionMode.DHCP ? "8.8.8.8" : panelConfig.DnsIpAddress)
						.WriteByte(panelConfig.HTTPServerMode)
						.WriteByte(panelConfig.WifiNetworkType)
						.WriteByte(panelConfig.WifiSecurityType)
						.WriteByte(CalculateWifiBitFieldValues(panelConfig))
						.WriteByte(0)
						.WriteByte((byte)GetPanelFlags2(panelConfig))
						.WriteByte(0)
						.WriteByte(0);

					// Skip To 64 bytes.
					writer.MoveToPos(64);

					// The key field is 32 bytes at offset 64. With no encryption, it is filled
					// with 0xFF.
					if (panelConfig.AesFlag == AESMode.Disabled)
						writer.WriteString("", 32, 0xFF);
					else if (string.IsNullOrEmpty(panelConfig.AesKey)) // Generate Key.
					    writer.WriteString(Guid.NewGuid().ToString("N"), 32, 0);
					else // Use Given Key.
						writer.WriteString(panelConfig.AesKey);

					// Fixed layout: area name at 96, panel name at 0x80, both 32 bytes
					// zero-filled, then a 64-byte host name at 0xA0. The eight card-format bytes
					// follow it at 0xE0.
					writer
						.MoveToPos(96)
						.WriteString(panelConfig.AreaName, 32, 0)
						.MoveToPos(0x80)
						.WriteString(panelConfig.PanelName, 32, 0)
						.MoveToPos(0xA0)
						.WriteString(connectionMode == ServerConnectWithMode.IPAddress ? String.Empty : panelConfig.ServerAddress, 64, 0)
						.WriteByte(GetCardFormat32_26(panelConfig), "cardFormat32_26")
						.WriteByte(GetCardFormat36_34(panelConfig), "cardFormat36_34")
						.WriteByte(GetCardFormat40_37(panelConfig), "cardFormat40_37")
						.WriteByte(0x00, "cardFormatReserved1")
						.WriteByte(0x00, "cardFormatReserved2")
						.WriteByte(0x00, "cardFormatReserved3")
						.WriteByte(0x00, "cardFormatReserved4")
						.WriteByte(0x00, "cardFormatReserved5");

					// The passphrase is decrypted only at write time, and a missing passphrase
					// writes null into the 63-byte zero-filled field at 0x100.
					writer
						.MoveToPos(0x100)
						.WriteString(string.IsNullOrEmpty(panelConfig.WifiPassphrase) ? null : panelConfig.WifiPassphrase.AsDecrypted(), 63, 0x00);
				}, $"ELEV_PanelConfig_{PanelId}");
			}

			// The second helper adjusts the sector count taken from the per-sector word counts.
			// GetTablePackets later sends that count in every packet header.
			NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
			NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
			LastBankNumber = (byte)StartBank;
			LastSectorNumberOfTheLastBank = 0;
			// The last sector index is count minus one, so three sectors give 2. With no valid
			// sectors, it stays 0.
			if (NumOfValidSectorsInBank > 0)
				LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
		}

		private enum PanelFlags : byte
		{
			RESET_APB_MIDNIGHT = 0x01,
			Vertex36BitFormat = 0x02,
			Reserved = 0x04,
			Fairway37BitFormat = 0x08,
			Indala37BitFormat = 0x10,
			CSN32BitFormat = 0x40,
			CSN32BitType2Format = 0x80,
		}

		private enum PanelFlags2 : byte
		{
			ENABLE_USER_DISABLE_FEATURE = 0x01,
			HID34BITC10001Format = 0x02,
			HELD_OPEN_EXTBUZZER_DRIVE_MODE = 0x08,
			IGNORE_SITE_CODE = 0x10,
			ExtendedCardFormats = 0x80
		}

		/* 
		 * 
		 *		bit 0 : Reset APB midnight
				bit 1 : Vertex 36 bit format
				bit 2 : Reserved
				bit 3 : Fairway 37 bit format
				bit 4 : Indala 37 bit format
				bit 5 : Reserved
				bit 6 : CSN 32 bit format
				bit 7 : CSN 32 bit Type 2 format
		 */
		private PanelFlags GetPanelFlags(ELE8PanelConfigTable panelConfig)
		{
			PanelFlags result = 0;

			return result;
		}

		/*
		 * 
		 * 	bit 0: Enable user disable feature
			bit 1: HID 34bit C1000 1/x format
			bit 2: Reserved
			bit 3: Held open external buzzer drive mode (0=Continuous, 1=pulse 1 sec on/off)
			bit 4: Ignore site code (0=use site code, 1=ignore site code)
			bit 5: Reserved
			bit 6: Reserved
			bit 7: Extended Card Formats Enabled
		 */
		private PanelFlags2 GetPanelFlags2(ELE8PanelConfigTable panelConfig)
		{
			PanelFlags2 result = 0;
			result |= PanelFlags2.ENABLE_USER_DISABLE_FEATURE;
			if (panelConfig.ContinuousHeldOpenBuzzer)
				result |= PanelFlags2.HELD_OPEN_EXTBUZZER_DRIVE_MODE;
			if (panelConfig.IgnoreSiteCode)
				result |= PanelFlags2.IGNORE_SITE_CODE;
			result |= PanelFlags2.ExtendedCardFormats;
			return result;
		}

		/// <summary>
		/// Packs the 26-bit and 32-bit format choices into one byte through Nibble. The two format
		/// helpers below follow the same pattern.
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
			// Only the 37-bit choice is stored, and the other half of the byte is always zero.
			nibble.SetValue((int)panelConfig.CardFormat37Bit, 0x00);
			return nibble.values;
		}

		public override IEnumerable<TablePacket> GetTablePackets()
		{
			// The walk starts at sector 0 of StartBank and follows GetTheNextBankSector until it
			// returns null.
			byte currentBank = (byte)StartBank;
			byte currentSector = 0x00;

			List<TablePacket> packets = new List<TablePacket>();

			Tuple<byte, byte> nextPair = null;
			UInt32 PanelMessageID = 1;

			do
			{
				if (nextPair != null)
				{
					currentBank = nextPair.Item1;
					currentSector = nextPair.Item2;
				}

				// Sectors with no valid words produce no packet, but PanelMessageID still
				// advances, so each ID tracks the position in the walk.
				if (NumOfValidWordsInSector[currentSector] != 0)
				{
					TablePacket i = new TablePacket(PanelId, ServerPacketType.UpdateFlashPanelCfgTable, PanelPacketType.UpdateFlashPanelCfgTable_Ack, PanelPacketType.UpdateFlashPanelCfgTable_Nack, PanelMessageID);
					// The four-byte header is bank, sector, total valid sectors and this sector's
					// word count.
					var headerInfo = new byte[] { currentBank, currentSector, NumOfValidSectorsInBank, NumOfValidWordsInSector[currentSector] };
					i.InitPayloadBuffer(headerInfo.Length, (int)NumOfValidWordsInSector[currentSector]*2);
					var dataBuffer = new byte[NumOfValidWordsInSector[currentSector] * 2];
					for (int j = 0; j < dataBuffer.Length; j++)
						dataBuffer[j] = TableRawByte[(currentSector << 8) + j];

					i.SetPayloadHeader(headerInfo);
					i.SetPayload(dataBuffer);

					i.SetPacketIdentifiers(PanelMessageID, currentBank, currentSector);
					packets.Add(i);
				}

				var thenextpair = GetTheNextBankSector(currentBank, currentSector);
				// If the next pair repeats the previous one, the walk would never end, so this
				// throws instead.
				if ((thenextpair != null) && (nextPair != null))
					if ((thenextpair.Item1 == nextPair.Item1) && (thenextpair.Item2 == nextPair.Item2))
						throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

				nextPair = thenextpair;

				PanelMessageID++;

				if (nextPair == null)
					break;
			}

			while (true);

			return packets;
		}

		public uint IPAddressToInt(string ipAddress)
		{
			string[] splitParts = ipAddress.Split('.');
			uint ipresult = ((uint)byte.Parse(splitParts[3])) << 24;
			ipresult |= ((uint)byte.Parse(splitParts[2])) << 16;
			ipresult |= ((uint)byte.Parse(splitParts[1])) << 8;
			ipresult |= byte.Parse(splitParts[0]);
			return ipresult;
		}

		private enum BitFieldValues : byte
		{
			HIDDEN_SSID = 0x01,               //0000 0001
			NO_POWER_SAVING = 0x02,			  //0000 0010
		}
		
		/// <summary>
		/// Hidden SSID sets bit 0 and disabled power saving sets bit 1, so both together give 0x03.
		/// </summary>
		public byte CalculateWifiBitFieldValues(ELE8PanelConfigTable config)
		{
			BitFieldValues result = 0;
			if (config.WifiDisablePowerSaving) result |= BitFieldValues.NO_POWER_SAVING;
			if (config.WifiHiddenSSID) result |= BitFieldValues.HIDDEN_SSID;
			return (byte) result;
		}
	}
}

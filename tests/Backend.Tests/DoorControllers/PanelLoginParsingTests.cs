/*
 * Hand-built byte bodies go to the static PopulateFieldsFromData parsers of the prelogin, login
 * and bootloader-version commands, and each test checks the fields they return. A 50-byte prelogin
 * body parses as the new format, and a 38-byte body as the old format, which has no OEM partner.
 * Version strings are checked for the testing-build nibble. The elevator user table formatter's
 * packed expiry is read back from its private buffer.
 */
using System;
using ProtectorNet.ByteTable;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using Xunit;

namespace Backend.Tests.DoorControllers;

// A panel opens its session with Prelogin (MAC, name, firmware, addresses, OEM byte) and Login
// (counts, firmware, clock, AES mode); the comm server reads both with these parsers.
public class PanelLoginParsingTests
{
    /// <summary>
    /// Shared by the tests but only ever copied from, so no test changes what another test sees.
    /// </summary>
    private static readonly byte[] Mac = { 0x00, 0x11, 0x22, 0x33, 0x44, 0xAA };

    [Fact]
    public void New_format_prelogin_gives_mac_firmware_and_oem_partner()
    {
        var body = new byte[50];
        Mac.CopyTo(body, 0);
        BitConverter.GetBytes(0x25123102u).CopyTo(body, 22);   // firmware 2025-12-31, type 0, major 2
        body[39] = 0x10;                                        // OEM partner 1 in bits 4..6

        var prelogin = PreLoginPanelCommand.PopulateFieldsFromData(body);

        Assert.True(prelogin.IsNewFormat);
        // Strips colons and dashes and uppercases, so this holds whatever separator and case the
        // parser emits.
        Assert.Equal("0011223344AA", prelogin.MacAddress.Replace(":", "").Replace("-", "").ToUpperInvariant());
        Assert.Equal(new DateTime(2025, 12, 31), prelogin.FirmwareVersion.FirmwareDate.Date);
        Assert.Equal(FirmwareDeviceType.ODM, prelogin.FirmwareVersion.TypeOfDevice);
        Assert.Equal(OEMPartner.Valnebex, prelogin.OEMPartner);

        // Low nibble 9: the top bit marks a testing build, the lower three bits its major version 1.
        var testing = new FirmwareVersion();
        testing.SetValue("25123109");
        Assert.Equal((1u, FirmwareVersion.FirmwareMode.Testing), (testing.MajorVersion, testing.Mode));
        // The same low nibble as above, checking that the bootloader version reads the mode bits
        // the same way as the firmware version.
        var bootloader = new ProtectorNet.BootLoaderVersion("05031579");
        Assert.Equal((1u, FirmwareVersion.FirmwareMode.Testing), (bootloader.MajorVersion, bootloader.Mode));
    }

    [Fact]
    public void Old_format_prelogin_has_no_oem_partner()
    {
        var body = new byte[38];
        Mac.CopyTo(body, 0);

        var prelogin = PreLoginPanelCommand.PopulateFieldsFromData(body);

        Assert.False(prelogin.IsNewFormat);
        Assert.Equal(OEMPartner.Unspecified, prelogin.OEMPartner);
    }

    [Fact]
    public void Login_gives_the_panel_counts_and_its_aes_mode()
    {
        var body = new byte[98];
        Mac.CopyTo(body, 0);
        // Sets four count bytes, but only the door count 2 and input count 4 are asserted.
        body[70] = 2; body[71] = 2; body[72] = 2; body[73] = 4;
        BitConverter.GetBytes(0x25123102u).CopyTo(body, 76);
        var now = DateTime.UtcNow;
        // Writes the panel clock at offset 84 as year minus 2000, month, day, hour, minute and
        // second.
        new[] { (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second }.CopyTo(body, 84);
        body[92] = 2;

        var login = LoginPanelCommand.PopulateFieldsFromData(body, true);

        Assert.Equal(2u, login.NumberOfDoors);
        Assert.Equal(4u, login.NumberOfInputs);
        Assert.Equal(AESMode.Enabled256Bit, login.AesMode);
    }

    [Fact]
    public void Bootloader_version_reply_of_2005_gives_its_date()
    {
        var reply = BitConverter.GetBytes(0x05031571u);          // bootloader 2005-03-15, type 7, major 1

        var command = WhatsYourBootLoaderVersionPanelCommand.PopulateFieldsFromData(reply);

        Assert.Equal(new DateTime(2005, 3, 15), command.BootloaderVersion.Date);
    }

    [Fact]
    public void Elevator_user_table_packs_the_expiry_in_site_time()
    {
        // 2025-01-01 02:00 UTC is 2024-12-31 21:00 at a UTC-5 site.
        var site = TimeZoneInfo.CreateCustomTimeZone("UTC-5", TimeSpan.FromHours(-5), "UTC-5", "UTC-5");
        var formatter = new ELE8UserTableFormatter(1);
        formatter.PopulateDataArray(Guid.Empty, null!, site, new ELE8UserTableCollection(new[] { new ELE8UserTable { SiteCode = 0, CardNumber = 1, ExpiresOn = new DateTime(2025, 1, 1, 2, 0, 0) } }));

        // The packed bytes are taken from the private field userTableRawByte by reflection, so
        // renaming that field breaks this test.
        var raw = (byte[])typeof(ELE8UserTableFormatter).GetField("userTableRawByte", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(formatter)!;
        // Bytes 9 to 11 form a little-endian 24-bit value holding year 24 at bit 17, month 12 at
        // bit 13, day 31 at bit 8 and hour 21 at bit 3, which is 3252136.
        Assert.Equal(24 << 17 | 12 << 13 | 31 << 8 | 21 << 3, raw[9] | raw[10] << 8 | raw[11] << 16);
    }
}

using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Parsed view of a panel login payload. Instances come only from PopulateFieldsFromData, which
    /// picks the old or new byte layout from the caller's flag and the payload length.
    /// </summary>
    public class LoginPanelCommand
    {
        /// <summary>
        /// We changed the login message part way through the R3.x series firmware to bring it into conformance as much as possible with the API.
        /// The previous length was 81, so if the length is shorter than 97, we assume it's an old format and otherwise we parse the new format
        /// </summary>
        private const int NEW_FORMAT_MIN_LEN = 97;

        /// <summary>
        /// Private constructor to prevent direct construction since this object needs to be populated by a command class and is capable of throwing exceptions
        /// </summary>
        private LoginPanelCommand() {         }

        /// <summary>
        /// This property returns the MAC address of the system that logged in
        /// </summary>
        public string MacAddress { get; protected set; }

        /// <summary>
        /// The name of the panel  
        /// </summary>
        public string PanelName { get; set; }

        /// <summary>
        /// This property is the configured panel name
        /// </summary>
        public string AreaName { get; protected set; }

        /// <summary>
        /// This property returns the version of the firmware the panel is using
        /// </summary>
        public FirmwareVersion FirmwareVersion { get; protected set; }

        /// <summary>
        /// Mask of bits that carry special info during the Login command.
        /// </summary>
        public LoginBitField BitField { get; protected set; }

        /// <summary>
        /// This property returns the number of doors supported by this node
        /// </summary>
        public uint NumberOfDoors { get; protected set; }

        /// <summary>
        /// This property returns the number of readers supported by this node
        /// </summary>
        public uint NumberOfReaders { get; protected set; }

        /// <summary>
        /// This property returns the number of relays supported by this node
        /// </summary>
        public uint NumberOfRelays { get; protected set; }

        /// <summary>
        /// This property returns the number of inputs supported by this node
        /// </summary>
        public uint NumberOfInputs { get; protected set; }

        /// <summary>
        /// This property returns the offset from the UTC time of the controllers configured time zone
        /// </summary>
        public short TimeZoneUTCOffset { get; protected set; }

        /// <summary>
        /// This property return the controllers date and time when the login command is processed
        /// </summary>
        public DateTime LoginTime { get; protected set; }

        /// <summary>
        /// This property returns the current date and time on the COmmunications server that is processing this Login command
        /// </summary>
        public DateTime ServerTime { get; protected set; }

        /// <summary>
        /// This property returns true if DST is enabled. The local time on the panel will vary by an hour twice a year if DST is enabled
        /// </summary>
        public bool DSTEnabled { get; protected set; }

        /// <summary>
        /// This property returns the date the panel will start observing DST
        /// </summary>
        public DateTime DSTStartDate { get; protected set; }

        /// <summary>
        /// This property returns the date the controller is next going to stop observing daylight savings time
        /// </summary>
        public DateTime DSTStopDate { get; protected set; }

        /// <summary>
        /// This property returns whether or not we are currently observing Daylight Savings
        /// </summary>
        public bool DSTActive { get; set; }

        /// <summary>
        /// This property returns true if the panel's time is within 5 seconds of the Comm server's time.
        /// </summary>
        public bool PanelTimeInSync { get; set; }

        /// <summary>
        /// This property tells whether the received login contained the new or legacy format. We know that if the login is shorter than
        /// the minimum length supported in the new format (97) it cannot contain data in the new format.
        /// </summary>
        public bool NewFormat { get; set; }

        /// <summary>
        /// In the new format, login message contains the encryption status.
        /// In old format, left unset.
        /// </summary>
        public AESMode AesMode { get; set; }

        /// <summary>
        /// This method tests to see if this controller is running a newer version than a given max version
        /// </summary>
        /// <param name="maxVersion">This is the version to test against</param>
        /// <returns>true if the given firmware version is newer</returns>
        public bool FirmwareNewerThanCommServer(FirmwareVersion maxVersion)
        {
            // Uses the FirmwareVersion comparison operators, so the result depends on how that
            // type orders versions.
            return FirmwareVersion > maxVersion;
        }

        /// <summary>
        /// This method tests to see if this controller is running on older firmware than a given min version
        /// </summary>
        /// <param name="minVersion">This is the version to test against</param>
        /// <returns>true if the given firmware is older</returns>
        public bool FirmwareOlderThanCommServer(FirmwareVersion minVersion)
        {
            return FirmwareVersion < minVersion;
        }


        /// <summary>
        /// Parses the "old" login format.
        /// </summary>
        private static void ParseOldLogin(ByteParser context, LoginPanelCommand obj)
        {
            // Legacy layout: area name sits at offset 38 and panel name at offset 6, the reverse
            // of the new layout's ordering.
            obj.NewFormat = false;
            // Server time is captured before parsing so the sync check below compares against the
            // moment of receipt.
            obj.ServerTime = DateTime.UtcNow;

            obj.MacAddress = context.MoveTo(0).ReadMacAddress();
            obj.AreaName = context.MoveTo(38).ReadString(16);
            obj.PanelName = context.MoveTo(6).ReadString(16);

            // From offset 70 the fields are read in sequence, so every Skip and read width must
            // stay in this exact order.
            context.MoveTo(70);                                   //The 70th byte of the payload is where things get hairy...            
            obj.NumberOfDoors = context.ReadByte();
            obj.NumberOfReaders = context.ReadByte();            
            obj.NumberOfRelays = context.ReadByte();
            obj.NumberOfInputs = context.ReadByte();
            context.Skip(2);
            obj.FirmwareVersion = context.ReadFirmwareVersion();
            obj.TimeZoneUTCOffset = context.ReadInt16();
            context.Skip(2);
            obj.DSTEnabled = context.ReadBool();
            obj.DSTStartDate = context.ReadDSTDateTime();
            obj.DSTStopDate = context.ReadDSTDateTime();
            obj.DSTActive = context.ReadBool();
            // The offset is counted in half hours and is subtracted to get UTC; an offset of -10
            // (UTC-5) adds 5 hours.
            obj.LoginTime = context.ReadLoginDateTime().AddHours(((obj.TimeZoneUTCOffset / 2.0) * -1));
            // Active DST moved the panel clock forward an hour, so it is taken back out to compare
            // with UTC server time.
            if (obj.DSTEnabled && obj.DSTActive)
                obj.LoginTime = obj.LoginTime.AddHours(-1.0);

            // In sync means within plus or minus 5 seconds inclusive; 5.0 seconds counts as in
            // sync, 5.1 does not.
            var secondsOff = (obj.LoginTime - obj.ServerTime).TotalSeconds;
            obj.PanelTimeInSync = (secondsOff > 5 || secondsOff < -5) ? false : true;
        }

        /// <summary>
        /// Parses the "new" login format.
        /// </summary>
        private static void ParseLogin(ByteParser context, LoginPanelCommand obj)
        {
            obj.NewFormat = true;
            obj.ServerTime = DateTime.UtcNow;

            obj.MacAddress = context.MoveTo(0).ReadMacAddress();
            obj.AreaName = context.MoveTo(6).ReadString(16);
            obj.PanelName = context.MoveTo(21).ReadString(16);

            context.MoveTo(68);                              
            // An unrecognised value leaves BitField at its default instead of throwing.
            if (Enum.TryParse(context.ReadByte().ToString(), out LoginBitField bf))
                obj.BitField = bf;

            context.Skip();
            obj.NumberOfDoors = context.ReadByte();
            obj.NumberOfReaders = context.ReadByte();
            obj.NumberOfRelays = context.ReadByte();
            obj.NumberOfInputs = context.ReadByte();
            context.Skip(2);
            obj.FirmwareVersion = context.ReadFirmwareVersion();
            context.Skip(2);
            obj.TimeZoneUTCOffset = context.ReadInt16();
            // Same half-hour offset conversion as the legacy layout.
            obj.LoginTime = context.ReadLoginDateTime().AddHours((obj.TimeZoneUTCOffset / 2.0) * -1);

            // This byte is consumed only to advance the cursor to the DST flag.
            context.ReadByte();
            int dst = context.ReadByte();
            // The DST flag here adds an hour, whereas the legacy layout subtracts one; keep each
            // layout's sign as it is.
            if (dst > 0)
                obj.LoginTime = obj.LoginTime.AddHours(1);

            var secondsOff = (obj.LoginTime - obj.ServerTime).TotalSeconds;
            obj.PanelTimeInSync = (secondsOff > 5 || secondsOff < -5) ? false : true;

            // The AES mode byte follows the clock fields, so it must be read after the DST byte.
            obj.AesMode = context.ReadEnum<AESMode>();
            context.Skip(5);
        }

        /// <summary>
        /// This method populates a new instance of the class with the data contained in the given byte array
        /// </summary>
        /// <param name="data">The data to based the new instance of this class on</param>
        /// <param name="newFormat">True if the login is in new format, false otherwise.</param>
        /// <returns>A new instance of the class populated with the contents of the given byte array</returns>
        public static LoginPanelCommand PopulateFieldsFromData(byte[] data, bool newFormat)
        {
            return ByteParser.MapTo(new LoginPanelCommand(), data, (context, obj) =>
            {
                // A payload shorter than 97 bytes is parsed as legacy even when the caller asks
                // for the new format, because the new fields could not fit.
                if (!newFormat || data.Length < NEW_FORMAT_MIN_LEN)
                    ParseOldLogin(context, obj);
                else
                    ParseLogin(context, obj);
            });
        }
    }
}

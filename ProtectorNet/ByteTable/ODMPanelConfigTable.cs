using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.NetworkingHeleprs;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Runtime.Serialization;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Panel settings that the formatter packs into the byte table. Several string lengths and
    /// numeric ranges here match the sizes of the fields they are written into, so a longer or
    /// larger value would not fit.
    /// </summary>
    [DataContract]
    public class ODMPanelConfigTable : IValidatableObject
    {
        /// <summary>
        /// ServerAddress starts as an IPv4 string, so an untouched model is written in IP-address
        /// mode. AesKey, PanelName and AreaName start empty instead of null.
        /// </summary>
        public ODMPanelConfigTable()
        {
            ServerAddress = "0.0.0.0";
            // PanelSubnetMask, GatewayIpAddress, DnsIpAddress, WifiSSID, WifiPassphrase and
            // TimeZone are not set here and stay null.
            PanelIpAddress = "0.0.0.0";
            AesKey = string.Empty;
            // Required on PanelName rejects this empty string, so a name must still be assigned;
            // AreaName has no Required and may stay empty.
            PanelName = string.Empty;
            AreaName = string.Empty;
        }

        /// <summary>
        /// Validator.TryValidateObject runs this only after the attribute checks pass, so a bad
        /// PanelIpAddress is reported only once every other field is valid.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> validationResults = new List<ValidationResult>();

            // Only static mode checks the panel address; in any other mode PanelIpAddress is not
            // looked at, even if its text is not an address.
            if (this.PanelConnectionMode == (byte)TCPConnectionMode.Static)
            {
                IPAddress ipAddress;
                // Null or empty text fails at once; otherwise the text passes through
                // RemoveLeadingZerosOnIP before IPAddress.TryParse, and a failure adds one result
                // tied to the PanelIpAddress member. TryParse also accepts IPv6 text, so such a
                // value passes here.
                if (string.IsNullOrEmpty(this.PanelIpAddress) || !IPAddress.TryParse(MacAndIPFormatter.RemoveLeadingZerosOnIP(this.PanelIpAddress), out ipAddress))
                    validationResults.Add(new ValidationResult(Lang.Validation.InvalidIPAddress,new List<string>{"PanelIpAddress"}));        
            }
            
            // An empty list means the static-address rule found nothing.
            return validationResults;
        }

        /// <summary>
        /// Required on a value-type property never fails, because it always has a value; the Range
        /// attribute is what rejects 0.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(1, int.MaxValue)]
        public int CustomerId { get; set; }

        /// <summary>
        /// 32 matches the 32-byte area-name slot at offset 96.
        /// </summary>
        [DataMember]
        [StringLength(32, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        public string AreaName { get; set; }

        /// <summary>
        /// Required and the 32-character cap both apply, so the empty name from the constructor
        /// fails and a 33-character name fails too.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [StringLength(32, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        public string PanelName { get; set; }

        /// <summary>
        /// Same pattern as CustomerId: the 0 a new object holds is rejected by the range.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(1, int.MaxValue)]
        public int PanelId { get; set; }

        /// <summary>
        /// Has no attribute of its own; it is checked only by Validate, and only in static mode.
        /// </summary>
        [DataMember]
        public string PanelIpAddress { get; set; }

        /// <summary>
        /// No format check is made on the subnet mask, gateway or DNS strings.
        /// </summary>
        [DataMember]
        public string PanelSubnetMask { get; set; }

        [DataMember]
        public string GatewayIpAddress { get; set; }

        [DataMember]
        public string DnsIpAddress { get; set; }


        /// <summary>
        /// EnumDataType rejects byte values that TCPConnectionMode does not accept, and Validate
        /// compares this byte with TCPConnectionMode.Static.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [EnumDataType(typeof(TCPConnectionMode))]
        public byte PanelConnectionMode { get; set; }

        /// <summary>
        /// 64 matches the server-name slot the formatter writes at offset 160.
        /// </summary>
        [DataMember]
        [StringLength(64, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        public string ServerAddress { get; set; }


        /// <summary>
        /// A new object has port 0, which this range rejects, so a port must be set before
        /// validation passes.
        /// </summary>
        [DataMember]
        [Range(1, 65535, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int ServerPort { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [EnumDataType(typeof(PanelAllowedCardFormats))]
        public byte AllowedCardFormatFlag { get; set; }

        /// <summary>
        /// Holds an AESMode directly; EnumDataType catches undefined values cast into the enum.
        /// </summary>
        [DataMember]
        [EnumDataType(typeof(AESMode))]
        public AESMode AesFlag { get; set; }

        /// <summary>
        /// Has no DataMember, so DataContract serialization leaves the key out; the 16-character
        /// cap still applies whenever the object is validated.
        /// </summary>
        [StringLength(16, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        public string AesKey { get; set; }

        /// <summary>
        /// 0–9999 fits the signed 16-bit field the formatter writes this into.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(0, 9999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int PanelPassword { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [EnumDataType(typeof(PanelRunMode))]
        public byte RunMode { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [EnumDataType(typeof(LcdBackLightMode))]
        public byte LCDBackLightMode { get; set; }

        /// <summary>
        /// 0–100 keeps the formatter's byte cast exact, as does the same range on LCDBackLightDuty.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(0, 100, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int LCDBackLightOnTime { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(0, 100, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int LCDBackLightDuty { get; set; }

        /// <summary>
        /// Required rejects the null a new object carries here as well as empty text; nothing
        /// checks that the value names a real time zone.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public string TimeZone { get; set; }

        /// <summary>
        /// Enabling the sensor needs no other field; TamperSensorThreshhold is range-checked
        /// whether or not this is on.
        /// </summary>
        [DataMember]
        public bool TamperSensorEnabled { get; set; }

        /// <summary>
        /// 0–255 is exactly the range of the byte the formatter writes.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int TamperSensorThreshhold { get; set; }
        
        /// <summary>
        /// The motion counts below are range-checked even when this is false.
        /// </summary>
        [DataMember]
        public bool IntegratedMotionEnabled { get; set; }

        /// <summary>
        /// DefaultValue is metadata only: a new object still starts with 0 here, which the 1–16
        /// range rejects.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(1, 16, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DefaultValue((short)8)]
        public short MotionTotalSampling { get; set; }

        /// <summary>
        /// Like MotionTotalSampling, this starts at 0 and must be set to 1–16 to pass.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(1, 16, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public short MotionOnDetections { get; set; }

        /// <summary>
        /// Unlike the on count, 0 is allowed here and the cap is 15.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(0, 15, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public short MotionOffDetections { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public short MotionMinimumHoldTime { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public short ForcedOpenBuzzerAdditionalTime { get; set; }

        /// <summary>
        /// Capped at 10, well below the 255 allowed for the buzzer time above.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(0, 10, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public short ForcedOpenBlockingTimeAfterDoorClosed { get; set; }

        [DataMember]
        public bool TripleSwipeEnabled { get; set; }

        [DataMember]
        public bool KeypadEnabled { get; set; }

        [DataMember]
        public bool BackToBackFilterEnabled { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [EnumDataType(typeof(HTTPServerRunMode))]
        public byte HTTPServerMode { get; set; }

        /// <summary>
        /// No length or content check is made on the SSID.
        /// </summary>
        [DataMember]
        public string WifiSSID { get; set; }

        /// <summary>
        /// The formatter calls AsDecrypted on a non-empty value and writes the result into a
        /// 63-byte slot.
        /// </summary>
        [DataMember]
        public string WifiPassphrase { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public bool WifiDisablePowerSaving { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public bool WifiHiddenSSID { get; set; }

        /// <summary>
        /// The Wi-Fi type and security bytes are enum-checked even when no SSID is set.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [EnumDataType(typeof(WifiNetworkType))]
        public byte WifiNetworkType { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [EnumDataType(typeof(WifiSecurityType))]
        public byte WifiSecurityType { get; set; }

        /// <summary>
        /// Sets IGNORE_SITE_CODE in the formatter's second flag byte.
        /// </summary>
        [DataMember]
        public bool IgnoreSiteCode { get; set; }

        [DataMember]
        public bool ContinuousHeldOpenBuzzer { get; set; }

        /// <summary>
        /// The card-format objects have neither DataMember nor validation attributes, so
        /// DataContract serialization skips them and the attribute checks do not look inside them.
        /// </summary>
        public CardFormat26Bit CardFormat26Bit { get; set; }

        public CardFormat32Bit CardFormat32Bit { get; set; }

        public CardFormat33Bit CardFormat33Bit { get; set; }

        public CardFormat34Bit CardFormat34Bit { get; set; }

        public CardFormat35Bit CardFormat35Bit { get; set; }

        public CardFormat36Bit CardFormat36Bit { get; set; }

        public CardFormat37Bit CardFormat37Bit { get; set; }

        public CardFormat39Bit CardFormat39Bit { get; set; }

        /// <summary>
        /// Sets SiteCode0To60000 in the formatter's second flag byte.
        /// </summary>
        [DataMember]
        public bool RemapSiteCode0 { get; set; }
    }
}

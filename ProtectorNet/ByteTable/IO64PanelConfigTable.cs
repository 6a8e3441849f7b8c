/*
 * Holds the configuration for one IO64 panel as a data-contract object whose properties carry
 * DataAnnotations rules for required fields, string lengths, numeric ranges and enum membership.
 * Validate adds the one cross-field rule, tying the panel IP address to the connection mode. The
 * constructor seeds the address and name strings so they start non-null. Only members marked
 * DataMember take part in DataContract serialization, so AesKey, MotionTotalSampling and the seven
 * card-format objects live in memory but are left out of serialized data.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ProtectorNet.Lang;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.CommonActors;
using System.ComponentModel;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class IO64PanelConfigTable : IValidatableObject
    {
        public IO64PanelConfigTable()
        {
            ServerAddress = "0.0.0.0";
            PanelIpAddress = "0.0.0.0";
            this.AesKey = string.Empty;
            this.PanelName = string.Empty;
            this.AreaName = string.Empty;

        }
        /// <summary>
        /// Covers the rule the attributes cannot express. When PanelConnectionMode is 0, the panel
        /// IP address must be present and must parse as an IP address; any other mode skips the
        /// check entirely. Under Validator.TryValidateObject, this method runs only after the
        /// property attributes pass.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            if (this.PanelConnectionMode == 0)
            {
                System.Net.IPAddress objIp;
                // A null or empty string fails without reaching the parser because the ||
                // short-circuits. Otherwise the text goes through RemoveLeadingZerosOnIP before
                // TryParse, and the failure is tagged with the member name PanelIpAddress so
                // callers can attach it to that field.
                if (string.IsNullOrEmpty(this.PanelIpAddress) || !System.Net.IPAddress.TryParse(ProtectorNet.NetworkingHeleprs.MacAndIPFormatter.RemoveLeadingZerosOnIP(this.PanelIpAddress), out objIp))
                    results.Add(new ValidationResult(Validation.InvalidIPAddress, new List<string>() { "PanelIpAddress" }));
            }
            return results;
        }
        /// <summary>
        /// The range starts at 1, so the 0 left by the constructor fails validation until a real
        /// customer id is assigned.
        /// </summary>
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int CustomerId { get; set; }
        /// <summary>
        /// Null passes StringLength, so AreaName is optional and only values longer than 32
        /// characters are rejected.
        /// </summary>
        [StringLength(32, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public string AreaName { get; set; }
        /// <summary>
        /// Unlike AreaName, PanelName is required as well as capped at 32 characters.
        /// </summary>
        [StringLength(32, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string PanelName { get; set; }
        /// <summary>
        /// Like CustomerId, must be at least 1; the collection orders rows by this value and checks
        /// it across rows.
        /// </summary>
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int PanelId { get; set; }
        /// <summary>
        /// No attribute applies here; Validate checks this address only in connection mode 0.
        /// </summary>
        [DataMember]
        public string PanelIpAddress { get; set; }
        /// <summary>
        /// The subnet, gateway and DNS addresses carry no validation at all.
        /// </summary>
        [DataMember]
        public string PanelSubnetMask { get; set; }
        [DataMember]
        public string GatewayIpAddress { get; set; }
        [DataMember]
        public string DnsIpAddress { get; set; }


        /// <summary>
        /// Stored as a byte but must equal a defined TCPConnectionMode value; Validate reads it to
        /// decide whether the IP check runs.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(TCPConnectionMode))]
        [DataMember]
        public byte PanelConnectionMode { get; set; }

        [StringLength(64, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public string ServerAddress { get; set; }
        
        /// <summary>
        /// 1 to 65535 is the usable TCP port range, so the default 0 fails.
        /// </summary>
        [Range(1, 65535, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int ServerPort { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(PanelAllowedCardFormats))]
        [DataMember]
        public byte AllowedCardFormatFlag { get; set; }

        
        /// <summary>
        /// Although the property is already typed as AESMode, EnumDataType still rejects integers
        /// cast to it that name no member.
        /// </summary>
        [EnumDataType(typeof(AESMode))]
        [DataMember]
        public AESMode AesFlag { get; set; }

        /// <summary>
        /// Without DataMember the key is not serialized; when set it must not exceed 16 characters.
        /// </summary>
        [StringLength(16, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        public string AesKey { get; set; }

        /// <summary>
        /// 0 to 9999 allows at most four decimal digits, so 1234 passes and 10000 fails.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Range(0, 9999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        public int PanelPassword { get; set; }
        
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(PanelRunMode))]
        [DataMember]
        public byte RunMode { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(LcdBackLightMode))]
        [DataMember]
        public byte LCDBackLightMode { get; set; }

        /// <summary>
        /// Both backlight timing values are limited to 0 through 100.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 100, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int LCDBackLightOnTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 100, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int LCDBackLightDuty { get; set; }
        
        /// <summary>
        /// Required, with no check that the text names a real time zone.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public string TimeZone { get; set; }

        [DataMember]
        public bool TamperSensorEnabled { get; set; }

        /// <summary>
        /// 0 to 255 fits in one byte even though the property is an int.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int TamperSensorThreshhold { get; set; }

        [DataMember]
        public bool IntegratedMotionEnabled { get; set; }

        /// <summary>
        /// DefaultValue only records 8 as metadata and does not assign it, so a new object holds 0,
        /// which the 1 to 16 range rejects. Without DataMember the value is also not serialized.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(1, 16, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue((short)8)]
        public short MotionTotalSampling { get; set; }

        /// <summary>
        /// Allows 1 to 16, while MotionOffDetections below allows 0 to 15. No rule ties either
        /// value to MotionTotalSampling.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(1, 16, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public short MotionOnDetections { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 15, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public short MotionOffDetections { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public short MotionMinimumHoldTime { get; set; }
        
        /// <summary>
        /// 0 to 255, so the value fits in one byte.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public short ForcedOpenBuzzerAdditionalTime { get; set; }

        /// <summary>
        /// Limited to 0 through 10.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 10, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public short ForcedOpenBlockingTimeAfterDoorClosed { get; set; }

        [DataMember]
        public bool TripleSwipeEnabled { get; set; }
        
        [DataMember]
        public bool KeypadEnabled { get; set; }

        [DataMember]
        public bool BackToBackFilterEnabled { get; set; }

        /// <summary>
        /// Must equal a defined HTTPServerRunMode value.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(HTTPServerRunMode))]
        [DataMember]
        public byte HTTPServerMode { get; set; }

        /// <summary>
        /// The SSID and passphrase carry no length or presence rules.
        /// </summary>
        [DataMember]
        public string WifiSSID { get; set; }

        [DataMember]
        public string WifiPassphrase { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public bool WifiDisablePowerSaving { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public bool WifiHiddenSSID { get; set; }

        /// <summary>
        /// Both Wi-Fi type bytes must equal defined members of their enums.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(WifiNetworkType))]
        [DataMember]
        public byte WifiNetworkType { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(WifiSecurityType))]
        [DataMember]
        public byte WifiSecurityType { get; set; }
        
        [DataMember]
        public bool IgnoreSiteCode { get; set; }

        [DataMember]
        public bool ContinuousHeldOpenBuzzer { get; set; }

        /// <summary>
        /// The seven card-format objects have no DataMember, so they are not serialized.
        /// Property-level validation does not descend into them.
        /// </summary>
        public CardFormat26Bit CardFormat26Bit{ get; set; }

        public CardFormat32Bit CardFormat32Bit{ get; set; }

        public CardFormat33Bit CardFormat33Bit{ get; set; }

        public CardFormat34Bit CardFormat34Bit{ get; set; }

        public CardFormat35Bit CardFormat35Bit{ get; set; }

        public CardFormat36Bit CardFormat36Bit{ get; set; }

        public CardFormat37Bit CardFormat37Bit{ get; set; }

    }
}

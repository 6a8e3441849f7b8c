using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.NetworkingHeleprs;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.Utilities;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Runtime.Serialization;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class PRSPanelConfigTable : IValidatableObject
    {
        public PRSPanelConfigTable()
        {
            ServerAddress = IPAddress.Any.ToString();
            PanelIpAddress = IPAddress.Any.ToString();
            // Only AesKey is set to empty here without a property initializer.
            AesKey = string.Empty;
            PanelName = string.Empty;
            AreaName = string.Empty;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // An empty list means the cross-property rule holds.
            List<ValidationResult> _result = new List<ValidationResult>();
            // Any connection mode other than 0 skips the address check, so PanelIpAddress may then
            // be null or empty.
            if (PanelConnectionMode == 0)
            {
                // Null or empty fails at once. Otherwise the text goes through
                // MacAndIPFormatter.RemoveLeadingZerosOnIP before IPAddress.TryParse, and only the
                // parse result matters. The parsed address is discarded.
                if (string.IsNullOrEmpty(PanelIpAddress) || !IPAddress.TryParse(MacAndIPFormatter.RemoveLeadingZerosOnIP(PanelIpAddress), out IPAddress? _))
                    _result.Add(new ValidationResult(Lang.Validation.InvalidIPAddress, new List<string>()
                    {
                        nameof(PanelIpAddress)
                    }));
            }

            // At most one result can be returned, tagged with the PanelIpAddress member name.
            return _result;
        }

        /// <summary>
        /// Required never fails for a non-nullable int, so the lower bound of 1 is what rejects the
        /// default 0.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [Range(1, int.MaxValue)]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// StringLength caps the name at 32 characters. Null and empty pass, since there is no
        /// Required here.
        /// </summary>
        [StringLength(32, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength))]
        [DataMember]
        public string AreaName { get; set; } = string.Empty;

        /// <summary>
        /// Required rejects null, empty and whitespace-only names, and the length may be at most 32
        /// characters.
        /// </summary>
        [StringLength(32, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength))]
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        public string PanelName { get; set; } = string.Empty;

        /// <summary>
        /// As with CustomerId, the range of 1 upward is what rejects an unset 0.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [Range(1, int.MaxValue)]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// No attribute checks this value. Its only check is in Validate, and only in connection
        /// mode 0.
        /// </summary>
        [DataMember]
        public string? PanelIpAddress { get; set; }

        [DataMember]
        public string? PanelSubnetMask { get; set; }

        [DataMember]
        public string GatewayIpAddress { get; set; }

        [DataMember]
        public string DnsIpAddress { get; set; }

        /// <summary>
        /// Besides naming a TCPConnectionMode member, the value 0 turns on the address check in
        /// Validate.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [EnumDataType(typeof(TCPConnectionMode))]
        [DataMember]
        public byte PanelConnectionMode { get; set; }

        /// <summary>
        /// Up to 64 characters, and the text is not parsed as an address. The constructor default
        /// is 0.0.0.0.
        /// </summary>
        [StringLength(64, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength))]
        [DataMember]
        public string ServerAddress { get; set; }

        /// <summary>
        /// An unset port of 0 fails the 1 to 65535 range.
        /// </summary>
        [DataMember]
        [Range(1, 65535, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange))]
        public int ServerPort { get; set; }

        /// <summary>
        /// EnumDataType rejects a byte that does not map to PanelAllowedCardFormats.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [EnumDataType(typeof(PanelAllowedCardFormats))]
        [DataMember]
        public byte AllowedCardFormatFlag { get; set; }

        [EnumDataType(typeof(AESMode))]
        [DataMember]
        public AESMode AesFlag { get; set; }

        /// <summary>
        /// Capped at 16 characters and empty by default. It has no DataMember, so it is not written
        /// by data contract serialization.
        /// </summary>
        [StringLength(16, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength))]
        public string AesKey { get; set; }

        /// <summary>
        /// Four decimal digits at most: 0 through 9999.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [DataMember]
        [Range(0, 9999, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange))]
        public int PanelPassword { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [EnumDataType(typeof(PanelRunMode))]
        [DataMember]
        public byte RunMode { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [EnumDataType(typeof(LcdBackLightMode))]
        [DataMember]
        public byte LCDBackLightMode { get; set; }

        /// <summary>
        /// Both backlight values, on-time and duty, accept 0 through 100.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [Range(0, 100, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange))]
        [DataMember]
        public int LCDBackLightOnTime { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [Range(0, 100, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange))]
        [DataMember]
        public int LCDBackLightDuty { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [DataMember]
        public string TimeZone { get; set; }

        [DataMember]
        public bool TamperSensorEnabled { get; set; }

        /// <summary>
        /// A byte-wide range stored in an int: 0 through 255.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [Range(0, 255, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange))]
        [DataMember]
        public int TamperSensorThreshhold { get; set; }

        [DataMember]
        public bool IntegratedMotionEnabled { get; set; }

        /// <summary>
        /// Accepts 1 through 16. It has no DataMember, so data contract serialization skips it.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [Range(1, 16, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange))]
        [DefaultValue((short)8)]
        public short MotionTotalSampling { get; set; }

        /// <summary>
        /// On-detections run 1 through 16, while off-detections below run 0 through 15.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [Range(1, 16, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange))]
        [DataMember]
        public short MotionOnDetections { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [Range(0, 15, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange))]
        [DataMember]
        public short MotionOffDetections { get; set; }

        /// <summary>
        /// This hold time and the buzzer time below both accept 0 through 255.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [Range(0, 255, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange))]
        [DataMember]
        public short MotionMinimumHoldTime { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [Range(0, 255, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange))]
        [DataMember]
        public short ForcedOpenBuzzerAdditionalTime { get; set; }

        /// <summary>
        /// A narrower range than the other timings: 0 through 10.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [Range(0, 10, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange))]
        [DataMember]
        public short ForcedOpenBlockingTimeAfterDoorClosed { get; set; }

        [DataMember]
        public bool TripleSwipeEnabled { get; set; }

        [DataMember]
        public bool KeypadEnabled { get; set; }

        [DataMember]
        public bool BackToBackFilterEnabled { get; set; }

        /// <summary>
        /// EnumDataType rejects a byte that does not map to HTTPServerRunMode.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [EnumDataType(typeof(HTTPServerRunMode))]
        [DataMember]
        public byte HTTPServerMode { get; set; }

        [DataMember]
        public string WifiSSID { get; set; }

        [DataMember]
        public string WifiPassphrase { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [DataMember]
        public bool WifiDisablePowerSaving { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [DataMember]
        public bool WifiHiddenSSID { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [EnumDataType(typeof(WifiNetworkType))]
        [DataMember]
        public byte WifiNetworkType { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [EnumDataType(typeof(WifiSecurityType))]
        [DataMember]
        public byte WifiSecurityType { get; set; }

        [DataMember]
        public bool IgnoreSiteCode { get; set; }

        [DataMember]
        public bool ContinuousHeldOpenBuzzer { get; set; }

        /// <summary>
        /// The eight card-format properties carry no attributes, so data contract serialization
        /// leaves them out and no attribute here validates them.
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
        /// Limited to 0 through 255, though it is stored in an int.
        /// </summary>
        [DataMember]
        [Range(0, 255, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange))]
        public int OSDPCode { get; set; }

        [DataMember]
        public bool RemapSiteCode0 { get; set; }
    }
}

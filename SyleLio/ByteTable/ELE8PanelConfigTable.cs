/*
 * Holds one panel's configuration as a flat set of properties and checks it through data
 * annotations. Each property carries its own rule for range, length, presence or enum membership,
 * which the DataAnnotations validator reads. Validate adds the one rule that spans two fields: the
 * panel IP must parse when the connection mode is Static. The constructor gives the address, name
 * and key strings non-null starting values, and the DataContract attributes decide which
 * properties are carried when the object is serialized.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Runtime.Serialization;
using ProtectorNet.NetworkingHeleprs;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Only members marked [DataMember] take part in data contract serialization, so AesKey,
    /// MotionTotalSampling and the card format properties are left out of it.
    /// </summary>
    [DataContract]
    public class ELE8PanelConfigTable : IValidatableObject
    {
        /// <summary>
        /// A new instance does not pass attribute validation as it stands. PanelName is empty and
        /// TimeZone is null, so both fail Required, and CustomerId, PanelId and ServerPort are 0,
        /// which their Range lower bounds reject. Data contract deserialization does not run
        /// constructors, so these starting values apply only to instances created with new.
        /// </summary>
        public ELE8PanelConfigTable()
        {
            // Both addresses start as a dotted string rather than null. With PanelIpAddress set
            // this way, Validate in Static mode gets past the IsNullOrEmpty test and goes on to
            // the parse.
            ServerAddress = "0.0.0.0";
            PanelIpAddress = "0.0.0.0";
            // An empty AesKey passes StringLength 16 because there is no Required on it. Since
            // AesKey is not a DataMember, serialization does not carry its value.
            AesKey = string.Empty;
            PanelName = string.Empty;
            AreaName = string.Empty;
        }

        /// <summary>
        /// This runs alongside the attribute rules and covers only the cross-field case. A panel IP
        /// is demanded only when the connection mode is ClientOnly, and other modes accept any
        /// PanelIpAddress, including null.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // When this runs through Validator.TryValidateObject, it is reached only after every
            // property attribute has passed. Its error therefore never appears alongside attribute
            // errors from the same call.
            var results = new List<ValidationResult>();

            // The IP check runs only when PanelConnectionMode holds the byte value of
            // TCPConnectionMode.Static, and every other byte value skips it.
            if (PanelConnectionMode == (byte)TCPConnectionMode.Static)
            {
                // The address is parsed in the form returned by RemoveLeadingZerosOnIP, not as
                // stored. The stored string keeps whatever was entered.
                if (string.IsNullOrEmpty(PanelIpAddress) || !IPAddress.TryParse(MacAndIPFormatter.RemoveLeadingZerosOnIP(PanelIpAddress), out _))
                {
                    // Naming PanelIpAddress attaches the message to that field instead of to the
                    // whole record.
                    results.Add(new ValidationResult(
                        Validation.InvalidIPAddress,
                        new List<string> { nameof(PanelIpAddress) }
                    ));
                }
            }

            // An empty list means the cross-field rule found nothing. Only one error can be added,
            // so the list holds zero or one result.
            return results;
        }

        /// <summary>
        /// Required never fails on a value type. The Range lower bound of 1 is what rejects the
        /// unset value 0, and the same holds for PanelId.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(1, Int32.MaxValue)]
        [DataMember]
        public Int32 CustomerId { get; set; }

        /// <summary>
        /// There is no Required, so null and the empty string both pass, and only a value of 33
        /// characters or more fails.
        /// </summary>
        [StringLength(32, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        [DataMember]
        public string AreaName { get; set; }

        /// <summary>
        /// Required rejects the empty string, so the value set by the constructor does not pass.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [StringLength(32, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        [DataMember]
        public string PanelName { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(1, Int32.MaxValue)]
        [DataMember]
        public Int32 PanelId { get; set; }

        /// <summary>
        /// No attribute applies here. The address is checked only by Validate, and only in Static
        /// mode.
        /// </summary>
        [DataMember]
        public string PanelIpAddress { get; set; }

        /// <summary>
        /// The subnet mask, gateway and DNS strings have no attributes and are not checked in
        /// Validate. Any string, including null, passes, and the constructor leaves them null.
        /// </summary>
        [DataMember]
        public string PanelSubnetMask { get; set; }

        [DataMember]
        public string GatewayIpAddress { get; set; }

        [DataMember]
        public string DnsIpAddress { get; set; }

        /// <summary>
        /// Required cannot fail on a byte. EnumDataType is what rejects a byte that does not map to
        /// a defined TCPConnectionMode member.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(TCPConnectionMode))]
        [DataMember]
        public Byte PanelConnectionMode { get; set; }

        /// <summary>
        /// Only the length is limited, with no format check, so null passes and so does any text up
        /// to 64 characters.
        /// </summary>
        [StringLength(64, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        [DataMember]
        public string ServerAddress { get; set; }

        /// <summary>
        /// An unset port of 0 falls outside this range and fails.
        /// </summary>
        [Range(1, 65535, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public Int32 ServerPort { get; set; }

        /// <summary>
        /// EnumDataType also accepts combinations of members if PanelAllowedCardFormats is declared
        /// as a flags enum.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(PanelAllowedCardFormats))]
        [DataMember]
        public Byte AllowedCardFormatFlag { get; set; }

        /// <summary>
        /// The property is already typed as AESMode, so EnumDataType only catches numbers cast to
        /// AESMode that match no member.
        /// </summary>
        [EnumDataType(typeof(AESMode))]
        [DataMember]
        public AESMode AesFlag { get; set; }

        [StringLength(16, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        public string AesKey { get; set; }

        /// <summary>
        /// The range limits the password to at most four decimal digits, and 0 is allowed.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 9999, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public Int32 PanelPassword { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(PanelRunMode))]
        [DataMember]
        public Byte RunMode { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(LcdBackLightMode))]
        [DataMember]
        public Byte LCDBackLightMode { get; set; }

        /// <summary>
        /// Both ends are inclusive, so 0 and 100 pass while 101 fails. The same bounds apply to
        /// LCDBackLightDuty.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 100, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public Int32 LCDBackLightOnTime { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 100, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public Int32 LCDBackLightDuty { get; set; }

        /// <summary>
        /// Required rejects both null and the empty string, and the constructor leaves this null.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [DataMember]
        public string TimeZone { get; set; }

        [DataMember]
        public bool TamperSensorEnabled { get; set; }

        /// <summary>
        /// The range is held in an Int32 but limited to one byte's span. For example, 255 passes
        /// and 256 fails.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public Int32
            TamperSensorThreshhold
        { get; set; }

        [DataMember]
        public bool IntegratedMotionEnabled { get; set; }

        /// <summary>
        /// DefaultValue is metadata only and does not set the property, so it stays 0 unless
        /// something assigns it, and 0 fails Range(1, 16). Because it is not a DataMember, the
        /// value is not carried through serialization.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(1, 16, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DefaultValue((short)8)]
        public Int16 MotionTotalSampling { get; set; }

        /// <summary>
        /// The lower bound of 1 rejects the unset value 0.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(1, 16, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public Int16 MotionOnDetections { get; set; }

        /// <summary>
        /// Each motion count is range-checked on its own, and Validate does not relate any of them
        /// to another.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 15, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public Int16
            MotionOffDetections
        { get; set; }

        /// <summary>
        /// The limit is 0 to 255 inclusive, stored in an Int16. ForcedOpenBuzzerAdditionalTime
        /// below uses the same bounds.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public Int16
            MotionMinimumHoldTime
        { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public Int16
            ForcedOpenBuzzerAdditionalTime
        { get; set; }

        /// <summary>
        /// Only 0 through 10 inclusive pass, so 11 fails.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 10, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public Int16 ForcedOpenBlockingTimeAfterDoorClosed { get; set; }

        [DataMember]
        public bool TripleSwipeEnabled { get; set; }

        [DataMember]
        public bool KeypadEnabled { get; set; }

        [DataMember]
        public bool BackToBackFilterEnabled { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(HTTPServerRunMode))]
        [DataMember]
        public Byte HTTPServerMode { get; set; }

        /// <summary>
        /// No length or presence rule applies to the SSID or the passphrase, so null and any length
        /// pass.
        /// </summary>
        [DataMember]
        public string WifiSSID { get; set; }

        [DataMember]
        public string WifiPassphrase { get; set; }

        /// <summary>
        /// Required cannot fail on a bool, so false is always an accepted setting.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [DataMember]
        public bool WifiDisablePowerSaving { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [DataMember]
        public bool WifiHiddenSSID { get; set; }

        /// <summary>
        /// The property shares its name with its enum. Inside typeof the name resolves to the enum
        /// type, since typeof accepts only a type.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(WifiNetworkType))]
        [DataMember]
        public Byte WifiNetworkType { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(WifiSecurityType))]
        [DataMember]
        public Byte WifiSecurityType { get; set; }

        [DataMember]
        public bool IgnoreSiteCode { get; set; }

        [DataMember]
        public bool ContinuousHeldOpenBuzzer { get; set; }

        /// <summary>
        /// None of the eight card format properties is a DataMember, and none has validation
        /// attributes. The constructor leaves them null, and attribute validation of this table
        /// does not descend into them.
        /// </summary>
        public CardFormat26Bit CardFormat26Bit { get; set; }

        public CardFormat32Bit CardFormat32Bit { get; set; }

        public CardFormat33Bit CardFormat33Bit { get; set; }

        public CardFormat34Bit CardFormat34Bit { get; set; }

        public CardFormat35Bit CardFormat35Bit { get; set; }

        public CardFormat36Bit CardFormat36Bit { get; set; }

        public CardFormat37Bit CardFormat37Bit { get; set; }

        public CardFormat39Bit CardFormat39Bit { get; set; }
    }
}

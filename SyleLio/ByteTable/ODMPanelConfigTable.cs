/*
 * Holds one panel's configuration and checks it in two stages. The data annotations on each
 * property set the ranges, the required fields and the enum membership. Validate then adds a check
 * that reads two fields together: the panel IP must parse when PanelConnectionMode is 0. Under the
 * DataContract attribute, only properties marked DataMember are serialized. AesKey and the card
 * format objects have no DataMember, so they are left out. The
 * constructor fills in defaults so that the string fields begin non-null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Runtime.Serialization;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.NetworkingHeleprs;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// The Validator calls IValidatableObject.Validate only after the property attributes have
    /// passed. A record with a bad range or a missing required field therefore never reaches the IP
    /// check.
    /// </summary>
    [DataContract]
    public class ODMPanelConfigTable : IValidatableObject
    {
        public ODMPanelConfigTable()
        {
            this.ServerAddress = "0.0.0.0";
            this.PanelIpAddress = "0.0.0.0";
            AesKey = string.Empty;
            PanelName = string.Empty;
            AreaName = string.Empty;
        }

        /// <summary>
        /// Returns an empty list when the record is valid. Each error names PanelIpAddress, so it
        /// binds to that field. For any connection mode other than 0 the list is always empty,
        /// whatever the address holds.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            if (this.PanelConnectionMode == 0)
            {
                // A null or empty address fails here without reaching the formatter, because ||
                // short-circuits. Otherwise the formatted text must parse with IPAddress.TryParse.
                if (String.IsNullOrEmpty(this.PanelIpAddress) || !IPAddress.TryParse(MacAndIPFormatter.RemoveLeadingZerosOnIP(this.PanelIpAddress), out _))
                    results.Add(new ValidationResult(Validation.InvalidIPAddress, new List<string> { "PanelIpAddress" }));
            }
            return results;
        }

        /// <summary>
        /// Because the Range lower bound is 1, an id left at its default of 0 fails validation. The
        /// value must be set before the record is checked.
        /// </summary>
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// Up to 32 characters. The empty default is accepted because the property has no Required
        /// attribute.
        /// </summary>
        [StringLength(32, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        [DataMember]
        public string AreaName { get; set; }

        /// <summary>
        /// Required rejects empty strings by default, so the constructor's empty PanelName must be
        /// replaced before validation passes.
        /// </summary>
        [StringLength(32, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        public string PanelName { get; set; }

        /// <summary>
        /// Must be at least 1. The collection also requires every record to share the first
        /// record's PanelId.
        /// </summary>
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [DataMember]
        public int PanelId { get; set; }
        [DataMember]
        public string PanelIpAddress { get; set; }
        [DataMember]
        public string PanelSubnetMask { get; set; }
        [DataMember]
        public string GatewayIpAddress { get; set; }
        [DataMember]
        public string DnsIpAddress { get; set; }
        /// <summary>
        /// EnumDataType checks that the byte matches a defined TCPConnectionMode value. Validate
        /// treats the value 0 specially.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(TCPConnectionMode))]
        [DataMember]
        public byte PanelConnectionMode { get; set; }
        /// <summary>
        /// Only the length is limited, to 64 characters. Validate never parses this value as an
        /// address.
        /// </summary>
        [StringLength(64, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        [DataMember]
        public string ServerAddress { get; set; }
        /// <summary>
        /// The port must lie between 1 and 65535, so the default 0 fails until a port is assigned.
        /// </summary>
        [Range(1, 65535, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public int ServerPort { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(PanelAllowedCardFormats))]
        [DataMember]
        public byte AllowedCardFormatFlag { get; set; }

        [EnumDataType(typeof(AESMode))]
        [DataMember]
        public AESMode AesFlag { get; set; }
        /// <summary>
        /// At most 16 characters. With no DataMember, the key is not carried by data-contract
        /// serialization.
        /// </summary>
        [StringLength(16, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        public string AesKey { get; set; }
        /// <summary>
        /// Allowed values run from 0 to 9999, which is at most four decimal digits.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [DataMember]
        [Range(0, 9999, ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        public int PanelPassword { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(PanelRunMode))]
        [DataMember]
        public byte RunMode { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(LcdBackLightMode))]
        [DataMember]
        public byte LCDBackLightMode { get; set; }
        /// <summary>
        /// The on time and the duty below share the same 0 to 100 range.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 100, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public int LCDBackLightOnTime { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 100, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public int LCDBackLightDuty { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [DataMember]
        public string TimeZone { get; set; }
        [DataMember]
        public bool TamperSensorEnabled { get; set; }
        /// <summary>
        /// The range 0 to 255 fits the threshold into a single byte.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public int TamperSensorThreshhold { get; set; }
        [DataMember]
        public bool IntegratedMotionEnabled { get; set; }
        /// <summary>
        /// DefaultValue is metadata only and does not set the property. A new object therefore
        /// holds 0, which is outside 1 to 16, until the value is assigned.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(1, 16, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DefaultValue((short)8)]
        [DataMember]
        public short MotionTotalSampling { get; set; }
        /// <summary>
        /// The on-detection count runs from 1 to 16, and the off count below runs from 0 to 15.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(1, 16, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public short MotionOnDetections { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 15, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public short MotionOffDetections { get; set; }
        /// <summary>
        /// This hold time and the buzzer time below are limited to 0 to 255, so each fits in a
        /// byte.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public short MotionMinimumHoldTime { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public short ForcedOpenBuzzerAdditionalTime { get; set; }
        /// <summary>
        /// Limited to 0 to 10.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0, 10, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [DataMember]
        public short ForcedOpenBlockingTimeAfterDoorClosed { get; set; }
        [DataMember]
        public bool TripleSwipeEnabled { get; set; }
        [DataMember]
        public bool KeypadEnabled { get; set; }
        [DataMember]
        public bool BackToBackFilterEnabled { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(HTTPServerRunMode))]
        [DataMember]
        public byte HTTPServerMode { get; set; }
        [DataMember]
        public string WifiSSID { get; set; }
        [DataMember]
        public string WifiPassphrase { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [DataMember]
        public bool WifiDisablePowerSaving { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [DataMember]
        public bool WifiHiddenSSID { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(WifiNetworkType))]
        [DataMember]
        public byte WifiNetworkType { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(WifiSecurityType))]
        [DataMember]
        public byte WifiSecurityType { get; set; }
        [DataMember]
        public bool IgnoreSiteCode { get; set; }
        [DataMember]
        public bool ContinuousHeldOpenBuzzer { get; set; }
        public CardFormat26Bit CardFormat26Bit { get; set; }
        public CardFormat32Bit CardFormat32Bit { get; set; }
        public CardFormat33Bit CardFormat33Bit { get; set; }
        public CardFormat34Bit CardFormat34Bit { get; set; }
        public CardFormat35Bit CardFormat35Bit { get; set; }
        public CardFormat36Bit CardFormat36Bit { get; set; }
        public CardFormat37Bit CardFormat37Bit { get; set; }
        public CardFormat56Bit CardFormat56Bit { get; set; }
        public CardFormat39Bit CardFormat39Bit { get; set; }
        [DataMember]
        public bool RemapSiteCode0 { get; set; }
        [DataMember]
        public bool AllowDuplicatePINs { get; set; }
        [DataMember]
        public AutoRebootHoldOffTime AutoRebootHoldOffTime { get; set; }
        /// <summary>
        /// The bit count may be 0 to 128. The two start positions below are limited to 0 to 127,
        /// which keeps each one below that maximum.
        /// </summary>
        [DataMember]
        [Range(0, 128)]
        public int NumOfBits { get; set; }
        [DataMember]
        [Range(0, 255)]
        public int FixedSiteCode { get; set; }
        [DataMember]
        [Range(0, 127)]
        public int SiteCodeStart { get; set; }
        [DataMember]
        [Range(0, 16)]
        public int SiteCodeLength { get; set; }
        [DataMember]
        [Range(0, 127)]
        public int CardNumberStart { get; set; }
        /// <summary>
        /// Must be 1 to 32, so a card number length left at 0 fails validation.
        /// </summary>
        [DataMember]
        [Range(1, 32)]
        public int CardNumberLength { get; set; }
    }
}

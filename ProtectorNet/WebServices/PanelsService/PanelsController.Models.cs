/*
 * Defines the data carried by the panels web service: connection-port info for elevator and door
 * panels, paged and filtered panel queries, input and relay query results, and the request for
 * adding a panel. AddPanel is checked in two stages. Attributes on each property enforce required
 * fields, lengths, ranges and blocked characters. Validate then adds rules that span several
 * fields: static connection mode requires an IP address and a subnet mask, and any address field
 * that is filled in must parse. Two enum properties each share a byte backing field with a
 * serialized byte twin, so the byte a client sends decides what the enum views report during
 * validation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController : SydeRo
    {
    }

    /// <summary>
    /// Pairs a panel model with its reader port numbers; the parameterless constructor leaves both
    /// null so a serializer or caller can fill the properties afterward.
    /// </summary>
    public class GetElevatorConnectionInfoResponse
    {
        public GetElevatorConnectionInfoResponse()
        {
        }

        public GetElevatorConnectionInfoResponse(IPanelModel model, List<int> readerPorts)
        {
            Model = model;
            ReaderPorts = readerPorts;
        }

        [Description("Panel model")]
        public IPanelModel Model { get; set; }

        [Description("Panel's reader ports")]
        public List<int> ReaderPorts { get; set; }

        private ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Same shape for door panels, with door ports and the two readers' ports in separate lists;
    /// the constructor stores the list references it is given, so later changes to the caller's
    /// lists show through here.
    /// </summary>
    public class GetDoorConnectionInfoResponse
    {
        public GetDoorConnectionInfoResponse()
        {
        }

        public GetDoorConnectionInfoResponse(IPanelModel model, List<int> doorPorts, List<int> reader1Ports, List<int> reader2Ports)
        {
            Model = model;
            DoorPorts = doorPorts;
            Reader1Ports = reader1Ports;
            Reader2Ports = reader2Ports;
        }

        [Description("Panel model")]
        public IPanelModel Model { get; set; }

        [Description("Panel's door ports")]
        public List<int> DoorPorts { get; set; }

        [Description("Panel's reader 1 ports")]
        public List<int> Reader1Ports { get; set; }

        [Description("Panel's reader 2 ports")]
        public List<int> Reader2Ports { get; set; }

        private ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Adds no criteria of its own; paging and result typing come from GenericPagedRequest over
    /// IPanelModel.
    /// </summary>
    public class QueryPanelModels : GenericPagedRequest<IPanelModel>
    {
    }

    public class QueryPanels : GenericPagedRequest<HardwarePanel>
    {
        /// <summary>
        /// Nullable so a request can leave the partition unset instead of sending a real id.
        /// </summary>
        public int? PartitionId { get; set; }
        public string PanelModel { get; set; } = null;
        public string[] AdvFilter { get; set; }
    }

    /// <summary>
    /// Input and relay queries each carry only a single free-text filter string.
    /// </summary>
    public class QueryPanelInputs
    {
        public string Filter { get; set; }
    }

    public class QueryPanelRelays
    {
        public string Filter { get; set; }
    }

    /// <summary>
    /// Generic over PanelInputConfiguration subclasses, so one response shape serves every input
    /// configuration kind; State travels beside Results, keyed by an int, with each entry a
    /// string-to-string map.
    /// </summary>
    public class QueryPanelInputsResponse<T> where T : PanelInputConfiguration
    {

        [Description("Input Configuration Results")]
        public List<T> Results { get; set; }
        public Dictionary<int, Dictionary<string, string>> State { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Relay counterpart of the input response, constrained to PanelRelayConfiguration subclasses,
    /// with the same State layout.
    /// </summary>
    public class QueryPanelRelaysResponse<T> where T : PanelRelayConfiguration
    {

        [Description("Relay Configuration Results")]
        public List<T> Results { get; set; }
        public Dictionary<int, Dictionary<string, string>> State { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }

    public class AddPanel : IValidatableObject
    {
        /// <summary>
        /// Backing byte shared by ConnectionMode and ConnectionModeVal; whichever property is set
        /// last wins, and only the byte form is serialized.
        /// </summary>
        private byte connectionMode;

        /// <summary>
        /// Backing byte shared by WifiSecurityType and WifiSecurityTypeVal, following the same rule
        /// as connectionMode.
        /// </summary>
        private byte wifiSecurityType;

        /// <summary>
        /// DefaultValue attributes only describe defaults and set nothing, so these assignments,
        /// together with the initializers on EnableTamperSensor and EnableDoorContact, are what
        /// give a new request its starting values.
        /// </summary>
        public AddPanel()
        {
            this.AutoAddDoors = false;
            this.Installed = true;
        }

        /// <summary>
        /// Must be 6 to 60 characters: "Lobby" (5) fails the length check, while "Lobby A" (7)
        /// passes. The blocked set includes the comma, which Description's list leaves out.
        /// </summary>
        [Display(Name = "DoorPanel_Name_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_Name_PlaceHolder")]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 6, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new Char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        public string Name { get; set; }

        /// <summary>
        /// Optional, with no Required attribute, up to 255 characters, and blocks the same
        /// characters as Name except the comma.
        /// </summary>
        [Display(Name = "DoorPanel_Description_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_Description_PlaceHolder")]
        [DataMember]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new Char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        public string Description { get; set; }

        /// <summary>
        /// Minimum and maximum are both 12, so only the bare form fits; a colon-separated address
        /// of six pairs is 17 characters and fails on length, whatever MacAddressValidator decides.
        /// </summary>
        [Display(Name = "DoorPanel_PanelMacAddress_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_PanelMacAddress_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_PanelMacAddress_PlaceHolder")]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(12, MinimumLength = 12, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MacAddressValidator]
        public string PanelMacAddress { get; set; }

        /// <summary>
        /// Range 0 to 9999 limits the value to at most four digits, which matches the
        /// four-placeholder display format.
        /// </summary>
        [Display(Name = "DoorPanel_PanelPassword_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_PanelPassword_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_PanelPassword_PlaceHolder")]
        [DataMember]
        [Bindable(false)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 9999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(null)]
        [DisplayFormat(DataFormatString = "{0:####}", ApplyFormatInEditMode = true)]
        public int PanelPassword { get; set; }

        [Display(Name = "DoorPanel_SiteId_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_SiteId_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_SiteId_PlaceHolder")]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int SiteId { get; set; }

        /// <summary>
        /// The enum view is hidden from both DataContract and Json serialization. Reading it casts
        /// the stored byte, so a byte with no named member still returns an enum value, one that
        /// simply is not equal to Static.
        /// </summary>
        [Display(Name = "DoorPanel_ConnectionMode_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_ConnectionMode_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_ConnectionMode_PlaceHolder")]
        [IgnoreDataMember]
        [JsonIgnore]
        [DefaultValue(TCPConnectionMode.DHCP)]
        public TCPConnectionMode ConnectionMode { get => (TCPConnectionMode)connectionMode; set => connectionMode = (byte)value; }

        /// <summary>
        /// The serialized form of the connection mode; the byte a client sends here is what
        /// ValidateConnectivityOptions sees through ConnectionMode when it decides whether an IP
        /// address and subnet are required.
        /// </summary>
        [Display(Name = "DoorPanel_ConnectionMode_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_ConnectionMode_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_ConnectionMode_PlaceHolder")]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public byte ConnectionModeVal { get => connectionMode; set => connectionMode = value; }

        [Display(Name = "DoorPanel_PanelIPAddress_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_PanelIPAddress_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_PanelIPAddress_PlaceHolder")]
        [DataMember]
        [StringLength(15, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(null)]
        public string PanelIPAddress { get; set; }

        [Display(Name = "DoorPanel_PanelSubnetMask_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_PanelSubnetMask_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_PanelSubnetMask_PlaceHolder")]
        [DataMember]
        [StringLength(15, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(null)]
        public string PanelSubnetMask { get; set; }

        [Display(Name = "DoorPanel_GatewayIPAddress_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_GatewayIPAddress_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_GatewayIPAddress_PlaceHolder")]
        [DataMember]
        [StringLength(15, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(null)]
        public string GatewayIPAddress { get; set; }

        [Display(Name = "DoorPanel_DnsIPAddress_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_DnsIPAddress_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_DnsIPAddress_PlaceHolder")]
        [DataMember]
        [StringLength(15, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(null)]
        public string DnsIPAddress { get; set; }

        [Display(Name = "DoorPanel_PanelModel_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_PanelModel_Description")]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Bindable(false)]
        public string PanelModelId { get; set; }

        [Display(Name = "DoorPanel_WifiHiddenSSID_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_WifiHiddenSSID_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_WifiHiddenSSID_PlaceHolder")]
        [DataMember]
        [DefaultValue(false)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public bool WifiHiddenSSID { get; set; }

        /// <summary>
        /// SSID is capped at 32 characters and the passphrase at 64; neither is required, and
        /// nothing here checks them against the chosen security type or WifiHiddenSSID.
        /// </summary>
        [Display(Name = "DoorPanel_WifiSSID_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_WifiSSID_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_WifiSSID_PlaceHolder")]
        [DataMember]
        [StringLength(32, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        public string WifiSSID { get; set; }

        [Display(Name = "DoorPanel_WifiPassphrase_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_WifiPassphrase_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_WifiPassphrase_PlaceHolder")]
        [DataMember]
        [StringLength(64, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        public string WifiPassphrase { get; set; }

        /// <summary>
        /// Enum view over wifiSecurityType, hidden from serialization like ConnectionMode; reading
        /// it casts whatever byte was stored.
        /// </summary>
        [Display(Name = "DoorPanel_WifiSecurityType_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_WifiSecurityType_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_WifiSecurityType_PlaceHolder")]
        [IgnoreDataMember]
        [JsonIgnore]
        [DefaultValue(WifiSecurityType.WPAAuto)]
        public WifiSecurityType WifiSecurityType { get => (WifiSecurityType)this.wifiSecurityType; set => this.wifiSecurityType = (byte)value; }

        /// <summary>
        /// DisplayName makes validation messages for this byte property show "WifiSecurityType"
        /// rather than the name ending in Val.
        /// </summary>
        [Display(Name = "DoorPanel_WifiSecurityType_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_WifiSecurityType_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_WifiSecurityType_PlaceHolder")]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("WifiSecurityType")]
        public byte WifiSecurityTypeVal { get => wifiSecurityType; set => wifiSecurityType = value; }

        /// <summary>
        /// Nullable with a range of 0 to 8. A null value passes RangeAttribute, so leaving the
        /// count out is accepted, while 9 is rejected.
        /// </summary>
        [Display(Name = "ElevatorPanel_NumberOfIO8Expanders_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "ElevatorPanel_NumberOfIO8Expanders_Description")]
        [PlaceHolder(typeof(InputInfo), "ElevatorPanel_NumberOfIO8Expanders_PlaceHolder")]
        [DataMember]
        [Range(0, 8, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(0)]
        public int? NumberOfIO8Expanders { get; set; }

        [Display(Name = "Panel_EnableTamperSensor_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "Panel_EnableTamperSensor_Description")]
        [PlaceHolder(typeof(InputInfo), "Panel_EnableTamperSensor_PlaceHolder")]
        [DataMember]
        [DefaultValue(true)]
        public bool EnableTamperSensor { get; set; } = true;

        [Display(Name = "DoorPanel_EnableDoorContact_Label", ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), "DoorPanel_EnableDoorContact_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_EnableDoorContact_PlaceHolder")]
        [DataMember]
        [DefaultValue(true)]
        public bool EnableDoorContact { get; set; } = true;

        [DataMember]
        [DefaultValue(false)]
        [Description("Automatically add associated doors, only valid for ODM or TDM")]
        public bool AutoAddDoors { get; set; }

        [DataMember]
        [DefaultValue(true)]
        [Description("Indicates if the panel is currently installed")]
        public bool Installed { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var validationResults = new List<ValidationResult>();
            validationResults.AddRange(ValidateConnectivityOptions(validationContext));

            // Built with nameof, so renaming a property keeps this list in step; each name is also
            // passed as the member name on its error, so the message attaches to that field.
            var ipDependentFields = new List<string>
            {
                nameof(this.PanelIPAddress),
                nameof(this.PanelSubnetMask),
                nameof(this.GatewayIPAddress),
                nameof(this.DnsIPAddress)
            };

            foreach (var ipField in ipDependentFields)
            {
                // Matches the name exactly against the public properties of the runtime type; when
                // there is no match, prop is null and the field is passed over without an error.
                var prop = this.GetType().GetProperties().Where(a => a.Name == ipField).FirstOrDefault();
                if (prop != null)
                {
                    var ipValue = (string)prop.GetValue(this);
                    // Null and empty are both treated as not supplied, so an untouched address
                    // field never produces a format error.
                    if (String.IsNullOrEmpty(ipValue))
                    {
                        continue;
                    }
                    // The parsed address is discarded; only whether the text parses matters, and
                    // IPv4 or IPv6 text is accepted at this step.
                    if (!IPAddress.TryParse(ipValue, out _))
                    {
                        validationResults.Add(new ValidationResult(Lang.Validation.InvalidIPAddress, new[] { ipField }));
                    }
                }
            }

            return validationResults;
        }

        /// <summary>
        /// Adds rules only when the mode is Static; any other mode value returns an empty list.
        /// These results carry no member names, so they apply to the request as a whole rather than
        /// to the IP or subnet field.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateConnectivityOptions(ValidationContext validationContext)
        {

            var validationResults = new List<ValidationResult>();
            // The mode is read through the enum view, which reflects whatever byte arrived in
            // ConnectionModeVal.
            if (this.ConnectionMode == TCPConnectionMode.Static)
            {
                if (string.IsNullOrEmpty(this.PanelIPAddress))
                {
                    validationResults.Add(new ValidationResult(string.Format(Lang.Validation.PanelIPRequired)));
                }
                // Checked separately from the IP address, so a static request missing both gets
                // two results, one for each.
                if (string.IsNullOrEmpty(this.PanelSubnetMask))
                {
                    validationResults.Add(new ValidationResult(string.Format(Lang.Validation.PanelSubnetRequired)));
                }
            }

            return validationResults;
        }
    }
}

/*
 * Holds the customer-wide system settings passed through the customer web service: identity and
 * dealer contact details, outgoing mail server settings, the communication server address and
 * port, and LDAP options. There is no logic; every rule is declared by attributes. DataAnnotations
 * attributes set the required, length, range and email rules that a validator checks over the
 * model. Display, placeholder and description attributes take their text from Lang.InputInfo
 * resource keys, and validation messages come from the Validation resource type. Two members
 * become conditionally required through RequiredIf, which names another property, so those
 * properties must keep the names referenced.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using CommonValidators;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Utilities;

namespace ProtectorNet.WebServices.CustomerService
{
	/// <summary>
	/// Only auto-properties, so changing a limit means changing an attribute argument. Each
	/// resource key string has to exist as a member of Lang.InputInfo or Validation for its label
	/// or message to resolve.
	/// </summary>
	public class SystemSettingsViewModel
	{
		/// <summary>
		/// A non-nullable int is never null, so Required is always met here, and an unset 0 passes
		/// it.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		public int Id { get; set; }
		
		/// <summary>
		/// Required rejects null, empty and whitespace-only strings. The MayNotContainValidator
		/// list here includes the comma.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\','/', ';', '\"', '~',',')]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "SystemSettings_Name_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "SystemSettings_Name_PlaceHolder")]
		[Display(Name = "SystemSettings_Name_Label", ResourceType = typeof(Lang.InputInfo))]
		public string Name { get; set; }
		
		/// <summary>
		/// Optional, with no Required or StringLength, so null and any length pass the
		/// DataAnnotations checks. Its MayNotContainValidator list matches Name's except that the
		/// comma is absent.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\','/', ';', '\"', '~')]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "SystemSettings_Description_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "SystemSettings_Description_PlaceHolder")]
		[Display(Name = "SystemSettings_Description_Label", ResourceType = typeof(Lang.InputInfo))]
		public string Description { get; set; }

		/// <summary>
		/// A bool is never null, so Required is met by both false and true; the same holds for the
		/// other required bools below.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "SystemSettings_SecureManualPin_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "SystemSettings_SecureManualPin_PlaceHolder")]
		[Display(Name = "SystemSettings_SecureManualPin_Label", ResourceType = typeof(Lang.InputInfo))]
		[System.Runtime.Serialization.DataMember]
		public bool SecureManualPin { get; set; }

		/// <summary>
		/// StringLength lets null through, so this field is optional. A supplied value must be 2 to
		/// 30 characters: "A" fails, 30 characters pass and 31 fail.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "SystemSettings_AccountNumber_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "SystemSettings_AccountNumber_PlaceHolder")]
		[Display(Name = "SystemSettings_AccountNumber_Label", ResourceType = typeof(Lang.InputInfo))]
		[StringLength(30, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
		public string AccountNumber { get; set; }

		/// <summary>
		/// This is a non-nullable DateTime, so an unset value is DateTime.MinValue. The format
		/// renders a dash-separated year, month and day with no time part, and
		/// ApplyFormatInEditMode applies it in edit fields too.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "SystemSettings_OriginalInstallDate_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "SystemSettings_OriginalInstallDate_PlaceHolder")]
		[Display(Name = "SystemSettings_OriginalInstallDate_Label", ResourceType = typeof(Lang.InputInfo))]
		[DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
		public DateTime OriginalInstallDate { get; set; }

		/// <summary>
		/// Optional, up to 255 characters, with the same MayNotContainValidator list as Name, comma
		/// included.
		/// </summary>
		[StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
		[MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',')]
		[System.Runtime.Serialization.DataMember]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "Customer_DealerName_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "Customer_DealerName_PlaceHolder")]
		[Display(Name = "Customer_DealerName_Label", ResourceType = typeof(Lang.InputInfo))]
		public string DealerName { get; set; }
		
		/// <summary>
		/// Kept as a string, so leading zeros survive. A supplied value must be 7 to 11 characters:
		/// 6 characters fail, and so do 12.
		/// </summary>
		[Numeric]
		[System.Runtime.Serialization.DataMember]
		[StringLength(11, MinimumLength = 7, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "Customer_DealerPhoneNumber_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "Customer_DealerPhoneNumber_PlaceHolder")]
		[Display(Name = "Customer_DealerPhoneNumber_Label", ResourceType = typeof(Lang.InputInfo))]
		public string DealerPhoneNumber { get; set; }

		/// <summary>
		/// EmailAddress and StringLength both accept null, so the address is checked only when one
		/// is supplied.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
		[EmailAddress]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "Customer_DealerEmail_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "Customer_DealerEmail_PlaceHolder")]
		[Display(Name = "Customer_DealerEmail_Label", ResourceType = typeof(Lang.InputInfo))]
		public string DealerEmail { get; set; }

		/// <summary>
		/// Only the 255-character cap applies, and no format check is made on the value.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "Customer_DealerWebsite_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "Customer_DealerWebsite_PlaceHolder")]
		[Display(Name = "Customer_DealerWebsite_Label", ResourceType = typeof(Lang.InputInfo))]
		public string DealerWebsite { get; set; }

		#region Email Settings
		/// <summary>
		/// Optional, but a supplied user name needs 2 to 255 characters.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[StringLength(255, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "EmailConfiguration_Username_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "EmailConfiguration_Username_PlaceHolder")]
		[Display(Name = "EmailConfiguration_Username_Label", ResourceType = typeof(Lang.InputInfo))]
		public string Username { get; set; }

		/// <summary>
		/// IgnoreDataMember and JsonIgnore exclude the password from DataContract and
		/// Newtonsoft.Json serialization and deserialization alike. Only other binding paths can
		/// fill it, and the 512-character cap applies when they do.
		/// </summary>
		[StringLength(512, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
		[IgnoreDataMember]
		[Newtonsoft.Json.JsonIgnore]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "EmailConfiguration_Password_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "EmailConfiguration_Password_PlaceHolder")]
		[Display(Name = "EmailConfiguration_Password_Label", ResourceType = typeof(Lang.InputInfo))]
		public string Password { get; set; }

		/// <summary>
		/// Null or empty fails Required, and a non-empty value must also pass EmailAddress.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[EmailAddress]
		[System.Runtime.Serialization.DataMember]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "EmailConfiguration_ReplyAddress_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "EmailConfiguration_ReplyAddress_PlaceHolder")]
		[Display(Name = "EmailConfiguration_ReplyAddress_Label", ResourceType = typeof(Lang.InputInfo))]
		[DisplayName("Reply Address")]
		public string ReplyAddress { get; set; }

		/// <summary>
		/// Required and capped at 255 characters, with no address-format check.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "EmailConfiguration_HostAddress_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "EmailConfiguration_HostAddress_PlaceHolder")]
		[Display(Name = "EmailConfiguration_HostAddress_Label", ResourceType = typeof(Lang.InputInfo))]
		[DisplayName("SMTP Server")]
		public string HostAddress { get; set; }

		/// <summary>
		/// The range is every TCP port except 0: 0 and 65536 fail, while 25 or 587 pass. As a
		/// non-nullable int it starts at 0, so it fails Range until it is set.
		/// </summary>
		[Range(1, 65535, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[DisplayName("SMTP Port")]
		[System.Runtime.Serialization.DataMember]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "EmailConfiguration_HostPort_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "EmailConfiguration_HostPort_PlaceHolder")]
		[Display(Name = "EmailConfiguration_HostPort_Label", ResourceType = typeof(Lang.InputInfo))]
		public int HostPort { get; set; }

		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[DisplayName("Enable SSL")]
		[System.Runtime.Serialization.DataMember]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "EmailConfiguration_EnableSSL_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "EmailConfiguration_EnableSSL_PlaceHolder")]
		[Display(Name = "EmailConfiguration_EnableSSL_Label", ResourceType = typeof(Lang.InputInfo))]
		public bool EnableSSL { get; set; }

		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[DisplayName("Send A Test Email")]
		[System.Runtime.Serialization.DataMember]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "EmailConfiguration_SendTestEmail_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "EmailConfiguration_SendTestEmail_PlaceHolder")]
		[Display(Name = "EmailConfiguration_SendTestEmail_Label", ResourceType = typeof(Lang.InputInfo))]
		public bool SendTestEmail { get; set; }
		#endregion

		#region Network Settings
		/// <summary>
		/// Required, up to 64 characters, which is a shorter cap than the mail host's 255.
		/// </summary>
		[StringLength(64, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
		[System.Runtime.Serialization.DataMember]
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[Display(Name = "CommunicationServer_ServerAddress_Label", ResourceType = typeof(Lang.InputInfo))]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "CommunicationServer_ServerAddress_PlaceHolder")]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "CommunicationServer_ServerAddress_Description")]

		public string ServerAddress { get; set; }

		/// <summary>
		/// The same 1 to 65535 rule as HostPort applies, and the unset default of 0 fails it.
		/// </summary>
		[Range(1, 65535, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		[System.Runtime.Serialization.DataMember]
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[Display(Name = "CommunicationServer_ServerPort_Label", ResourceType = typeof(Lang.InputInfo))]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "CommunicationServer_ServerPort_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), "CommunicationServer_ServerPort_PlaceHolder")]
		public int ServerPort { get; set; }
		#endregion

		/// <summary>
		/// LDAPAddress's RequiredIf names this property by the literal string "EnableLDAP", so
		/// renaming it means changing that string too.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[Display(Name = "Customer_EnableLDAP_Label", ResourceType = typeof(Lang.InputInfo))]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "Customer_EnableLDAP_Description")]
		[SupportsModelBindingAttribute]
		public bool EnableLDAP { get; set; }

		/// <summary>
		/// RequiredIf is given EnableLDAP and true. The placeholder key uses nameof, so a missing
		/// resource member fails at compile time instead of at lookup.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[RequiredIf("EnableLDAP",true)]
		[SupportsModelBindingAttribute]
		[Display(Name = "Customer_LDAPAddress_Label", ResourceType = typeof(Lang.InputInfo))]
		[FieldDescriptionAttribute(typeof(Lang.InputInfo), "Customer_LDAPAddress_Description")]
		[PlaceHolderAttribute(typeof(Lang.InputInfo), nameof(Lang.InputInfo.Customer_LDAPAddress_PlaceHolder))]
		public string LDAPAddress { get; set; }

		/// <summary>
		/// DefaultValue(true) is metadata only and does not initialise the property. A new instance
		/// holds false unless its creator, or a serializer that reads the attribute, sets it.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[SupportsModelBindingAttribute]
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[DefaultValue(true)]
		public bool NotifyDealerOfLicenseExpiry { get; set; }

		[System.Runtime.Serialization.DataMember]
		[SupportsModelBindingAttribute]
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[DefaultValue(true)]
		public bool NotifySystemAdminOfLicenseExpiry { get; set; }

		/// <summary>
		/// No validation or DataMember attribute is applied, so any string, null included, is
		/// accepted.
		/// </summary>
		[SupportsModelBindingAttribute]
		[Description("FQDN")]
		public string LDAPFQDN { get; set; }

		/// <summary>
		/// The UnitType is seconds, and the range is 1 to 9999. DefaultValue(600) does not assign
		/// 600, so a fresh instance holds 0 and fails Range until it is given a value.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[SupportsModelBindingAttribute]
		[Description("Polling Time")]
		[DefaultValue(600)]
		[Range(1, 9999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		[UnitTypeAttribute(UnitTypes.Seconds)]
		public int LDAPPollingTime { get; set; }

		/// <summary>
		/// Nullable, and Range accepts null, so leaving it empty is valid; a supplied value must be
		/// 1 to 65535.
		/// </summary>
		[SupportsModelBindingAttribute()]
		[Description("Default Site Code")]
		[Range(1, 65535, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		[System.Runtime.Serialization.DataMember]
		public int? DefaultSiteCode { get; set; }

		/// <summary>
		/// This and the LDAP members after it carry IgnorePanelChange, unlike the settings above.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[DefaultValue(true)]
		[SupportsModelBindingAttribute]
		[IgnorePanelChange]
		public bool AllowLDAPAuthentication { get; set; }

		[System.Runtime.Serialization.DataMember]
		[DefaultValue(true)]
		[SupportsModelBindingAttribute]
		[IgnorePanelChange]
		public bool AllowLDAPGroupSync { get; set; }

		[System.Runtime.Serialization.DataMember]
		[DefaultValue(true)]
		[SupportsModelBindingAttribute]
		[IgnorePanelChange]
		public bool AllowLDAPCustomFieldSync { get; set; }

		/// <summary>
		/// LDAPFixedSiteCode's RequiredIf refers to this property through nameof, so a rename
		/// carries through. An unset value is the enum's zero value.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[SupportsModelBindingAttribute]
		[IgnorePanelChange]
		public LDAPCredentialMethod LDAPCredentialMethod { get; set; }

		/// <summary>
		/// RequiredIf ties this to LDAPCredentialMethod being FixedSiteCode and uses a literal
		/// English message instead of a resource. Range accepts null and checks 1 to 65535 only
		/// when a value is present. DefaultValue(33) does not assign 33.
		/// </summary>
		[RequiredIf(nameof(LDAPCredentialMethod), LDAPCredentialMethod.FixedSiteCode, ErrorMessage = "Site Code is required if using a fixed sitecode")]
		[System.Runtime.Serialization.DataMember]
		[DefaultValue(33)]
		[Range(1, 65535, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		[SupportsModelBindingAttribute]
		[IgnorePanelChange]
		public int? LDAPFixedSiteCode { get; set; }

		/// <summary>
		/// DefaultValue(5) is metadata only, so the property starts at 0, which the 4 to 9 Range
		/// rejects until a value is assigned.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[DefaultValue(5)]
		[SupportsModelBindingAttribute]
		[IgnorePanelChange]
		[Range(4, 9, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		public int LDAPAutoGeneratedPinSize { get; set; }
	}
}

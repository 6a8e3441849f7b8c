/*
 * Carries an SMTP settings update as a plain data object with no logic of its own: every rule it
 * keeps is a DataAnnotations or CommonValidators attribute, checked when the request is validated.
 * Its labels, placeholders and descriptions come from keys in Lang.InputInfo, as in
 * SystemSettingsViewModel, but its rules are looser. No field is unconditionally required.
 * UpdateEmailSettingsResponse is the matching result type, whose TestEmailSent flag answers this
 * request's SendTestEmail.
 */
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using CommonValidators;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.CustomerService
{
	/// <summary>
	/// Request body for changing only the SMTP settings. Most fields are conditionally required
	/// against HostAddress rather than always required.
	/// </summary>
	public class UpdateEmailSettings
	{
		#region Email Settings
		/// <summary>
		/// Only a maximum of 255 characters is set here, with no MinimumLength and no RequiredIf. A
		/// null, empty or one-character username therefore passes, whereas
		/// SystemSettingsViewModel.Username rejects values shorter than 2 characters.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
		[FieldDescriptionAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_Username_Description")]
		[PlaceHolderAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_Username_PlaceHolder")]
		[Display(Name = "EmailConfiguration_Username_Label", ResourceType = typeof(ProtectorNet.Lang.InputInfo))]
		[System.ComponentModel.Description("The username required for authenticating and sending email via SMTP")]
		public string Username { get; set; }

		/// <summary>
		/// Unlike SystemSettingsViewModel.Password, this one is a data member and is read from the
		/// request.
		/// </summary>
		[StringLength(512, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
		[System.Runtime.Serialization.DataMember]
		[FieldDescriptionAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_Password_Description")]
		[PlaceHolderAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_Password_PlaceHolder")]
		[Display(Name = "EmailConfiguration_Password_Label", ResourceType = typeof(ProtectorNet.Lang.InputInfo))]
		[System.ComponentModel.Description("The password required for authenticating and sending email via SMTP")]
		public string Password { get; set; }

		/// <summary>
		/// Its requirement is tied to HostAddress through RequiredIf. When it is present, it must
		/// also be a well-formed email address.
		/// </summary>
		[RequiredIf("HostAddress")]
		[EmailAddress]
		[System.Runtime.Serialization.DataMember]
		[FieldDescriptionAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_ReplyAddress_Description")]
		[PlaceHolderAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_ReplyAddress_PlaceHolder")]
		[Display(Name = "EmailConfiguration_ReplyAddress_Label", ResourceType = typeof(ProtectorNet.Lang.InputInfo))]
		[System.ComponentModel.Description("The password required for authenticating and sending email via SMTP")]
		[DisplayName("Reply Address")]
		public string ReplyAddress { get; set; }

		/// <summary>
		/// Optional, at most 255 characters. The port, SSL, reply address and test-email fields are
		/// conditioned on it.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
		[FieldDescriptionAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_HostAddress_Description")]
		[PlaceHolderAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_HostAddress_PlaceHolder")]
		[Display(Name = "EmailConfiguration_HostAddress_Label", ResourceType = typeof(ProtectorNet.Lang.InputInfo))]
		[System.ComponentModel.Description("The name of the SMTP server used for sending emails (eg: mail.ISPdomain.com)")]
		[DisplayName("SMTP Server")]
		public string HostAddress { get; set; }

		/// <summary>
		/// HostPort is a non-nullable int, so a request that omits it binds as 0. Range(1, 65535)
		/// is not conditioned on HostAddress and fails 0 on its own, whatever HostAddress holds.
		/// For example, 25 passes and 0 or 70000 fails.
		/// </summary>
		[Range(1, 65535, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
		[RequiredIf("HostAddress")]

		[DisplayName("SMTP Port")]
		[System.Runtime.Serialization.DataMember]
		[FieldDescriptionAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_HostPort_Description")]
		[PlaceHolderAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_HostPort_PlaceHolder")]
		[Display(Name = "EmailConfiguration_HostPort_Label", ResourceType = typeof(ProtectorNet.Lang.InputInfo))]
		[System.ComponentModel.Description("The port used to send emails via SMTP")]
		public int HostPort { get; set; }

		/// <summary>
		/// As a non-nullable bool, EnableSSL reads false when the request leaves it out. An omitted
		/// value and an explicit false are therefore the same to whatever consumes this model.
		/// </summary>
		[RequiredIf("HostAddress")]
		[DisplayName("Enable SSL")]
		[System.Runtime.Serialization.DataMember]
		[FieldDescriptionAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_EnableSSL_Description")]
		[PlaceHolderAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_EnableSSL_PlaceHolder")]
		[Display(Name = "EmailConfiguration_EnableSSL_Label", ResourceType = typeof(ProtectorNet.Lang.InputInfo))]
		[System.ComponentModel.Description("Defines if SSL is required to send emails via SMTP")]
		public bool EnableSSL { get; set; }


		/// <summary>
		/// This flag only asks for a test message. Whether one went out is reported separately
		/// through UpdateEmailSettingsResponse.TestEmailSent. An omitted value reads as false, so
		/// no test is requested.
		/// </summary>
		[RequiredIf("HostAddress")]
		[DisplayName("Send A Test Email")]
		[System.Runtime.Serialization.DataMember]
		[FieldDescriptionAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_SendTestEmail_Description")]
		[PlaceHolderAttribute(typeof(ProtectorNet.Lang.InputInfo), "EmailConfiguration_SendTestEmail_PlaceHolder")]
		[Display(Name = "EmailConfiguration_SendTestEmail_Label", ResourceType = typeof(ProtectorNet.Lang.InputInfo))]
		[System.ComponentModel.Description("Defines if a test email is sent upon succesful update of email settings")]
		public bool SendTestEmail { get; set; }
		#endregion

	}
}

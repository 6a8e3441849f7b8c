using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Mail;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.U2F;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Caching;
using ProtectorNet.Db.SQL.Abstract;
using ProtectorNet.DbSizeNotifier;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Notifications.MessageGenerator;
using ProtectorNet.Notifications.Publish;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Extensions;
using ProtectorNet.WebAPI.Controllers;
using ProtectorNet.WebAPI.Controllers.AdministratorService;
using ProtectorNet.WebAPI.Controllers.System;

namespace ProtectorNet.WebServices.AuthenticationService
{
    /// <summary>
    /// ResetPassword request.
    /// </summary>
    public class ResetPassword
    {
        /// <summary>
        /// Username.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public string Username { get; set; }
    }

    /// <summary>
    /// ResetPasswordConfirmation request.
    /// </summary>
    public class ResetPasswordConfirmation
    {
        /// <summary>
        /// Username.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string Username { get; set; }
        /// <summary>
        /// Confirmation code from email.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string ConfirmationCode { get; set; }
        /// <summary>
        /// Password.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(16, MinimumLength = 6, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [Compare("PasswordConfirmation")]
        public string Password { get; set; }
         /// <summary>
         /// Confirms password.
         /// </summary>
         [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
         [StringLength(16, MinimumLength = 6, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        public string PasswordConfirmation { get; set; }
    }

    /// <summary>
    /// DetailsResponse object.
    /// </summary>
    public class DetailsResponse
    {
        /// <summary>
        /// DetailsResponse constructor.
        /// </summary>
        /// <param name="tenant">Tenant config.</param>
        /// <param name="timeProvider">TimeProvider.</param>
        /// <param name="webServerOptions">Web server port.</param>
        /// <param name="systemManagerOptions">System manager port.</param>
        /// <param name="admin">Administrator.</param>
        /// <param name="customer">Customer.</param>
        /// <param name="version">Software version.</param>
        /// <param name="licenseManager">License manager.</param>
        /// <param name="lastBackup">Last backup timestamp.</param>
        /// <param name="backupSettingsWarning">Backup settings warning.</param>
        /// <param name="dbInfo">Database info. Size and space.</param>
        /// <param name="alerts">Active alerts.</param>
        /// <param name="features"> Package features.</param>
        /// <param name="privileges"> Privileges.</param>
        /// <param name="uiOptions"> UI Options.</param>
        /// <param name="license">The license info.</param>
        public DetailsResponse(TenantConfig tenant, DateHelpers.ITimeProvider timeProvider, WebServerOptions webServerOptions, SystemManagerOptions systemManagerOptions, Administrator admin, Customer customer, Version version, Licensing.ILicenseInfo license, Licensing.ILicenseManager licenseManager, DateTime lastBackup, bool backupSettingsWarning, DatabaseInformation dbInfo, int alerts, VendorFeatureFlags features, UIOptions uiOptions, IReadOnlyDictionary<Permissions, ProtectorNet.Auth.Abstract.PermissionDetails> privileges)
        {
            // A missing email configuration and an empty host address are both treated as not
            // configured.
            EmailConfigured = !string.IsNullOrEmpty(customer.EmailConfiguration?.HostAddress);
            DefaultSiteCode = customer.DefaultSiteCode;
            // The enum is sent as its integer value, so renumbering the card format enum changes
            // what clients receive.
            DefaultCardFormat = (int)customer.DefaultCardFormat;
            Name = customer.Name;
            Description = customer.Description;
            Alerts = alerts;
            // The flag set is sent as a single integer. Clients test individual bits, so flag
            // values must stay stable.
            Features = (int)features;
            // The administrator's email address is reported as the username.
            Administrator = new AdministratorDetails {
                FirstName = admin.FirstName,
                LastName = admin.LastName,
                Username = admin.EmailAddress,
                IsSystemAdmin = admin.SystemAdmin,
                FullName = admin.Name,
                Id = admin.Id,
                PlaySoundOnAlert = admin.PlaySoundOnAlert,
                Language = admin.Language,
                Timezone = admin.Timezone,
                DateTimeFormat = admin.DateTimeFormat,
                MilitaryTime = admin.MilitaryTime,
                DefaultDashboardId = admin.DefaultDashboardId,
                AuthMethod = admin.AuthenticationMethod
            };

            // A TOTP secret takes precedence over a registered FIDO authenticator if both exist.
            // If neither exists, TFA keeps the enum's default value.
            if (!string.IsNullOrEmpty(admin.Credentials.TOTPHash))
                Administrator.TFA = TFAMethod.TOTP;
            else if (admin.AuthenticatorId.HasValue)
                Administrator.TFA = TFAMethod.FIDO;

            Installation = new InstallationDetails {
                HostName = customer.ServerAddress,
                WebServerPort = webServerOptions.Port,
                ManagementPort = systemManagerOptions.Port
            };
            // Each dealer field is taken from the tenant configuration when Hosted is true and
            // from the customer record otherwise. Hosted is read here, so its value at this point
            // decides which source is used.
            Hosted = tenant.Id != Guid.Empty;
            Dealer = new DealerDetails {
                EmailAddress = Hosted ? tenant.DealerEmail : customer.DealerEmail,
                Name = Hosted ? tenant.DealerName : customer.DealerName,
                PhoneNumber = Hosted ? tenant.DealerPhone : customer.DealerPhoneNumber,
                Website = Hosted ? tenant.DealerSite : customer.DealerWebsite
            };
            // Sends the full version string as produced by Version.ToString, which includes every
            // defined component.
            SoftwareVersion = version.ToString();
            // An empty tenant Guid means a single-site installation. MultiTenantMode and
            // DeploymentType are both derived from this same test, so change them together to keep
            // them consistent.
            MultiTenantMode = tenant.Id != Guid.Empty;
            TenantId = tenant.Id;

            // DateTime.MinValue means no backup has been recorded. In that case LastBackup stays
            // null and the backup age is measured from the original licence start date instead.
            if (lastBackup == DateTime.MinValue)
            {
                // TimeSpan.Days counts whole days only, so the notice appears from the eighth full
                // day. For example, 7 days and 23 hours gives 7, which is not greater than 7, so
                // there is no notice; 8 days gives a notice.
                BackupNotice = (timeProvider.Now() - customer.OriginalLicenseStartDate).Days > 7;
            }
            else
            {
                LastBackup = lastBackup;
                // Same whole-day rule as above, measured from the recorded backup. A backup 3 days
                // ago gives false; one 10 days ago gives true.
                BackupNotice = (timeProvider.Now() - lastBackup).Days > 7;
            }

            // Passed through unchanged; unlike BackupNotice, this is not computed here.
            BackupWarning = backupSettingsWarning;

            // Uses the TenantId set above, so it agrees with MultiTenantMode. "Deployed" and
            // "MultiTenant" are the only two values produced here.
            if (TenantId == Guid.Empty)
                DeploymentType = "Deployed";
            else
                DeploymentType = "MultiTenant";

            // The permission map is stored by reference, not copied.
            Privileges = privileges;
            // Reflects whether the licence manager allows a licence update, not whether a licence
            // is present.
            CanLicense = licenseManager.CanUpdateLicense;
            License = license;
            // LDAP counts as enabled whenever a directory FQDN is stored; the connection itself is
            // not checked here.
            LdapEnabled = !string.IsNullOrEmpty(customer.LDAPFQDN);
            // True whenever a purge setting exists at all, whatever that setting contains.
            PurgeSetup = customer.PurgeSetup.HasValue;
            // Later reads go through this local copy of the database information.
            var dbInfoLocal = dbInfo;
            // The warning needs all three conditions: an Express database, the banner enabled for
            // the customer, and usage strictly above the notify threshold. For example, 80 percent
            // used with a threshold of 80 gives no warning; 81 gives a warning.
            DatabaseSizeWarning = dbInfoLocal.Express && customer.ShowDatabaseSizeBanner && dbInfoLocal.Percent > customer.DatabaseNotifyPercent;
            // The raw percentage is sent even when no warning is raised, so the client can show
            // usage on its own.
            DatabasePercent = dbInfoLocal.Percent;
            MaxUserProfileSizeInMb = uiOptions.MaxUserProfileSizeInMB;
            // The key is passed through unchanged from the customer record.
            VKey = customer.VKey;
            WebAddress = customer.WebAddress;
            // Always set to Professional by this constructor.
            SoftwareType = SoftwareType.Professional;
            // Only the presence of a token is reported, never the token itself. Both null and
            // empty count as absent.
            StidAccessToken = customer.StidAccessToken is not null && customer.StidAccessToken != "";
        }

        /// <summary>
        /// The site name;
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The site description.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Authenticated admin.
        /// </summary>
        public AdministratorDetails Administrator { get; set; }
        /// <summary>
        /// The administrators' privileges.
        /// </summary>
        public IReadOnlyDictionary<Permissions, PermissionDetails> Privileges { get; set; }
        /// <summary>
        /// Dealer.
        /// </summary>
        public DealerDetails Dealer { get; set; }
        /// <summary>
        /// Installation.
        /// </summary>
        public InstallationDetails Installation { get; set; }
        /// <summary>
        /// Software version.
        /// </summary>
        public string SoftwareVersion { get; set; }
        /// <summary>
        /// True if can update license file.
        /// </summary>
        public bool CanLicense { get; set; }
        /// <summary>
        /// License information.
        /// </summary>
        public Licensing.ILicenseInfo License { get; set; }
        /// <summary>
        /// True if the system is connected to an LDAP directory to enable participant editing.
        /// </summary>
        public bool LdapEnabled { get; set; }
        /// <summary>
        /// True if multi tenant.
        /// </summary>
        public bool MultiTenantMode { get; set; }
        /// <summary>
        /// Tenant id.
        /// </summary>
        public Guid TenantId { get; set; }
        /// <summary>
        /// True if hosted deployment.
        /// </summary>
        public bool Hosted { get; set; }
        /// <summary>
        /// Last backup timestamp.
        /// </summary>
        public DateTime? LastBackup { get; set; }
        /// <summary>
        /// True if notice that a backup has been due for at least 7 days.
        /// </summary>
        public bool BackupNotice { get; set; }
        /// <summary>
        /// True if warning that the backup settings need to be reviewed.
        /// </summary>
        public bool BackupWarning { get; set; }
        /// <summary>
        /// Access key for cardholder images.
        /// </summary>
        public string VKey { get; set; }
        /// <summary>
        /// Default facility code.
        /// </summary>
        public int? DefaultSiteCode { get; set; }
        /// <summary>
        /// Default card format.
        /// </summary>
        public int DefaultCardFormat { get; set; }
        /// <summary>
        /// Deployment type.
        /// </summary>
        public string DeploymentType { get; set; }
        /// <summary>
        /// Purge setup.
        /// </summary>
        public bool PurgeSetup { get; set; }
        /// <summary>
        /// Database Size Warning.
        /// </summary>
        public bool DatabaseSizeWarning { get; set; }
        /// <summary>
        /// Database percent.
        /// </summary>
        public decimal DatabasePercent { get; set; }
        /// <summary>
        /// Max UserProfile Size In Mb.
        /// </summary>
        public int MaxUserProfileSizeInMb { get; set; }
        /// <summary>
        /// Number of alerts.
        /// </summary>
        public int Alerts { get; set; }
        /// <summary>
        /// Enabled vendor features.
        /// </summary>
        public int Features { get; set; }
        /// <summary>
        /// Email configured.
        /// </summary>
        public bool EmailConfigured { get; set; }
        /// <summary>
        /// SoftwareType.
        /// </summary>
        public SoftwareType SoftwareType { get; set; }
        /// <summary>
        /// Web address.
        /// </summary>
        public string WebAddress { get; set; }
        /// <summary>
        /// True if STID access token is enabled.
        /// </summary>
        public bool StidAccessToken { get; set; }
    }

    /// <summary>
    /// Authenticated Administrator details.
    /// </summary>
    public class AdministratorDetails
    {
        /// <summary>
        /// First name.
        /// </summary>
        public string FirstName { get; set; }
        /// <summary>
        /// Last name.
        /// </summary>
        public string LastName { get; set; }
        /// <summary>
        /// Full name.
        /// </summary>
        public string FullName { get; set; }
        /// <summary>
        /// Username.
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// True if system administrator.
        /// </summary>
        public bool IsSystemAdmin { get; set; }
        /// <summary>
        /// Administrator's id.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Play sound on alert.
        /// </summary>
        public bool PlaySoundOnAlert { get; set; }
        /// <summary>
        /// Language.
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// Timezone.
        /// </summary>
        public string Timezone { get; set; }
        /// <summary>
        /// Date time format.
        /// </summary>
        public string DateTimeFormat { get; set; }
        /// <summary>
        /// 24h clock?.
        /// </summary>
        public bool MilitaryTime { get; set; }
        /// <summary>
        /// Id of administrator's default dashboard - null is Landing Page is their default
        /// </summary>
        public int? DefaultDashboardId { get; set; }
        /// <summary>
        /// The administrator's configured sign-in method, copied from the administrator record.
        /// </summary>
        public AuthenticationMethod AuthMethod { get; set; }
        /// <summary>
        /// Set only when the administrator has a TOTP secret or a FIDO authenticator; otherwise it
        /// stays at the enum default.
        /// </summary>
        public TFAMethod TFA { get; set; }
    }

    /// <summary>
    /// Dealer details.
    /// </summary>
    public class DealerDetails
    {
        /// <summary>
        /// Dealer's name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Dealer's phone number.
        /// </summary>
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Dealer's website.
        /// </summary>
        public string Website { get; set; }
        /// <summary>
        /// Dealer's email address.
        /// </summary>
        public string EmailAddress { get; set; }
    }

    /// <summary>
    /// Installation details.
    /// </summary>
    public class InstallationDetails
    {
        /// <summary>
        /// Web Server Port.
        /// </summary>
        public int WebServerPort { get; set; }
        /// <summary>
        /// Host Name.
        /// </summary>
        public string HostName { get; set; }
        /// <summary>
        /// System Manager Port.
        /// </summary>
        public int ManagementPort { get; set; }
    }

    /// <summary>
    /// IsAuthenticatedResponse.
    /// </summary>
    public class IsAuthenticatedResponse
    {
        /// <summary>
        /// Status details for the check; the Authenticated flag carries the actual result.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// True if user is authenticated.
        /// </summary>
        public bool Authenticated { get; set; }
    }

    /// <summary>
    /// Contains available options for signing in.
    /// </summary>
    public class AuthOptionsResponse
    {
        /// <summary>
        /// List of supported OAuth providers.
        /// </summary>
        public List<OAuthOption> OAuth { get; set; } = new List<OAuthOption>();
    }

    /// <summary>
    /// Details about an OAuth buttons.
    /// </summary>
    public class OAuthOption
    {
        /// <summary>
        /// Display name of the OAuth provider shown on the sign-in button.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Icon shown on the provider's sign-in button.
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// Address the client follows to start sign-in with this provider.
        /// </summary>
        public string URL { get; set; }
    }

    /// <summary>
    /// Login model request.
    /// </summary>
    public class LoginModel
    {
        /// <summary>
        /// User's email address or username.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string UserName { get; set; }
        /// <summary>
        /// User's password.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataType(DataType.Password)]
        public string Password { get; set; }
        /// <summary>
        /// TOTPCode for two factor authentication
        /// </summary>
        public string TOTPCode { get; set; }

        /// <summary>
        /// New Password.
        /// </summary>
        public string NewPassword { get; set; }

        /// <summary>
        /// Token returned when LoginRequest fails with a TFA method required
        /// </summary>
        public string Token { get; set; }
    }

    /// <summary>
    /// LoginSuccessResponse.
    /// </summary>
    public class LoginSuccessResponse
    {
        /// <summary>
        /// SessionId.
        /// </summary>
        public string SessionId { get; set; }
        /// <summary>
        /// UserName.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// ReferrerUrl.
        /// </summary>
        public string ReferrerUrl { get; set; }
        /// <summary>
        /// LoginSuccessResponse constructor.
        /// </summary>
        /// <param name="username">Username.</param>
        public LoginSuccessResponse(string username)
        {
            // Only the username is set here. SessionId and ReferrerUrl stay null until assigned
            // elsewhere.
            UserName = username;
            }
    }

    /// <summary>
    /// LoginFailedResponse.
    /// </summary>
    public class LoginFailedResponse
    {
        /// <summary>
        /// Every constructor fills this with the authentication-failure code and message.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Null means an ordinary failure. A value names the second factor the client must supply
        /// on the next attempt.
        /// </summary>
        public TFAMethod? TFARequired { get; set; }
        /// <summary>
        /// Indicates that the password has expired and a new one is needed before sign-in can
        /// succeed.
        /// </summary>
        public bool PasswordExpired { get; set; }
        /// <summary>
        /// Password rules for the client to show alongside a failure; null unless assigned.
        /// </summary>
        public PasswordReqs PasswordReqs { get; set; }

        /// <summary>
        /// Null unless assigned; carries assertion options for an authenticator challenge.
        /// </summary>
        public string AssertionOptions { get; set; }
        
        /// <summary>
        /// Plain failure with no second factor required. Error code and message are deliberately
        /// the same generic text for every failure.
        /// </summary>
        public LoginFailedResponse()
        {
            ResponseStatus = new ResponseStatus() { ErrorCode = Validation.AuthFailure, Message = Validation.AuthFailure };
        }

        /// <summary>
        /// Used when the password step succeeded but a second factor is still required. The status
        /// still reports an authentication failure.
        /// </summary>
        public LoginFailedResponse(TFAMethod method)
        {
            // Setting this tells the client which second factor to collect before resubmitting.
            TFARequired = method;
            ResponseStatus = new ResponseStatus() { ErrorCode = Validation.AuthFailure, Message = Validation.AuthFailure };
        }
    }

    /// <summary>
    /// InviteDetailsResponse.
    /// </summary>
    public class InviteDetailsResponse
    {
        /// <summary>
        /// Details shown to an invited administrator before enrolment.
        /// </summary>
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Language { get; set; }

        /// <summary>
        /// Password rules the enrolment form must satisfy; null unless assigned.
        /// </summary>
        public PasswordReqs PasswordReqs { get; set; }
    }

    /// <summary>
    /// EnrollAdministratorRequest.
    /// </summary>
    public class EnrollAdministratorRequest
    {
        /// <summary>
        /// Administrator's firstname.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(64, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]
        public string FirstName { get; set; }
        /// <summary>
        /// Administrator's lastname.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(64, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]
        public string LastName { get; set; }
        /// <summary>
        /// Administrator's language.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string Language { get; set; }
        /// <summary>
        /// Administrator's password.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(255, MinimumLength = 6, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [Compare("PasswordConfirmation")]
        [MayNotContainValidator(new char[] { '<', '>' })]
        public string Password { get; set; }
        /// <summary>
        /// Administrator's password confirmation.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(255, MinimumLength = 6, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '<', '>' })]
        public string PasswordConfirmation { get; set; }
    }
}

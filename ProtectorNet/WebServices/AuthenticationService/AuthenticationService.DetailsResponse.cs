/*
 * Builds the summary the client receives about the signed-in administrator and the installation.
 * All the work happens in the constructor, which copies and derives values from the tenant,
 * customer, administrator, licence, backup and database inputs into flat properties and three
 * nested detail objects, so an instance is complete once it is constructed. The only real logic
 * adjusts the feature flags for cloud licences and decides the backup and database size notices.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Cameras;
using ProtectorNet.Licensing.Cloud;
using System;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.AuthenticationService
{
	public class DetailsResponse
	{
		/// <summary>
		/// Reference arguments are dereferenced without null checks, except for members reached
		/// through ?., so a null customer, admin, tenant, version, licenseManager, timeProvider or
		/// options object throws NullReferenceException.
		/// </summary>
		public DetailsResponse(TenantConfig tenant,
													 DateHelpers.ITimeProvider timeProvider,
													 WebServerOptions webServerOptions,
													 SystemManagerOptions systemManagerOptions,
													 Administrator admin,
													 Customer customer,
													 Version version,
													 ILicenseInfo license,
													 ICameraLicenseInfo cameraLicense,
													 ILicenseManager licenseManager,
													 DateTime lastBackup,
													 bool backupSettingsWarning,
													 DbSizeNotifier.DatabaseInformation dbInfo,
													 int alerts,
													 VendorFeatureFlags features,
													 UIOptions uiOptions,
													 IReadOnlyDictionary<Permissions, PermissionDetails> privileges,
													 bool obsidianLinked,
													 bool obsidianConnected)
		{
			// A missing email configuration and an empty host address both count as not
			// configured.
			EmailConfigured = !string.IsNullOrEmpty(customer.EmailConfiguration?.HostAddress);
			DefaultSiteCode = customer.DefaultSiteCode;
			DefaultCardFormat = (int)customer.DefaultCardFormat;
			Name = customer.Name;
			Description = customer.Description;
			Alerts = alerts;
			// Login falls back to the email address when the administrator has no credentials or a
			// null credential username. Username is always the email address.
			Administrator = new AdministratorDetails
			{
				FirstName = admin.FirstName,
				LastName = admin.LastName,
				Username = admin.EmailAddress,
				Login = admin.Credentials?.Username ?? admin.EmailAddress,
				IsSystemAdmin = admin.SystemAdmin,
				FullName = admin.Name,
				Id = admin.Id,
				PlaySoundOnAlert = admin.PlaySoundOnAlert,
				Language = admin.Language,
				Timezone = admin.Timezone,
				DateTimeFormat = admin.DateTimeFormat,
				MilitaryTime = admin.MilitaryTime,
				DefaultDashboardId = admin.DefaultDashboardId,
				AuthMethod = admin.AuthenticationMethod,
				ShowAIOnDashboard = admin.ShowAIOnDashboard,
			};
			// TOTP takes precedence when both a TOTP hash and an authenticator id are present.
			// With neither, TFA keeps its enum default value.
			if (!string.IsNullOrEmpty(admin.Credentials?.TOTPHash))
			{
				Administrator.TFA = TFAMethod.TOTP;
			}
			else if (admin.AuthenticatorId.HasValue)
			{
				Administrator.TFA = TFAMethod.FIDO;
			}

			Installation = new InstallationDetails
			{
				HostName = customer.ServerAddress,
				WebServerPort = webServerOptions.Port,
				ManagementPort = systemManagerOptions.Port,
			};
			Hosted = tenant.Id != Guid.Empty;
			Dealer = new DealerDetails
			{
				EmailAddress = Hosted ? tenant.DealerEmail : customer.DealerEmail,
				Name = Hosted ? tenant.DealerName : customer.DealerName,
				PhoneNumber = Hosted ? tenant.DealerPhone : customer.DealerPhoneNumber,
				Website = Hosted ? tenant.DealerSite : customer.DealerWebsite,
			};

			// Only cloud licences change the feature flags passed in. For any other licence,
			// including null, the flags are copied as given. Each branch assigns Features, so it
			// reflects the final mask.
			if (license is CloudLicenseInfo cloud)
			{
				var hasActionPlan = cloud.SupportsActionPlans;
				// ActionPlan is turned on in only three cases: paid and Active, unpaid and in
				// Grace, or unpaid and in Trial. For example, with SupportsActionPlans,
				// ACECardPaid false and Status Trial, the bit is set, while the same licence with
				// ACECardPaid true has it cleared. Without SupportsActionPlans the bit is always
				// cleared.
				if (hasActionPlan && cloud.ACECardPaid && cloud.Status == LicenseStatus.Licensed)
				{
					features |= VendorFeatureFlags.ActionControlEngine;
					Features = (int)features;
				}
				else if (hasActionPlan && !cloud.ACECardPaid && cloud.Status == LicenseStatus.ExpiredGracePeriod)
				{
					features |= VendorFeatureFlags.ActionControlEngine;
					Features = (int)features;
				}
				else if (hasActionPlan && !cloud.ACECardPaid && cloud.Status == LicenseStatus.Trial)
				{
					features |= VendorFeatureFlags.ActionControlEngine;
					Features = (int)features;
				}
				else if (hasActionPlan && cloud.ACECardPaid && cloud.Status == LicenseStatus.Trial)
				{
					features &= ~VendorFeatureFlags.ActionControlEngine;
					Features = (int)features;
				}
				else if (hasActionPlan && cloud.ACECardPaid && cloud.Status == LicenseStatus.ExpiredGracePeriod)
				{
					features &= ~VendorFeatureFlags.ActionControlEngine;
					Features = (int)features;
				}
				else if (hasActionPlan && !cloud.ACECardPaid && cloud.Status == LicenseStatus.Licensed)
				{
					features &= ~VendorFeatureFlags.ActionControlEngine;
					Features = (int)features;
				}
				else
				{
					features &= ~VendorFeatureFlags.ActionControlEngine;
					Features = (int)features;
				}

				// Maps is forced to match SupportsMaps and overrides whatever the incoming flags
				// held. This bit is independent of the ActionPlan result.
				var hasMaps = cloud.SupportsMaps;
				if (hasMaps)
				{
					features |= VendorFeatureFlags.Maps;
					Features = (int)features;
				}
				else
				{
					features &= ~VendorFeatureFlags.Maps;
					Features = (int)features;
				}
			}
			else
			{
				Features = (int)features;
			}
			SoftwareVersion = version.ToString();
			MultiTenantMode = tenant.Id != Guid.Empty;
			TenantId = tenant.Id;
			// A lastBackup equal to DateTime.MinValue leaves LastBackup null and measures the age
			// from the original licence start date instead.
			if (lastBackup == DateTime.MinValue)
			{
				// TimeSpan.Days truncates, so the notice needs a full eight days: 7 days 23 hours
				// gives 7 and no notice, while 8 days gives 8 and a notice.
				BackupNotice = (timeProvider.Now() - customer.OriginalLicenseStartDate).Days > 7;
			}
			else
			{
				LastBackup = lastBackup;
				BackupNotice = (timeProvider.Now() - lastBackup).Days > 7;
			}
			BackupWarning = backupSettingsWarning;
			// DeploymentType and MultiTenantMode both test the tenant id against Guid.Empty, so
			// the two always agree.
			DeploymentType = TenantId == Guid.Empty ? "Deployed" : "MultiTenant";
			Privileges = privileges;
			CanLicense = licenseManager.CanUpdateLicense;
			License = license;
			CameraLicense = cameraLicense;
			LdapEnabled = !string.IsNullOrEmpty(customer.LDAPFQDN);
			PurgeSetup = customer.PurgeSetup.HasValue;
			var info = dbInfo;
			// The warning needs all three conditions, and the percent must be strictly above the
			// threshold: with DatabaseNotifyPercent at 80, a percent of 80 gives no warning and
			// 80.5 does. DatabasePercent is set either way.
			DatabaseSizeWarning = info.Express && customer.ShowDatabaseSizeBanner && info.Percent > customer.DatabaseNotifyPercent;
			DatabasePercent = info.Percent;
			MaxUserProfileSizeInMb = uiOptions.MaxUserProfileSizeInMB;
			VKey = customer.VKey;
			WebAddress = customer.WebAddress;
			SoftwareType = SoftwareType.TALSATEC;
			// Only whether a non-empty token exists is exposed; the property is a bool, so the
			// token text never appears here.
			StidAccessToken = customer.StidAccessToken != null && customer.StidAccessToken != "";
			UniqueServerId = customer.UniqueServerId;
			AllowKabaEvo = customer.AllowKabaEvo;
			CredentialNameRequired = customer.CredentialNameRequired;
			ShowUserAudit = customer.ShowUserAudit;
			ObsidianClient = obsidianLinked;
			ObsidianConnected = obsidianConnected;
		}

		public string Name { get; set; }

		public string Description { get; set; }

		public AdministratorDetails Administrator { get; set; }

		public IReadOnlyDictionary<Permissions, PermissionDetails> Privileges { get; set; }

		public DealerDetails Dealer { get; set; }

		public InstallationDetails Installation { get; set; }

		public string SoftwareVersion { get; set; }

		public bool CanLicense { get; set; }

		public ILicenseInfo License { get; set; }

		public ICameraLicenseInfo CameraLicense { get; set; }

		public bool LdapEnabled { get; set; }

		public bool MultiTenantMode { get; set; }

		public Guid TenantId { get; set; }

		public bool Hosted { get; set; }

		/// <summary>
		/// Stays null unless a backup time other than DateTime.MinValue was supplied.
		/// </summary>
		public DateTime? LastBackup { get; set; }

		public bool BackupNotice { get; set; }

		public bool BackupWarning { get; set; }

		public string VKey { get; set; }

		public int? DefaultSiteCode { get; set; }

		public int DefaultCardFormat { get; set; }

		public string DeploymentType { get; set; }

		public bool DatabaseSizeWarning { get; set; }

		public decimal DatabasePercent { get; set; }

		public bool PurgeSetup { get; set; }

		public int MaxUserProfileSizeInMb { get; set; }

		public int Alerts { get; set; }

		/// <summary>
		/// Holds the VendorFeatureFlags bit mask as an int, after the constructor's cloud licence
		/// adjustments.
		/// </summary>
		public int Features { get; set; }

		public bool EmailConfigured { get; set; }

		public SoftwareType SoftwareType { get; set; }

		public string WebAddress { get; set; }

		public bool StidAccessToken { get; set; }

		public bool ObsidianClient { get; set; }

		public string UniqueServerId { get; set; }

		public bool AllowKabaEvo { get; set; }

		public bool CredentialNameRequired { get; set; }

		public bool ShowUserAudit { get; set; }

		public bool ObsidianConnected { get; set; }
	}

	public class AdministratorDetails
	{
		public string FirstName { get; set; }

		public string LastName { get; set; }

		public string FullName { get; set; }

		public string Username { get; set; }

		public string Login { get; set; }

		public bool IsSystemAdmin { get; set; }

		public int Id { get; set; }

		public bool PlaySoundOnAlert { get; set; }

		public string Language { get; set; }

		public string Timezone { get; set; }

		public string DateTimeFormat { get; set; }

		public bool MilitaryTime { get; set; }

		public int? DefaultDashboardId { get; set; }

		public AuthenticationMethod AuthMethod { get; set; }

		public TFAMethod TFA { get; set; }

		public bool ShowAIOnDashboard { get; set; }
	}

	public class DealerDetails
	{
		public string Name { get; set; }

		public string PhoneNumber { get; set; }

		public string Website { get; set; }

		public string EmailAddress { get; set; }
	}

	public class InstallationDetails
	{
		public int WebServerPort { get; set; }

		public string HostName { get; set; }

		public int ManagementPort { get; set; }
	}
}

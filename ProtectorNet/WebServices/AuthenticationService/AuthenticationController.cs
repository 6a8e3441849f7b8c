/*
 * Serves the web API's sign-in and account endpoints: password login with an optional TOTP or
 * security-key second factor, logout, session and permission queries, password reset by emailed
 * code, invite enrollment, and reading or updating the tenant's authentication settings. Each
 * action gets the tenant and a database context from base-class helpers and reads the tenant's
 * auth config from the config manager, answering NotFound or Unauthorized when that config is
 * missing. Login and reset state lives in database rows (attempt counters, reset requests, TOTP
 * steps, signature counters) and in the HTTP session (OAuth state map, pending assertion options),
 * so several endpoints expect to be called in sequence. Row changes on a success path are written
 * by one SaveChangesAsync at the end of the action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Fido2NetLib;
using Fido2NetLib.Objects;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MimeKit;
using OtpNet;
using ProtectorNet.ACE.Server;
using ProtectorNet.AD;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.DbSizeNotifier;
using ProtectorNet.EmailConfig;
using ProtectorNet.EntraID;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Cameras;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Locksets;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian;
using ProtectorNet.Security;
using ProtectorNet.Utilities;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.AdministratorService;

namespace ProtectorNet.WebServices.AuthenticationService
{
    /// <summary>
    /// API controller whose actions use absolute routes; the base class supplies the tenant,
    /// database, session, privilege-cache, linking and admin-activity helpers used throughout.
    /// </summary>
    public class AuthenticationController : SydeRo
    {
        private readonly IDatabaseOperations _databaseOperations;
        private readonly IDbSizeNotifier _dbSizeNotifier;
        private readonly IEmailConfigManager _emailConfigManager;
        private readonly IPathLocator _pathLocator;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILicenseDirector _licenseDirector;
        private readonly ILicenseManager              _licenseManager;
        private readonly ITimeProvider                _timeProvider;
        private readonly IWebHostEnvironment          _hostingEnvironment;
        private readonly ILogger<AuthenticationController> _log;
        private readonly IADManager _adManager;
        private readonly AuthOptions _authenticationOptions;
        private readonly IVendorFeatures _vendorFeatures;
        private readonly WebServerOptions _webServerOptions;
        private readonly SystemManagerOptions _systemManagerOptions;
        private readonly UIOptions _uiOptions;
        private readonly ProtectorNet.Auth.Abstract.Config.IAuthConfigManager _authConfigManager;
        private readonly ProtectorNet.Auth.Abstract.ITenantFidoProvider _fidoProvider;
        private readonly IEntraID _entraID;
        /// <summary>
        /// Only its Authorized flag is read here, and it is copied into the auth details response.
        /// </summary>
        private readonly ObsidianSignalRClientV2 _obsidianSignalRClient;
        /// <summary>
        /// Only consulted in GetAuthDetails, where a non-null Load() result becomes a true flag in
        /// the response.
        /// </summary>
        private readonly LinkCredentialStore _linkCredentialStore;

        /// <summary>
        /// Five injected services go straight to the base class and are not stored here; every
        /// other dependency is kept in a read-only field.
        /// </summary>
        public AuthenticationController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager, 
            IWebHostEnvironment               hostingEnv,
            AuthOptions authenticationOptions,
            IADManager adManager,
            ILogger<AuthenticationController> log,
            ITimeProvider timeProvider,
            IDbSizeNotifier dbSizeNotifier,
            IPathLocator pathLocator,
            IDatabaseOperations databaseOperations,
            IHttpContextAccessor httpContextAccessor,
            ITenantDatabaseLocator dbLocator,
            ILicenseDirector licenseDirector,
            ILinkingManager linkingManager,
            ILicenseManager licenseManager,
            IEmailConfigManager emailConfigManager,
            IVendorFeatures vendorFeatures,
            WebServerOptions webServerOptions,
            SystemManagerOptions systemManagerOptions,
            IAdminActivityFactory adminActivityFactory,
            UIOptions uiOptions,
            IPrivilegeCache privilegeCache,
            ProtectorNet.Auth.Abstract.Config.IAuthConfigManager authConfigManager,
            ProtectorNet.Auth.Abstract.ITenantFidoProvider fidoProvider,
            IEntraID entraID,
            ObsidianSignalRClientV2 signalRClient,
            LinkCredentialStore linkCredentialStore) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _timeProvider = timeProvider;
            _authenticationOptions = authenticationOptions;
            _adManager = adManager;
            _log = log;
            _httpContextAccessor = httpContextAccessor;
            _licenseManager = licenseManager;
            _emailConfigManager = emailConfigManager;
            _licenseDirector = licenseDirector;
            _pathLocator = pathLocator;
            _hostingEnvironment = hostingEnv;
            _dbSizeNotifier = dbSizeNotifier;
            _databaseOperations = databaseOperations;
            _vendorFeatures = vendorFeatures;
            _webServerOptions = webServerOptions;
            _systemManagerOptions = systemManagerOptions;
            _uiOptions = uiOptions;
            _authConfigManager = authConfigManager;
            _fidoProvider = fidoProvider;
            _entraID = entraID;
            _obsidianSignalRClient = signalRClient;
            _linkCredentialStore = linkCredentialStore;
        }

        /// <summary>
        /// Checks if session is authenticated.
        /// </summary>
        [HttpGet("/api/IsAuthenticated")]
        public async Task<ActionResult<IsAuthenticatedResponse>> IsAuthenticated()
        {
            // With no Authorize attribute on this action, the result is simply the session's own
            // IsAuthenticated flag.
            var session = await GetAdminSession();
            return Ok(new IsAuthenticatedResponse()
            {
                Authenticated = session.IsAuthenticated
            });
        }

        /// <summary>
        /// Accepts any of the three listed schemes; the response bundles customer, admin, license,
        /// version, alert, backup and database details gathered step by step below.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpGet("/api/AuthDetails")]
        public async Task<ActionResult<DetailsResponse>> GetAuthDetails()
        {
            // The context is disposed when the method returns, after every query below has
            // finished with its connection.
            using var db = await GetDb();
            var session = await GetAdminSession();
            var tenant = await GetTenant();

            // A session pointing at a missing customer is treated as an error, not as an empty
            // result, because license lookups and the response both need this row.
            var customer = await db.Customers.Include(e => e.EmailConfiguration).Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer is null)
                throw new InvalidOperationException("Invalid Customer");

            
            // Both license lookups use the session's tenant together with the customer row loaded
            // just above.
            var licInfo = await _licenseDirector.GetLicense(session.TenantId, customer);
            var cameraLicInfo = await _licenseDirector.GetCameraLicense(session.TenantId, customer);

            // The admin must match the session's id and belong to the session's customer, and
            // soft-deleted rows are filtered out, so a deleted admin with a live session gets an
            // exception here.
            var adminDetails = await db.Administrators.Include(e => e.Credentials).Include(e => e.Authenticator)
                .FilterSoftDeleted().Where(e => e.Id == session.AdministratorId && e.CustomerId == session.CustomerId)
                .FirstOrDefaultAsync();
            if (adminDetails is null) throw new InvalidOperationException("Administrator Not Found");
            
            // Each step is timed with the same stopwatch and logged at debug level, so the slow
            // part of this endpoint can be seen per step in the log.
            var sw = Stopwatch.StartNew();
            var privList = _privilegeCache.GetComputedPrivileges(tenant.Id, session.AdministratorId);
            sw.Stop();
            _log.LogDebug("ComputedPriv = {0}ms", sw.ElapsedMilliseconds);

            sw.Restart();
            // The reported version is the entry assembly's version, parsed from its full name.
            var thisApp = System.Reflection.Assembly.GetEntryAssembly();
            var name = new System.Reflection.AssemblyName(thisApp.FullName);
            var version = name.Version;
            sw.Stop();
            _log.LogDebug("Ver = {0}ms", sw.ElapsedMilliseconds);

            sw.Restart();
            // The unread alert count is scoped by administrator and the session's partition scope,
            // using the context's underlying connection.
            var alertCount = await _databaseOperations.QueryUnacknowledgedAlertsCount(db.Database.GetDbConnection(), session.AdministratorId, session.PartitionScope);
            sw.Stop();
            _log.LogDebug("Alert = {0}ms", sw.ElapsedMilliseconds);

            sw.Restart();
            var dbName = db.Database.GetDbConnection().Database;
            DateTime? lastBackup = null;
            try
            {
                // A failed backup query is logged and otherwise ignored: lastBackup stays null and
                // becomes DateTime.MinValue in the response, so the endpoint still answers.
                lastBackup = await _databaseOperations.QueryLastDatabaseBackup(db.Database.GetDbConnection(), dbName);
            }
            catch(Exception ex)
            {
                _log.LogError(ex, "Read last backup failure");
            }
            
            sw.Stop();
            _log.LogDebug("Backup = {0}ms", sw.ElapsedMilliseconds);

            sw.Restart();
            // The backup warning is signalled only by a file named Backup.warning existing in the
            // web server folder; its contents are not read.
            var backupSettingsWarning = System.IO.File.Exists(System.IO.Path.Combine(_pathLocator.WebServerPath, "Backup.warning"));
            // Two values are awaited inline as constructor arguments: the tenant's database info
            // and whether the link credential store returns a non-null value.
            return new OkObjectResult(new DetailsResponse(tenant, _timeProvider, _webServerOptions, _systemManagerOptions, adminDetails, customer, version, licInfo, cameraLicInfo, _licenseManager, lastBackup.GetValueOrDefault( DateTime.MinValue ), backupSettingsWarning, await _dbSizeNotifier.GetDatabaseInfo(session.TenantId, false), alertCount, _vendorFeatures.FeatureFlags, _uiOptions, privList, await _linkCredentialStore.Load() != null, _obsidianSignalRClient.Authorized ));
        }

        
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpGet("/api/Auth/Permissions")]
        public async Task<ActionResult> GetComputedPermissions()
        {
            var session = await GetAdminSession();
            // The dictionary comes from the privilege cache keyed by the session's tenant and
            // administrator, wrapped in a ValueResponse.
            return Ok(new ValueResponse<IReadOnlyDictionary<Permissions, PermissionDetails>>( _privilegeCache.GetComputedPrivileges(session.TenantId, session.AdministratorId)));
        }
        

        [HttpPost("/auth/logout")]
        [IgnoreLicenseRequestFilter]
        [Authorize]
        public async Task<IActionResult> Logout()
        {
            // Only the cookie scheme is signed out; the body carries the value false.
            await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            return Ok(new ValueResponse<bool>(false));
        }

        
        /// <summary>
        /// Resets an administrator's password.
        /// </summary>
        [HttpPost("/api/ResetPassword")]
        [IgnoreLicenseRequestFilter]
        [SwaggerNotDocumented]
        public async Task<ActionResult<GenericAddResponse>> RequestPasswordReset([FromBody] ResetPassword request)
        {                        
            // Entry point of the reset flow: it finds a live admin by case-insensitive username,
            // refuses LDAP accounts, voids older open requests, stores a new request holding the
            // encrypted code and emails the plain code.
            using var db = await GetDb();
            var tenant = await GetTenant();
            var admin = await db.Administrators.Include(e => e.Credentials).Where(a => a.Credentials.Username.ToUpper() == request.Username.ToUpper() && a.DeletedOn == null).FirstOrDefaultAsync();
            if (admin == null)
				return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound, new string[] { "Username" }));            

			// LDAP admins are refused because Login checks their password against the directory,
			// not against stored credentials.
			if (admin.AuthenticationMethod == AuthenticationMethod.Ldap)
				return await ReturnValidationError(request, new ValidationResult(Validation.AdminCannotResetPassword, new string[] { "Username" }));

			// FirstAsync throws if the admin's customer row is missing.
			var customer = await db.Customers.Where(e => e.Id == admin.CustomerId).Select(e => new { e.WebAddress, e.ServerAddress }).FirstAsync();
			string webAddress = customer.WebAddress;

			// With no configured web address the link base is rebuilt from request scheme, the
			// customer's server address, the configured port and the request path base, ending in
			// a slash so the fragment can be appended.
			if (String.IsNullOrEmpty(webAddress))
				webAddress = $"{this.Request.Scheme}://{customer.ServerAddress}:{_webServerOptions.Port}{this.Request.PathBase}/";

			// Older unconfirmed requests for the same name are marked invalid, so the lookup in
			// ResetPassword can only match the newest emailed code.
			var currentRequests = await db.PasswordResetRequests.Where(a => a.Username.ToLower() == request.Username.ToLower() && a.IsValid && a.ConfirmedOn == null).ToListAsync();

			foreach (var rq in currentRequests)
				rq.IsValid = false;

			// Attempts starts at zero and is raised by ResetPassword; the request keeps the stored
			// username casing, not the typed one.
			var resetRequest = new PasswordResetRequest
			{
				Attempts = 0,
				IsValid = true,
				RequestedByIP = GetIpAddress(),
				RequestedOn = _timeProvider.UtcNow(),
				Salt = CyvonixSecurityProvider.GetSalt(),
				Username = admin.Credentials.Username                
			};

			// The code is uppercased before both encryption and emailing, so the stored ciphertext
			// matches the upper-case form the user receives.
			var confirmationCode = GenerateConfirmationCode().ToUpper();
			// Only the encrypted form is stored; ResetPassword encrypts the submitted code and
			// compares ciphertexts, which relies on Encrypt giving the same output for the same
			// input.
			resetRequest.ConfirmationCode = RijndaelEncrypter.Encrypt(confirmationCode);

			// Tracked only; nothing is written until the save after the email is sent.
			db.PasswordResetRequests.Add(resetRequest);

			var emailConfig = await _emailConfigManager.GetEmailConfiguration(tenant.Id, admin.CustomerId);
            // Returning here leaves the new request and the invalidations unsaved, because
            // SaveChangesAsync has not run yet.
            if (emailConfig == null) return await ReturnValidationError(request, new ValidationResult(Validation.EmailSettingsNotConfigured, new string[] { "Username" }));

			// The email goes out before the save; if sending throws, neither the new request nor
			// the invalidations are stored.
			await emailConfig.SendEmail( CreateResetMailMessage(admin, resetRequest, confirmationCode, emailConfig.ReplyAddress, webAddress) );

			await db.SaveChangesAsync();			

			return Ok(new GenericAddResponse());
		}

		private MimeMessage CreateResetMailMessage(Administrator admin, PasswordResetRequest resetRequest, string confirmationCode, string from, string uri)
		{
			// The link targets a client-side route in the URL fragment carrying username and plain
			// code, e.g. base address, then #resetPassword/admin/ followed by the 32-character
			// code.
			string link = $"{uri}#resetPassword/{admin.Credentials.Username}/{confirmationCode}";

			/* Build the message */
			var message = new MimeMessage();
			message.From.Add(new MailboxAddress("", from));
			message.To.Add(new MailboxAddress("", admin.EmailAddress));
			message.Subject = Emails.PasswordResetRequest_Subject;
			message.Body = new BodyBuilder
			{
				HtmlBody = String.Format(Emails.PasswordResetRequest_Body, admin.Credentials.Username, resetRequest.RequestedByIP, confirmationCode, link)
			}.ToMessageBody();

			return message;
		}

		private string GenerateConfirmationCode()
		{
			// Builds the code from a new GUID's default string with its four dashes removed,
			// giving 32 hexadecimal characters; the loop copies them unchanged, so the result
			// equals that dash-free string.
			StringBuilder sb = new StringBuilder();

			var bytes = Guid.NewGuid().ToString().Replace("-", "", StringComparison.CurrentCultureIgnoreCase);

			for (int i = 0; i < bytes.Length; i++)
			{
				var b = bytes[i];
				sb.Append(b);
			}


			return sb.ToString();
		}

		private string GetIpAddress()
		{
			// Each step is null-conditional, so with no HTTP context, connection or remote address
			// the result is null and is stored as-is.
			return _httpContextAccessor.HttpContext?.Connection?.RemoteIpAddress?.ToString();
		}

		[HttpPost("/api/auth/invite/{inviteKey}")]
		public async Task<IActionResult> EnrollAdministrator([FromRoute] string inviteKey, [FromBody] EnrollAdministratorRequest request)
		{
            // Works only while invitations are enabled; that check failing, and unknown, expired
            // or already-used keys, all give a plain NotFound that does not say which check
            // failed.
            using var db = await GetDb();
            var tenant = await GetTenant();
            if (!_authConfigManager.TryGetConfig(tenant.Id, out var authConfig) || !authConfig.EnableInvitations)
                return NotFound();

            // Invite keys are matched case-insensitively and soft-deleted admins are skipped.
            var admin = await db.Administrators.Include(e => e.Credentials).FilterSoftDeleted().Where(e => e.InviteKey.ToLower() == inviteKey.ToLower()).FirstOrDefaultAsync();
            // InviteExpiry is nullable; a null expiry makes the comparison false, so such an
            // invite is not treated as expired.
            if (admin is null || admin.InviteExpiry < _timeProvider.UtcNow()) return NotFound();
            // An existing PasswordV2 means the invite was already completed, so the key cannot be
            // used to overwrite a password.
            if (!string.IsNullOrEmpty(admin.Credentials.PasswordV2)) return NotFound();

            // Password rules are checked before the confirmation match, so a weak password is
            // reported even when the two entries differ.
            if (!authConfig.Local.ValidatePassword(request.Password)) return await ReturnValidationError(request, new ValidationResult(Validation.PasswordRequirements, new string[] { "Password" }));
            if (request.Password != request.PasswordConfirmation) return await ReturnValidationError(request, new ValidationResult(Validation.PasswordConfirmationMismatch, new string[] { "PasswordConfirmation" }));
            
            // A missing language falls back to the server's current culture name, which must still
            // be a key of the available languages or the request is rejected.
            request.Language = request.Language ?? System.Globalization.CultureInfo.CurrentCulture.Name;
            if (!LanguageHelper.GetAvailableLanguages().ContainsKey(request.Language)) return await ReturnValidationError(request, new ValidationResult(String.Format(Validation.LanguageNotSupported, request.Language), new string[] { "Language" }));

            admin.FirstName = request.FirstName;
            admin.LastName = request.LastName;
            admin.Language = request.Language;
            // Clearing key and expiry makes the invite single-use: later lookups by the same key
            // find no row.
            admin.InviteKey = null;
            admin.InviteExpiry = null;
            // A fresh salt is stored next to the new hash; Login hashes with the stored salt, so
            // both must be written together.
            var salt   = CyvonixSecurityProvider.GetSalt();
            admin.Credentials.SetPasswordV2(CyvonixSecurityProvider.EncryptUpdate(request.Password, salt));
            admin.Credentials.Salt = salt;
            admin.Credentials.LastUpdated = _timeProvider.UtcNow();

            // The enrollment activity row is saved in the same SaveChangesAsync as the admin
            // changes.
            _adminActivityFactory.Create(db, admin, ActivityType.AdminEnrollment);
            await db.SaveChangesAsync();
            return Ok(new GenericAddResponse { Id = admin.Id });
        }

        [RequiresSysAdmin]
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpGet("/api/auth/config")]
        public async Task<IActionResult> GetAuthConfig()
		{
			// Returns a copy of the tenant config with every OAuth client secret blanked.
			var session = await GetAdminSession();

            if(!_authConfigManager.TryGetConfig(session.TenantId, out var authconfig))
                return NotFound();

            // Cleanup any secrets that might have been accidentally serialized
            var responseConfig = JsonSerializer.Deserialize<ProtectorNet.Auth.Abstract.Config.AuthConfig>(JsonSerializer.Serialize(authconfig));
            // The serialize and deserialize round trip yields a separate object graph, so blanking
            // below changes only the response copy, not the config held by the manager.
            foreach (var oauth in responseConfig.OAuth)
                oauth.ClientSecret = "";

            return Ok(responseConfig);
		}

		[RequiresSysAdmin]
		[HttpPut("/api/auth/config")]
		[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
		public async Task<IActionResult> UpdateAuthConfig([FromBody] ProtectorNet.Auth.Abstract.Config.AuthConfig newConfig)
		{
			// Saves a full replacement config while keeping stored OAuth secrets the client did
			// not resend, then records an audit entry of what changed.
			var session = await GetAdminSession();
            if (!_authConfigManager.TryGetConfig(session.TenantId, out var authconfig))
                return NotFound();

            // Ensure we don't overwrite the oauth secret
            foreach(var oauth in newConfig.OAuth.Where(e => string.IsNullOrEmpty(e.ClientSecret)))
            {
                // A provider with an empty secret is matched by Id to the stored one and inherits
                // its secret, since GetAuthConfig sends every secret blank; an Id with no stored
                // match keeps its empty secret.
                var sc = authconfig.OAuth.FirstOrDefault(e => e.Id == oauth.Id);
                if (sc != null) oauth.ClientSecret = sc.ClientSecret;
            }

            // Plug any duplicate violations if the user somehow managed to trigger them
            newConfig.Local.ProhibitedPasswords = newConfig.Local.ProhibitedPasswords.Distinct().ToList();

            // The new config is stored before the audit entry is built, so a failure writing the
            // activity row leaves the config already changed.
            await _authConfigManager.UpdateTenant(session.TenantId, newConfig);

            // Changes are diffed separately for the top-level config, its Local section and its
            // TFA section, and all three lists go into one activity entry against the session's
            // customer.
            var custom = new List<AdminActivityChange>();
            custom.AddRange(_adminActivityFactory.GenerateChanges(authconfig, newConfig));
            custom.AddRange(_adminActivityFactory.GenerateChanges(authconfig.Local, newConfig.Local));
            custom.AddRange(_adminActivityFactory.GenerateChanges(authconfig.TFA, newConfig.TFA));

            using var db = await GetDb();
            var customer = await db.Customers.Where(e => e.Id == session.CustomerId).FirstOrDefaultAsync();
            _adminActivityFactory.Create(db, customer, ActivityType.AuthConfigUpdated, e => e.AddRange(custom));
            await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(0,1));
        }

        [HttpGet("/api/auth/options")]
		public async Task<IActionResult> QueryAuthOptions()
		{
			// Lists the enabled OAuth providers as ready authorization URLs, each with its own
			// state value remembered in the session.
			var tenant = await GetTenant();
			if (!_authConfigManager.TryGetConfig(tenant.Id, out var authOptions))
				return NotFound();

			var response = new AuthOptionsResponse();
			var records = new Dictionary<string, string>();
			// Each enabled provider gets a random GUID state; TryAdd fails on a repeated Id, so
			// only the first provider with a given Id is offered.
			foreach (var oauth in authOptions.OAuth.Where(e => e.Enabled))
			{
				var state = Guid.NewGuid().ToString();
				if (!records.TryAdd(oauth.Id, state)) continue;
                var icon = "fas fa-sign-in";
				// The two Ids named in the switch get a brand icon class; any other Id keeps the
				// generic sign-in icon.
				switch(oauth.Id)
				{
					case "google":
						icon = "fab fa-google";
						break;
                    case "microsoft":
                        icon = "fab fa-microsoft";
                        break;
				}
				// Empty scopes default to openid email profile, which EscapeDataString writes into
				// the query string as openid%20email%20profile.
				var scopes = oauth.Scopes;
				if (String.IsNullOrEmpty(oauth.Scopes))
					scopes = "openid email profile";
				// The URL is built by hand as an authorization-code request; every value is
				// escaped, and a missing client id or redirect URI becomes an empty parameter
				// rather than being left out.
				response.OAuth.Add(new OAuthOption()
				{
					Name = oauth.Name,
                    URL = $"{oauth.AuthURL}?client_id={Uri.EscapeDataString(oauth.ClientId ?? "")}&redirect_uri={Uri.EscapeDataString(oauth.RedirectURI ?? "")}&response_type=code&scope={Uri.EscapeDataString(scopes)}&state={Uri.EscapeDataString(state)}",
                    Icon = icon
				});
			}
            // The whole Id-to-state map is written under one session key after the loop, so the
            // states issued by this call sit together.
            HttpContext.Session.Set("oauth.nonce", records);
            return Ok(response);
		}

		[HttpGet("/api/auth/invite/{inviteKey}")]
		public async Task<IActionResult> QueryInviteDetails([FromRoute] string inviteKey)
		{
            // Uses the same gatekeeping as EnrollAdministrator apart from the password check, and
            // returns the invited admin's names, language and the local password rules the new
            // password must meet.
            using var db = await GetDb();
			var tenant = await GetTenant();
            if (!_authConfigManager.TryGetConfig(tenant.Id, out var authConfig) || !authConfig.EnableInvitations)
                return NotFound();

            var admin = await
            db.Administrators.Include(e => e.Credentials).FilterSoftDeleted().Where(e => e.InviteKey.ToLower() == inviteKey.ToLower()).FirstOrDefaultAsync();
            if (admin is null || admin.InviteExpiry < _timeProvider.UtcNow()) return NotFound();
            return Ok(new GenericFindResponse<InviteDetailsResponse>(new InviteDetailsResponse
            {
                FirstName = admin.FirstName,
                LastName = admin.LastName,
                Language = admin.Language,
                PasswordReqs = new PasswordReqs()
                {
                    MinPasswordLength = authConfig.Local.MinPasswordLength,
                    MaxPasswordLength = authConfig.Local.MaxPasswordLength,
                    PasswordRequirements = authConfig.Local.PasswordRequirements
                }
            }));
		}

		/// <summary>
		/// Resets an administrator's password.
		/// </summary>
		[HttpPost("/api/ResetPassword/Confirm")]
		[IgnoreLicenseRequestFilter]
		[SwaggerNotDocumented]
		public async Task<ActionResult<GenericAddResponse>> ResetPassword([FromBody] ResetPasswordConfirmation request)
		{			
			// Second step of the reset flow: checks the new password, then the emailed code
			// against the newest open request, and on success sets the password and clears any
			// login lockout.
			using var db = await GetDb();
			var tenant = await GetTenant();
            if (!_authConfigManager.TryGetConfig(tenant.Id, out var authconfig))
                return NotFound();
            // Model validation runs only after the tenant config is found, so a tenant without
            // config answers NotFound even for a malformed body.
            if (!ValidateModelState(out var errorResult)) return errorResult;

            if (request.Password != request.PasswordConfirmation) return await ReturnValidationError(request, new ValidationResult(Validation.PasswordConfirmationMismatch, new string[] { "PasswordConfirmation" }));
			if (!authconfig.Local.ValidatePassword(request.Password)) return await ReturnValidationError(request, new ValidationResult(Validation.PasswordRequirements, new string[] { "Password" }));

            // Username lookup is case-insensitive and ignores soft-deleted admins.
            var admin = await db.Administrators
					.Include("Credentials")
					.Where(a => a.Credentials.Username.ToLower() == request.Username.ToLower() && a.DeletedOn == null).FirstOrDefaultAsync();
            if (admin == null) 
				return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound, new string[] { "Username" }));

			// Only a still-valid, unconfirmed request younger than HoursBeforeInvalid hours
			// qualifies; e.g. with a limit of 24, a request made 25 hours ago is ignored and the
			// caller gets RequestDenied.
			var resetRequest = await db.PasswordResetRequests
				.Where(a => a.Username.ToLower() == request.Username.ToLower() && a.IsValid && a.ConfirmedOn == null && a.RequestedOn > _timeProvider.UtcNow().AddHours(-PasswordResetRequest.HoursBeforeInvalid)).FirstOrDefaultAsync();
			
			
			if (resetRequest == null)
				return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied, new string[] { "Username" }));			

			// Wrong codes are counted on the request row: the first and second misses save the
			// count and answer RequestDenied, the third sets IsValid false so that request can no
			// longer be used and a new reset must be requested.
			if (resetRequest.ConfirmationCode != RijndaelEncrypter.Encrypt(request.ConfirmationCode))
			{
				resetRequest.Attempts += 1;				

				if (resetRequest.Attempts >= 3)
				{
					resetRequest.IsValid = false;

					await db.SaveChangesAsync();

					return await ReturnValidationError(request, new ValidationResult(Validation.RequestDeniedMaxAttempts, new string[] { "Username" }));
				}
				else
				{
					await db.SaveChangesAsync();

					return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied, new string[] { "Username" }));
				}
				
			}

			// Success stamps who confirmed and when, and invalidates the request so the code is
			// single-use.
			resetRequest.ConfirmedByIP = GetIpAddress();
			resetRequest.ConfirmedOn = _timeProvider.UtcNow();
			resetRequest.IsValid = false;
			
			// A fresh salt is generated; expiry is set PasswordExpiry days ahead, e.g. 90 gives
			// now plus 90 days, while 0 or less leaves no expiry.
			var salt = CyvonixSecurityProvider.GetSalt();

			admin.Credentials.SetPasswordV2(CyvonixSecurityProvider.EncryptUpdate(request.Password, salt));
			admin.Credentials.Salt = salt;
			admin.Credentials.LastUpdated = _timeProvider.UtcNow();
			admin.Credentials.ExpiresOn = authconfig.Local.PasswordExpiry > 0 ? (DateTime?)_timeProvider.UtcNow().AddDays(authconfig.Local.PasswordExpiry) : null;
			// Clearing the failed-login counter and timestamp also lifts any lockout Login would
			// enforce.
			admin.LoginAttempts = 0;
			admin.LastLoginAttempt = null;

			_adminActivityFactory.Create(db, admin, ActivityType.ResetPassword);
			await db.SaveChangesAsync();

			return Ok(new GenericAddResponse());
		}

        [HttpPost("/auth")]
        [IgnoreLicenseRequestFilter]
        public async Task<IActionResult> Login([FromBody] LoginModel request)
        {
            // One endpoint for every login round: the client repeats the same POST, adding
            // NewPassword, TOTPCode or Token as earlier 401 responses ask for them, and each round
            // checks the password again from the start.
            using var db = await GetDb();
            var tenant = await GetTenant();
            var ipaddress = GetRequestIPAddress();

            if (!ValidateModelState(out var error))
                return error;
			
			// A tenant without auth config gets the same generic 401 as a bad login.
			if (!_authConfigManager.TryGetConfig(tenant.Id, out var authconfig))
				return new UnauthorizedObjectResult(new LoginFailedResponse());
            _log.LogDebug("Attempting to authorize admin {0}", request.UserName);

            // Authenticator, credentials and customer are loaded with the admin because the
            // second-factor checks, hashing and license bookkeeping below all read them.
            var admin = await db.Administrators
                .Include(e => e.Authenticator)
                .Include(a => a.Credentials)
                .Include(a => a.Customer)
                .Where(a => a.Credentials.Username.ToLower() == request.UserName.ToLower() && a.DeletedOn == null && a.Credentials != null)
                .FirstOrDefaultAsync();

            // An unknown username is recorded as a failed-login activity with no admin and
            // answered with the same generic 401 as a wrong password.
            if (admin?.Credentials == null)
            {
                _adminActivityFactory.Create(db, admin, ActivityType.LoginFailed);
                await db.SaveChangesAsync();
                return new UnauthorizedObjectResult(new LoginFailedResponse());
            }
            
            // Lockout applies once the counter reaches MaxPasswordAttempts and a last attempt time
            // exists; the lock lasts MaxPasswordAttemptLockoutTime minutes from that time.
            if (admin != null && admin.LoginAttempts >= authconfig.Local.MaxPasswordAttempts && admin.LastLoginAttempt != null)
            {
                var expiry = admin.LastLoginAttempt.Value.AddMinutes(authconfig.Local.MaxPasswordAttemptLockoutTime);
                
                // While locked the request fails by exception before any password check, so the
                // counter does not grow; e.g. max 5, 15 minutes, last failure 10:00, retry 10:04
                // gives expiry 10:15 and a message of 11 minutes.
                if (expiry > DateTime.UtcNow)
                {
                    // trigger account locked if the user tried to login
                    await _linkingManager.TriggerLogin(tenant.Id, admin, LoginTriggers.Lockout);
                    throw new InvalidOperationException($"Account locked for {Math.Ceiling((expiry - DateTime.UtcNow).TotalMinutes)} minutes due to too many failed password attempts");
                }   
            }
            
            var passwordValid = false;
            var passwordExpired = false;
            var adminActivity = ActivityType.Login;
            // License status is read up front but only used after a successful login, to maintain
            // the customer's LUL date.
            var sessionDetails = await _licenseDirector.GetLicense(tenant.Id, admin.Customer);

            // Local checking needs the admin set to Local, local auth enabled and a stored salt;
            // an admin failing any of these and not using LDAP drops to the final else and gets a
            // 401 without the counter being raised.
            if (admin.AuthenticationMethod == AuthenticationMethod.Local && authconfig.Local.Enabled && admin.Credentials.Salt != null)
            {
                _log.LogDebug("Attempting to authorize admin {0} using local authentication", request.UserName);
                // Accounts holding only the older hash are checked with Encrypt and, on success,
                // rehashed with EncryptUpdate using the same salt while the old hash is cleared,
                // so each such account moves over at its next good login.
                if(admin.Credentials.PasswordV2 == null)
                {
                    passwordValid = admin.Credentials.Password == CyvonixSecurityProvider.Encrypt(request.Password, admin.Credentials.Salt.Value);
                    if(passwordValid)
                    {
                        admin.Credentials.SetPasswordV2(CyvonixSecurityProvider.EncryptUpdate(request.Password, admin.Credentials.Salt.Value));
                        admin.Credentials.SetPassword(null);
                    }
                }
                else
                {
                    passwordValid = admin.Credentials.PasswordV2 == CyvonixSecurityProvider.EncryptUpdate(request.Password, admin.Credentials.Salt.Value);
                }
                // Expiry is only considered after a correct password, never for admins flagged
                // PasswordNeverExpires or without ExpiresOn; an ExpiresOn equal to now already
                // counts as expired.
                passwordExpired = passwordValid && !admin.PasswordNeverExpires && admin.Credentials.ExpiresOn != null && admin.Credentials.ExpiresOn.Value <= _timeProvider.UtcNow();
            }
            else if (admin.AuthenticationMethod == AuthenticationMethod.Ldap)
            {
                _log.LogDebug("Attempting to authorize admin {0} using ldap authentication", request.UserName);
                // LDAP needs an AD configuration that allows it with a non-empty FQDN; on success
                // the directory's names and email replace the stored ones, with missing names set
                // to the localized Unknown text.
                var adconfig = await _adManager.GetConfigurationAsync(tenant.Id);
                string firstName, lastName, emailAddress;
                if (adconfig != null && adconfig.AllowLDAPAuthentication && !String.IsNullOrEmpty(adconfig.LDAPFQDN) 
					&& adconfig.IsLDAPAuthenticated(_log, request.UserName, request.Password, out firstName, out lastName, out emailAddress))
                {
                    passwordValid = true;
                    admin.FirstName = firstName ?? Generic.Unknown;
                    admin.LastName = lastName ?? Generic.Unknown;
                    admin.EmailAddress = emailAddress;
                }
            }
            else
            {
                // Reached for any method other than a usable Local or LDAP setup; the counter and
                // activity log are left untouched.
                return new UnauthorizedObjectResult(new LoginFailedResponse());
            }

            

            // A correct but expired password without NewPassword gets a 401 carrying
            // PasswordExpired and the rules, so the client can resend with a new one; the new
            // password is only stored after the second factor passes.
            if (passwordExpired)
            {
                if (String.IsNullOrEmpty(request.NewPassword))
                {
                    return new UnauthorizedObjectResult(new LoginFailedResponse()
                    {
                        PasswordExpired = true,
                        PasswordReqs = new PasswordReqs()
                        {
                            MinPasswordLength = authconfig.Local.MinPasswordLength,
                            MaxPasswordLength = authconfig.Local.MaxPasswordLength,
                            PasswordRequirements = authconfig.Local.PasswordRequirements
                        }
                    });
                }

                if (!authconfig.Local.ValidatePassword(request.NewPassword))
                return await ReturnValidationError(request, new ValidationResult("New password does not meet one or more password requirements", new string[] { "NewPassword" }));
            }
				

            if (passwordValid && authconfig.TFA.EnableTOTP && !string.IsNullOrEmpty(admin.Credentials.TOTPHash))
            {
                // With TOTP enabled and a secret stored, a request without a code is answered with
                // a 401 naming TOTP as the required method.
                if (string.IsNullOrEmpty(request.TOTPCode))
                    return new UnauthorizedObjectResult(new LoginFailedResponse(TFAMethod.TOTP));
                // if we have TOTP enabled and we need to know what to send
                var keybytes = RijndaelEncrypter.DecryptByteArray(admin.Credentials.TOTPHash);
                // The decrypted secret is checked with the RFC network-delay window, one step
                // either side of now; a match on TOTPLastTimestep is refused so the same code
                // cannot log in twice.
                var totp = new Totp(keybytes);
                passwordValid = totp.VerifyTotp(request.TOTPCode, out var timeStepMatched, VerificationWindow.RfcSpecifiedNetworkDelay);
                if (passwordValid && admin.Credentials.TOTPLastTimestep == timeStepMatched)
                    passwordValid = false;
                if (passwordValid)
                    admin.Credentials.TOTPLastTimestep = timeStepMatched;
                // The TFA activity type is set even when verification fails, but that case takes
                // the failure path below, which records LoginFailed instead.
                adminActivity = ActivityType.LoginWithTFA;
            }
            else if(passwordValid && authconfig.TFA.EnableWebAuthn && admin.Authenticator != null)
            {
                // Security keys are only consulted when the TOTP branch did not apply; the
                // callback reads the user handle as a 32-bit admin id and confirms the credential
                // id matches that admin's stored authenticator.
                IsUserHandleOwnerOfCredentialIdAsync callback = async (args, ct) =>
                {
                    var userid = BitConverter.ToInt32(args.UserHandle);
                    var login = await db.AdministratorAuthenticators.FirstOrDefaultAsync(e => e.AdministratorId == userid);
                    return login?.AuthenticatorId.SequenceEqual(args.CredentialId) ?? false;
                };
                
                var fido = await _fidoProvider.GetFidoProvider(tenant.Id, admin.CustomerId);
                // Without a token, the first round builds options allowing only this admin's one
                // registered credential, keeps their JSON in the session and returns them in a 401
                // for the browser to sign.
                if(string.IsNullOrEmpty(request.Token))
                {
                    var fidoPublicKeyCredentialDescriptor = new List<PublicKeyCredentialDescriptor> { new PublicKeyCredentialDescriptor(admin.Authenticator.AuthenticatorId) };
                    var assertionOptions = fido.GetAssertionOptions(new GetAssertionOptionsParams { AllowedCredentials = fidoPublicKeyCredentialDescriptor, UserVerification = UserVerificationRequirement.Discouraged });
                    HttpContext.Session.Set("fido2.assertionOptions", assertionOptions.ToJson());
                    return new UnauthorizedObjectResult(new LoginFailedResponse(TFAMethod.FIDO)
                    {
                        AssertionOptions = JsonSerializer.Serialize(assertionOptions)
                    });
                }
                else
                {
                    var fidoauthRsp = JsonSerializer.Deserialize<AuthenticatorAssertionRawResponse>(request.Token);
                    // The options are read and removed from the session before verifying, so each
                    // challenge can be answered once; another try needs a fresh round without a
                    // token.
                    var options = AssertionOptions.FromJson(HttpContext.Session.Get<string>("fido2.assertionOptions"));
                    HttpContext.Session.Remove("fido2.assertionOptions");

                    try
                    {
                        var res = await fido.MakeAssertionAsync(new MakeAssertionParams { AssertionResponse = fidoauthRsp, OriginalOptions = options, StoredPublicKey = admin.Authenticator.PublicKey, StoredSignatureCounter = admin.Authenticator.SignatureCounter, IsUserHandleOwnerOfCredentialIdCallback = callback });
                        // A signature count below the stored one is refused as a cloned key with
                        // the generic 401, without raising the failed-attempt counter.
                        if (res.SignCount < admin.Authenticator.SignatureCounter)
                        {
                            _log.LogWarning("Attempt to use cloned authenticator detected for {0} from IP {1}", admin.EmailAddress, ipaddress);
                            return new UnauthorizedObjectResult(new LoginFailedResponse());
                        }

                        // Storing the new count means the next assertion must not report a lower
                        // one.
                        admin.Authenticator.SignatureCounter = res.SignCount;
                        adminActivity = ActivityType.LoginWithTFA;
                    }
                    catch(Exception ex)
                    {
                        _log.LogWarning(ex, "Security key assertion failed for {0} from IP {1}", admin.EmailAddress, ipaddress);
                        // Any exception during verification turns into an ordinary failed attempt
                        // handled below.
                        passwordValid = false;
                    }
                    
                }
            }

            if (!passwordValid)
            {
                // A null counter starts from zero, so the first failure stores 1; with
                // LastLoginAttempt this feeds the lockout check above.
                admin.LoginAttempts = (admin.LoginAttempts ?? 0) + 1;
                admin.LastLoginAttempt = DateTime.UtcNow;

                // trigger a login failure notification if enabled
                await _linkingManager.TriggerLogin(tenant.Id, admin, LoginTriggers.Failure);
                _adminActivityFactory.Create(db, admin, ActivityType.LoginFailed);
                await db.SaveChangesAsync();
                // The same response for every failure cause, so a caller cannot tell which part
                // was wrong.
                return new UnauthorizedObjectResult(new LoginFailedResponse()); // do not advertise if username or password is wrong
            }

            // An expired password is replaced only now, after the old password and any second
            // factor passed, with a fresh salt and expiry computed as in ResetPassword.
            if(passwordValid && passwordExpired && !String.IsNullOrEmpty(request.NewPassword))
            {
                var salt = CyvonixSecurityProvider.GetSalt();
                admin.Credentials.SetPasswordV2(CyvonixSecurityProvider.EncryptUpdate(request.NewPassword, salt));
                admin.Credentials.Salt = salt;
                admin.Credentials.LastUpdated = _timeProvider.UtcNow();
                admin.Credentials.ExpiresOn = authconfig.Local.PasswordExpiry > 0 ? (DateTime?)_timeProvider.UtcNow().AddDays(authconfig.Local.PasswordExpiry) : null;
                _adminActivityFactory.Create(db, admin, ActivityType.ChangedPassword);
            }

            // Success clears the lockout state and records the login time before the session is
            // built.
            admin.LastLoginAttempt = null;
            admin.LoginAttempts = 0;
            admin.LastLoginTime = DateTime.UtcNow;
            // The session is built before the activity and triggers, and every row change made in
            // this request, including rehashed passwords, TOTP step, signature counter and LUL, is
            // written by the save at the end.
            var identity = await HttpContext.BuildAdminSession(db, _privilegeCache, tenant.Id, admin);
            _adminActivityFactory.Create(db, admin, adminActivity);
            _log.LogDebug("Admin {0} authorized successfully", request.UserName);
            admin.LastLoginTime = DateTime.UtcNow;
            // RAID-8174 - if the license was previously valid and is currently in grace, remove the LUL flag.
            if (sessionDetails.Status == LicenseStatus.ExpiredGracePeriod || sessionDetails.Status == LicenseStatus.Licensed)
            {
                // Licensed or grace-period status clears the customer's LUL date; Expired or Error
                // sets it only when empty, keeping the first date, and any other status leaves it
                // as it is.
                admin.Customer.LUL = null;
            }
            // RAID-8174 - If the license is expired, keep the initial flag date.
            else if (sessionDetails.Status == LicenseStatus.Expired || sessionDetails.Status == LicenseStatus.Error)
            {
                if (admin.Customer.LUL == null)
                {
                    admin.Customer.LUL = DateTime.UtcNow;
                }
            }

            // The success trigger runs before SaveChangesAsync.
            await _linkingManager.TriggerLogin(tenant.Id, admin, LoginTriggers.Success);
            await db.SaveChangesAsync();
            // The body carries only the admin's email.
            return new OkObjectResult(new LoginSuccessResponse(admin.EmailAddress));
        }
    }
}

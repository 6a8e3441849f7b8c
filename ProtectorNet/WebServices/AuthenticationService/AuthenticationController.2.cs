/*
 * Handles administrator sign-in and account recovery for the web API: the session check, the
 * account details, the auth configuration, OAuth sign-in options, invitation enrollment, password
 * login with a second factor, logout and password reset by emailed code. Login is the central
 * path. It looks up the administrator, applies the lockout, checks a local or LDAP password,
 * handles an expired password, then checks a TOTP code or a FIDO2 security key. On success it
 * builds the session cookie and saves the attempt counters, activity records and license
 * bookkeeping. Some exchanges span two requests and share server-side session state: FIDO2
 * assertion options and OAuth state values are stored in HttpContext.Session by one call and read
 * by the next. The per-tenant AuthConfig from the auth config manager controls which of these
 * paths are open.
 */
using Fido2NetLib;
using Fido2NetLib.Objects;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using OtpNet;
using ProtectorNet.AD;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.CoreExtensions;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.DbSizeNotifier;
using ProtectorNet.Db;
using ProtectorNet.EmailConfig;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Security;
using ProtectorNet.MultiTenant.Entities;
using ProtectorNet.Utilities;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.AdministratorService;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Linking;
using ProtectorNet.Linking.Triggers;
using System.Reflection;
using ProtectorNet.ACE.Server;

namespace ProtectorNet.WebServices.AuthenticationService
{
    /// <summary>
    /// Each action resolves its database, tenant and admin session through the base controller,
    /// then reads the per-tenant AuthConfig before acting.
    /// </summary>
    public class AuthenticationController : SydeRo
    {
        private readonly IDatabaseOperations _databaseOperations;
        private readonly IDbSizeNotifier _dbSizeNotifier;
        private readonly IEmailConfigManager _emailConfigManager;
        private readonly IPathLocator _pathLocator;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILicenseDirector _licenseDirector;
        private readonly ILicenseManager _licenseManager;
        private readonly ITimeProvider _timeProvider;
        private readonly IWebHostEnvironment _hostingEnvironment;
        private readonly ILogger<AuthenticationController> _log;
        private readonly IADManager _adManager;
        /// <summary>
        /// Held from injection but not read by any method shown here; the per-tenant rules come
        /// from _authConfigManager instead.
        /// </summary>
        private readonly AuthOptions _authenticationOptions;
        private readonly IVendorFeatures _vendorFeatures;
        private readonly WebServerOptions _webServerOptions;
        private readonly SystemManagerOptions _systemManagerOptions;
        private readonly UIOptions _uiOptions;
        private readonly IAuthConfigManager _authConfigManager;
        private readonly ITenantFidoProvider _fidoProvider;
        /// <summary>
        /// The constructor only stores the injected services. The multi-tenant, linking, activity
        /// and privilege services go to the base class, which exposes _linkingManager,
        /// _adminActivityFactory and _privilegeCache to the actions below.
        /// </summary>
        public AuthenticationController(IMultiTenantConfigurationManager multiTenantConfigurationManager,
            IWebHostEnvironment hostingEnv, AuthOptions authenticationOptions, IADManager adManager,
            ILogger<AuthenticationController> log, ITimeProvider timeProvider, IDbSizeNotifier dbSizeNotifier,
            IPathLocator pathLocator, IDatabaseOperations databaseOperations, IHttpContextAccessor httpContextAccessor,
            ITenantDatabaseLocator dbLocator, ILicenseDirector licenseDirector, ILinkingManager linkingManager,
            ILicenseManager licenseManager, IEmailConfigManager emailConfigManager, IVendorFeatures vendorFeatures,
            WebServerOptions webServerOptions, SystemManagerOptions systemManagerOptions,
            IAdminActivityFactory adminActivityFactory, UIOptions uiOptions, IPrivilegeCache privilegeCache,
            IAuthConfigManager authConfigManager, ITenantFidoProvider fidoProvider)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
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
        }

        /// <summary>
        /// Has no Authorize attribute, so anonymous callers reach it. They get Authenticated =
        /// false, not a 401, which lets the client ask whether to show the login page.
        /// </summary>
        [HttpGet("/api/IsAuthenticated")]
        public async Task<ActionResult<IsAuthenticatedResponse>> IsAuthenticated()
        {
            var session = await GetAdminSession();
            return new OkObjectResult(new IsAuthenticatedResponse { Authenticated = session.IsAuthenticated });
        }


        /// <summary>
        /// Collects everything the client shell needs after login: the customer, license,
        /// administrator, computed privileges, app version, unacknowledged alert count, database
        /// size and last backup time.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey")]
        [HttpGet("/api/AuthDetails")]
        public async Task<ActionResult<DetailsResponse>> GetAuthDetails()
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var tenant = await GetTenant();

            var customer = await db.Customers
                .Include(e => e.EmailConfiguration)
                .Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();

            // The session's customer must exist. A missing row surfaces as an exception rather
            // than a 404.
            if (customer == null) throw new InvalidOperationException("Invalid Customer");

            var licInfo = await _licenseDirector.GetLicense(session.TenantId, customer);


            // The lookup filters on both the administrator id and the customer id, so a session id
            // that belongs to another customer does not match.
            var adminDetails = await db.Administrators
                .Include(e => e.Credentials)
                .Include(e => e.Authenticator)
                .FilterSoftDeleted()
                .Where(e => e.Id == session.AdministratorId && e.CustomerId == session.CustomerId).FirstOrDefaultAsync();

            if (adminDetails == null) throw new InvalidOperationException("Administrator Not Found");

            var privList = _privilegeCache.GetComputedPrivileges(tenant.Id, session.AdministratorId);

            // The version reported is that of the entry assembly, which is the host process, not
            // the assembly that holds this controller.
            var thisApp = Assembly.GetEntryAssembly();
            AssemblyName name = new AssemblyName(thisApp.FullName);
            var version = name.Version;

            var alertCount = await _databaseOperations.QueryUnacknowledgedAlertsCount(db.Database.GetDbConnection(), session.AdministratorId, session.PartitionScope);

            var dbName = db.Database.GetDbConnection().Database;

            // A failed backup query must not break the whole details call. The error is logged and
            // the response carries DateTime.MinValue, which tells the client no backup time is
            // known.
            DateTime? lastBackup = null;
            try
            {
                lastBackup = await _databaseOperations.QueryLastDatabaseBackup(db.Database.GetDbConnection(), dbName);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Read last backup failure");
            }

            // The warning is signalled only by whether a file named Backup.warning exists in the
            // web server folder; its contents are not read.
            var backupSettingsWarning = System.IO.File.Exists(Path.Combine(_pathLocator.WebServerPath, "Backup.warning"));

            return new OkObjectResult(new DetailsResponse(tenant, _timeProvider, _webServerOptions, _systemManagerOptions,
                adminDetails, customer, version, licInfo, _licenseManager, lastBackup ?? DateTime.MinValue, backupSettingsWarning,
                await _dbSizeNotifier.GetDatabaseInfo(session.TenantId), alertCount, _vendorFeatures.FeatureFlags, _uiOptions, privList));
        }

        /// <summary>
        /// Returns the same computed privilege map that GetAuthDetails embeds, for clients that
        /// need only the permissions.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey")]
        [HttpGet("/api/Auth/Permissions")]
        public async Task<ActionResult> GetComputedPermissions()
        {
            var session = await GetAdminSession();
            return Ok(new DataResult<IReadOnlyDictionary<Permissions, PermissionDetails>>(_privilegeCache.GetComputedPrivileges(session.TenantId, session.AdministratorId)));
        }


        /// <summary>
        /// Returns the tenant's auth configuration to system administrators, with every OAuth
        /// client secret blanked.
        /// </summary>
        [RequiresSysAdmin]
        [Authorize(AuthenticationSchemes = "Cookies,apikey")]
        [HttpGet("/api/auth/config")]
        public async Task<IActionResult> GetAuthConfig()
        {
            var session = await GetAdminSession();
            if (!_authConfigManager.TryGetConfig(session.TenantId, out var config))
                return NotFound();

            // The JSON round trip makes a separate copy. Blanking ClientSecret on it then leaves
            // the config held by the config manager untouched. UpdateAuthConfig relies on those
            // blank secrets coming back.
            var response = JsonSerializer.Deserialize<AuthConfig>(JsonSerializer.Serialize(config));
            if (response.OAuth != null)
            {
                foreach (var oauth in response.OAuth)
                    oauth.ClientSecret = "";
            }
            return Ok(response);
        }

        /// <summary>
        /// Anonymous endpoint that lists the enabled OAuth providers as ready-made authorization
        /// links for the login page.
        /// </summary>
        [HttpGet("/api/auth/options")]
        public async Task<IActionResult> QueryAuthOptions()
        {
            var tenant = await GetTenant();
            if (!_authConfigManager.TryGetConfig(tenant.Id, out var authConfig))
                return NotFound();
            var response = new AuthOptionsResponse();
            var states = new Dictionary<string, string>();
            foreach (var item in authConfig.OAuth.Where(e => e.Enabled))
            {
                // Each enabled provider gets a fresh random state value, keyed by provider Id. Two
                // enabled providers with the same Id would make Dictionary.Add throw.
                var state = Guid.NewGuid().ToString();
                states.Add(item.Id, state);
                var icon = "fas fa-sign-in";

                // Only the provider Ids "google" and "microsoft" get brand icons; any other
                // provider keeps the generic sign-in icon.
                switch (item.Id)
                {
                    case "google":
                        icon = "fab fa-google";
                        break;
                    case "microsoft":
                        icon = "fab fa-microsoft";
                        break;
                }

                // Builds a standard authorization-code request: client_id, redirect_uri and scope
                // are URL-escaped, and null values become empty strings.
                response.OAuth.Add(new OAuthOption
                {
                    Name = item.Name,
                    URL = $"{item.AuthURL}?client_id={Uri.EscapeDataString(item.ClientId ?? "")}&redirect_uri={Uri.EscapeDataString(item.RedirectURI ?? "")}&response_type=code&scope={Uri.EscapeDataString(item.Scopes ?? "")}&state={state}",
                    Icon = icon
                });
            }
            // The whole state map replaces any earlier one in the session, so only the links from
            // the latest options call carry a state that can match.
            HttpContext.Session.Set("oauth.nonce", states);
            return Ok(response);
        }

        /// <summary>
        /// Lets an invited administrator see their prefilled name, language and the tenant's
        /// password rules before enrolling.
        /// </summary>
        [HttpGet("/api/auth/invite/{inviteKey}")]
        public async Task<IActionResult> QueryInviteDetails([FromRoute] string inviteKey)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Both invite endpoints answer 404 when the tenant has no config or has invitations
            // turned off. An unknown key gives the same 404, so nothing tells the caller which
            // case applied.
            if (!_authConfigManager.TryGetConfig(session.TenantId, out var config) || !config.EnableInvitations)
                return NotFound();

            // Invite keys are matched without regard to case by lowering both sides.
            var admin = await db.Administrators.FilterSoftDeleted()
                .Include(e => e.Credentials).FirstOrDefaultAsync(e => e.InviteKey.ToLower() == inviteKey.ToLower());

            // The lifted comparison is false when InviteExpiry is null, so an invite with no
            // expiry is treated as still open.
            if (admin == null || admin.InviteExpiry < _timeProvider.UtcNow())
                return NotFound();

            return Ok(new GenericFindResponse<InviteDetailsResponse>(new InviteDetailsResponse
            {
                FirstName = admin.FirstName,
                LastName = admin.LastName,
                Language = admin.Language,
                PasswordReqs = new PasswordReqs
                {
                    MinPasswordLength = config.Local.MinPasswordLength,
                    MaxPasswordLength = config.Local.MaxPasswordLength,
                    PasswordRequirements = config.Local.PasswordRequirements
                }
            }));
        }

        /// <summary>
        /// Completes an invitation: checks the invite, sets the first password, name and language,
        /// then clears the invite so it cannot be used again.
        /// </summary>
        [HttpPost("/api/auth/invite/{inviteKey}")]
        public async Task<IActionResult> EnrollAdministrator([FromRoute] string inviteKey, [FromBody] EnrollAdministratorRequest request)
        {
            var db = await GetDb();
            var session = await GetTenant();
            if (!_authConfigManager.TryGetConfig(session.Id, out var config) || !config.EnableInvitations)
                return NotFound();

            var admin = await db.Administrators.FilterSoftDeleted()
                .Include(e => e.Credentials).FirstOrDefaultAsync(e => e.InviteKey.ToLower() == inviteKey.ToLower());

            if (admin == null || admin.InviteExpiry < _timeProvider.UtcNow())
                return NotFound();

            // An administrator who already has a password is treated as already enrolled and gets
            // the same 404 as a bad key.
            if (!string.IsNullOrEmpty(admin.Credentials.Password))
                return NotFound();

            if (!config.Local.ValidatePassword(request.Password))
                return await ReturnValidationError(request, new ValidationResult(Validation.PasswordRequirements, new string[] { nameof(request.Password) }));

            if (request.Password != request.PasswordConfirmation)
                return await ReturnValidationError(request, new ValidationResult(Validation.PasswordConfirmationMismatch, new string[] { nameof(request.PasswordConfirmation) }));

            // If the client sends no language, the request culture's name is used. It must still
            // be in the list of available languages.
            request.Language ??= CultureInfo.CurrentCulture.Name;
            if (!LanguageHelper.GetAvailableLanguages().ContainsKey(request.Language))
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.LanguageNotSupported, request.Language), new string[] { nameof(request.Language) }));

            admin.FirstName = request.FirstName;
            admin.LastName = request.LastName;
            admin.Language = request.Language;
            // Clearing the key and expiry makes the invite link single-use; a second POST with the
            // same key finds no administrator.
            admin.InviteKey = null;
            admin.InviteExpiry = null;
            // A new salt is drawn for each password set. Login re-encrypts the submitted password
            // with the stored salt and compares the results, so Salt and the password must always
            // be updated together.
            var salt = CyvonixSecurityProvider.GetSalt();
            admin.Credentials.SetPassword(CyvonixSecurityProvider.Encrypt(request.Password, salt));
            admin.Credentials.Salt = salt;
            admin.Credentials.LastUpdated = _timeProvider.UtcNow();
            _adminActivityFactory.Create(db, admin, ActivityType.AdministratorEnrollAccountFromInvite);
            await db.SaveChangesAsync();

            return Ok(new GenericAddResponse { Id = admin.Id });
        }

        /// <summary>
        /// The single login endpoint serves every step of a multi-step login. A response such as
        /// PasswordExpired, TFAMethod.TOTP or TFAMethod.FIDO asks the client to repeat the same
        /// call with the missing field added (NewPassword, TOTPCode or Token).
        /// </summary>
        [HttpPost("/auth")]
        [IgnoreLicenseRequestFilter]
        public async Task<IActionResult> Login([FromBody] LoginModel request)
        {
            var db = await GetDb();
            var tenant = await GetTenant();

            var ipAddress = GetRequestIPAddress();

            if (!ValidateModelState(out var actionResult))
                return actionResult;

            if (!_authConfigManager.TryGetConfig(tenant.Id, out var config))
                return new UnauthorizedObjectResult(new LoginFailedResponse());

            _log.LogDebug("Attempting to authorize admin {0}", request.UserName);

            // Usernames match without regard to case, and soft-deleted administrators are
            // excluded.
            var admin = await db.Administrators.Include(e => e.Authenticator)
                .Include(a => a.Credentials).Include(a => a.Customer)
                .Where(a => a.Credentials.Username.ToLower() == request.UserName.ToLower() && a.DeletedOn == null && a.Credentials != null)
                .FirstOrDefaultAsync();

            // An unknown username is recorded as LoginFailed and gets the same LoginFailedResponse
            // as a wrong password, so the response does not reveal whether the account exists.
            if (admin?.Credentials == null)
            {
                _adminActivityFactory.Create(db, admin, ActivityType.LoginFailed);
                await db.SaveChangesAsync();
                return new UnauthorizedObjectResult(new LoginFailedResponse());
            }

            // Lockout applies once the failure count reaches MaxPasswordAttempts and lasts
            // MaxPasswordAttemptLockoutTime minutes from the last failure. Example: limit 5, 15
            // minutes, last failure 10:00, now 10:06 gives lockoutEnd 10:15 and a message of
            // Math.Ceiling(9) = 9 minutes. It runs before any password check, so a locked account
            // cannot be probed.
            if (admin.LoginAttempts >= config.Local.MaxPasswordAttempts
                && admin.LastLoginAttempt != null)
            {
                var lockoutEnd = admin.LastLoginAttempt.Value.AddMinutes(config.Local.MaxPasswordAttemptLockoutTime);
                if (lockoutEnd > DateTime.UtcNow)
                {
                    await _linkingManager.TriggerLogin(tenant.Id, admin, LoginTriggers.BlockedFrequentFailedAttempts);
                    // The lockout is raised as an exception, not an Unauthorized result, and
                    // nothing is saved on this path.
                    throw new InvalidOperationException($"Account locked for {Math.Ceiling((lockoutEnd - DateTime.UtcNow).TotalMinutes)} minutes due to too many failed password attempts");
                }
            }

            bool passwordValid = false;
            var activityType = ActivityType.Login;
            bool passwordExpired = false;
            ILicenseInfo licInfo = await _licenseDirector.GetLicense(tenant.Id, admin.Customer);
            
            // A Local administrator can log in only while local authentication is enabled in the
            // tenant config; otherwise the request falls to the final else and is refused.
            if (admin.AuthenticationMethod == AuthenticationMethod.Local && config.Local.Enabled)
            {
                _log.LogDebug("Attempting to authorize admin {0} using local authentication", request.UserName);

                passwordValid = admin.Credentials.Password == CyvonixSecurityProvider.Encrypt(request.Password, admin.Credentials.Salt.Value);
                // Only local accounts can be flagged expired. The flag needs a correct password,
                // PasswordNeverExpires off, and an ExpiresOn at or before now.
                passwordExpired = (passwordValid && !admin.PasswordNeverExpires && admin.Credentials.ExpiresOn != null && admin.Credentials.ExpiresOn <= _timeProvider.UtcNow());
            }
            else if (admin.AuthenticationMethod == AuthenticationMethod.Ldap)
            {
                _log.LogDebug("Attempting to authorize admin {0} using ldap authentication", request.UserName);
                var ad = await _adManager.GetConfigurationAsync(tenant.Id);
                // LDAP login requires the tenant's AD config to allow LDAP authentication and to
                // name a server. On success the directory's first name, last name and email
                // overwrite the stored ones; a missing name becomes Generic.Unknown. The changes
                // are saved with the rest of a successful login.
                if (ad != null && ad.AllowLDAPAuthentication && !String.IsNullOrEmpty(ad.LDAPFQDN) &&
                    ad.IsLDAPAuthenticated(_log, request.UserName, request.Password, out string firstName, out string lastName, out string emailAddress))
                {
                    passwordValid = true;
                    admin.FirstName = firstName ?? Generic.Unknown;
                    admin.LastName = lastName ?? Generic.Unknown;
                    admin.EmailAddress = emailAddress;
                }
            }
            else
            {
                return new UnauthorizedObjectResult(new LoginFailedResponse());
            }

            // With an expired password and no NewPassword, the client is told to ask for one and
            // shown the rules; the failure counter is not touched. A NewPassword that breaks the
            // rules is rejected here, but it is stored only after the second factor succeeds.
            if (passwordExpired)
            {
                if (string.IsNullOrEmpty(request.NewPassword))
                {
                    return new UnauthorizedObjectResult(new LoginFailedResponse
                    {
                        PasswordExpired = true,
                        PasswordReqs = new()
                        {
                            MinPasswordLength = config.Local.MinPasswordLength,
                            MaxPasswordLength = config.Local.MaxPasswordLength,
                            PasswordRequirements = config.Local.PasswordRequirements
                        }
                    });
                }

                if (!config.Local.ValidatePassword(request.NewPassword))
                    return await ReturnValidationError(request, new ValidationResult("New password does not meet one or more password requirements", new string[] { nameof(request.NewPassword) }));
            }

            // TOTP is checked first when the tenant enables it and the administrator has a secret,
            // so an administrator with both factors is never asked for the security key. The
            // second-factor step runs only after a correct password.
            if (passwordValid && config.TFA.EnableTOTP && !string.IsNullOrEmpty(admin.Credentials.TOTPHash))
            {
                if (string.IsNullOrEmpty(request.TOTPCode))
                {
                    // Asking for the TOTP code is not counted as a failure; only a wrong code
                    // reaches the failure path.
                    return new UnauthorizedObjectResult(new LoginFailedResponse(TFAMethod.TOTP));
                }

                var totpDecrypted = RijndaelEncrypter.DecryptByteArray(admin.Credentials.TOTPHash);
                var totp = new Totp(totpDecrypted);
                // The verification window accepts a code from the current time step or the
                // adjacent steps on either side.
                passwordValid = totp.VerifyTotp(request.TOTPCode, out var timeMatched, VerificationWindow.RfcSpecifiedNetworkDelay);
                // Replay guard: the matched time step is stored after success, and a code that
                // matches the same step again is refused. Example: a code accepted at step 5000 is
                // rejected if replayed while step 5000 is still inside the window.
                if (passwordValid && admin.Credentials.TOTPLastTimestep != null)
                    passwordValid = admin.Credentials.TOTPLastTimestep != timeMatched;
                if (passwordValid)
                    admin.Credentials.TOTPLastTimestep = timeMatched;
                activityType = ActivityType.LoginWithTFA;
            }
            else if (passwordValid && config.TFA.EnableWebAuthn && admin.Authenticator != null)
            {
                var fidoService = await _fidoProvider.GetFidoProvider(tenant.Id, admin.CustomerId);
                if (string.IsNullOrEmpty(request.Token))
                {
                    var existingCredentials = new List<PublicKeyCredentialDescriptor>()
                        { new PublicKeyCredentialDescriptor(admin.Authenticator.AuthenticatorId) };
                    
                    var options = fidoService.GetAssertionOptions(
                        existingCredentials, UserVerificationRequirement.Discouraged, null);

                    HttpContext.Session.Set("fido2.assertionOptions", options);
                    return new UnauthorizedObjectResult(new LoginFailedResponse(TFAMethod.FIDO)
                    {
                        AssertionOptions = JsonSerializer.Serialize(options)
                    });
                }

                var clientResponse = JsonSerializer.Deserialize<AuthenticatorAssertionRawResponse>(request.Token);
                var options2 = HttpContext.Session.Get<AssertionOptions>("fido2.assertionOptions");
                // The options are removed as soon as they are read, so each challenge can be
                // checked only once. A retry must start again without a Token.
                HttpContext.Session.Remove("fido2.assertionOptions");
                // Passed to the library to confirm that the user handle in the assertion belongs
                // to the credential. It looks up that administrator's stored authenticator and
                // compares credential ids byte by byte; no stored authenticator means false.
                async Task<bool> callback(IsUserHandleOwnerOfCredentialIdParams args, CancellationToken ct)
                {
                    var userId = Convert.ToInt32(args.UserHandle); // ID of the user in question
                    var authenticator = await db.AdministratorAuthenticators.FirstOrDefaultAsync(e => e.AdministratorId == userId);
                    return authenticator?.AuthenticatorId.SequenceEqual(args.CredentialId) ?? false;
                }

                try
                {
                    var res = await fidoService.MakeAssertionAsync(
                        clientResponse, options2, admin.Authenticator.PublicKey, admin.Authenticator.SignatureCounter, callback, null, default);

                    // Signature counters must not go backwards. A counter below the stored value
                    // is refused as a possible copy of the key, without going through the failure
                    // counter.
                    if (res.Counter < admin.Authenticator.SignatureCounter)
                    {
                        _log.LogWarning("Attempt to use cloned authenticator detected for {0} from IP {1}", admin.EmailAddress, ipAddress);
                        return new UnauthorizedObjectResult(new LoginFailedResponse());
                    }
                    
                    admin.Authenticator.SignatureCounter = res.Counter;
                    activityType = ActivityType.LoginWithTFA;
                }
                catch (Exception ex)
                {
                    _log.LogWarning(ex, "Security key assertion failed for {0} from IP {1}", admin.EmailAddress, ipAddress);
                    passwordValid = false;
                }
            }

            // A failed password or second factor raises the lockout counter, stamps the time,
            // fires the FailCredential trigger and saves a LoginFailed activity. All failures
            // share one response shape.
            if (!passwordValid)
            {
                admin.LoginAttempts = (admin.LoginAttempts ?? 0) + 1;
                admin.LastLoginAttempt = DateTime.UtcNow;
                
                await _linkingManager.TriggerLogin(tenant.Id, admin, LoginTriggers.FailCredential);

                _adminActivityFactory.Create(db, admin, ActivityType.LoginFailed);
                await db.SaveChangesAsync();
                return new UnauthorizedObjectResult(new LoginFailedResponse());
            }

            // The new password from an expired-password login is stored only here, after every
            // factor has passed. It gets a fresh salt and a new expiry, for example PasswordExpiry
            // 90 gives now plus 90 days, while 0 or less leaves no expiry.
            if (passwordExpired && !string.IsNullOrEmpty(request.NewPassword))
            {
                var salt = CyvonixSecurityProvider.GetSalt();
                admin.Credentials.SetPassword(CyvonixSecurityProvider.Encrypt(request.NewPassword, salt));
                admin.Credentials.Salt = salt;
                admin.Credentials.LastUpdated = _timeProvider.UtcNow();
                if (config.Local.PasswordExpiry > 0) admin.Credentials.ExpiresOn = _timeProvider.UtcNow().AddDays(config.Local.PasswordExpiry);
                else admin.Credentials.ExpiresOn = null;
                _adminActivityFactory.Create(db, admin, ActivityType.AdministratorUpdateCredentials);
            }

            // A successful login clears the lockout state, so the next failure count starts from
            // zero.
            admin.LastLoginAttempt = null;
            admin.LoginAttempts = 0;
            admin.LastLoginTime = DateTime.UtcNow;
            // Builds the authenticated session for this administrator and tenant; it must run
            // before the Success trigger and save so the response carries the sign-in.
            var claimsIdentity = await HttpContext.BuildAdminSession(db, _privilegeCache, tenantId: tenant.Id, admin);

            _adminActivityFactory.Create(db, admin, activityType);
            _log.LogDebug("Admin {0} authorized successfully", request.UserName);

            admin.LastLoginTime = DateTime.UtcNow;
            // LUL is cleared for a Valid or Leased license. For Sandboxed or ApproachingExpiration
            // it is set to now only if empty, so the first such login's time is kept. Other
            // statuses leave it as it is.
            if (licInfo.Status == LicenseStatus.Valid || licInfo.Status == LicenseStatus.Leased)
            {
                admin.Customer.LUL = null;
            }
            else if (licInfo.Status == LicenseStatus.Sandboxed || licInfo.Status == LicenseStatus.ApproachingExpiration)
            {
                if (admin.Customer.LUL == null)
                {
                    admin.Customer.LUL = DateTime.UtcNow;
                }
            }

            await _linkingManager.TriggerLogin(tenant.Id, admin, LoginTriggers.Success);
            await db.SaveChangesAsync();

            return new OkObjectResult(new LoginSuccessResponse(admin.EmailAddress));
        }


        /// <summary>
        /// Removes only the cookie sign-in. It always answers with a value of false, meaning the
        /// caller is no longer authenticated.
        /// </summary>
        [HttpPost("/auth/logout")]
        [Authorize]
        public async Task<IActionResult> Logout()
        {
            await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            return Ok(new ValueResult<bool>(false));
        }

        /// <summary>
        /// Starts a reset for a local administrator. It retires any open requests, stores a new
        /// request with the encrypted code, and emails the plain code together with a link.
        /// </summary>
        [SwaggerNotDocumented]
        [HttpPost("/api/ResetPassword")]
        public async Task<ActionResult<GenericAddResponse>> RequestPasswordReset([FromBody] ResetPassword request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var tenant = await GetTenant();
            var admin = await db.Administrators.Include(e => e.Credentials).Where(a => a.Credentials.Username.ToUpper() == request.Username.ToUpper() && a.DeletedOn == null).FirstOrDefaultAsync();

            if (admin == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound, new string[] { nameof(request.Username) }));
            }

            // LDAP administrators are refused, since their password is held by the directory.
            if (admin.AuthenticationMethod == AuthenticationMethod.Ldap)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.AdminCannotResetPassword, new string[] { nameof(request.Username) }));
            }

            var customer = await db.Customers.Where(e => e.Id == admin.CustomerId).Select(e => new { e.WebAddress, e.ServerAddress }).FirstAsync();
            var webAddress = customer.WebAddress;
            if (String.IsNullOrEmpty(webAddress))
                webAddress = $"{Request.Scheme}://{customer.ServerAddress}:{_webServerOptions.Port}{Request.PathBase}/";

            //retire existing requests
            var currentRequests = await db.PasswordResetRequests.Where(a => a.Username.ToLower() == request.Username.ToLower() && a.IsValid && a.ConfirmedOn == null).ToListAsync();

            // Older open requests are made invalid so that only the newest emailed code can be
            // confirmed.
            foreach (var rq in currentRequests)
            {
                rq.IsValid = false;
            }

            //create new request and mail it
            var resetRequest = new PasswordResetRequest
            {
                Attempts = 0,
                IsValid = true,
                RequestedByIP = GetIpAddress(),
                RequestedOn = _timeProvider.UtcNow(),
                Salt = CyvonixSecurityProvider.GetSalt(),
                Username = admin.Credentials.Username
            };

            // The code is the 32 hex digits of a new GUID in upper case. Only its encrypted form
            // is stored; the plain form goes out only in the email.
            var confirmationCode = GenerateConfirmationCode().ToUpper();
            resetRequest.ConfirmationCode = RijndaelEncrypter.Encrypt(confirmationCode);
            db.PasswordResetRequests.Add(resetRequest);

            var emailConfig = await _emailConfigManager.GetEmailConfiguration(tenant.Id, admin.CustomerId);
            // If email is not configured, the call returns before SaveChangesAsync. The new
            // request and the retired old ones are then not saved by this request.
            if (emailConfig == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.EmailSettingsNotConfigured,
                    new string[] { nameof(request.Username) }));
            }

            // The email is sent before the save, so a send failure throws and leaves the old
            // requests valid.
            var client = emailConfig.GetClient();
            client.Send(CreateResetMailMessage(admin, resetRequest, confirmationCode, emailConfig.ReplyAddress, webAddress));

            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericAddResponse());
        }


        /// <summary>
        /// Confirms a reset. The request must name the administrator, match the newest open code
        /// from the last HoursBeforeInvalid hours, and supply a password that meets the rules.
        /// </summary>
        [SwaggerNotDocumented]
        [HttpPost("/api/ResetPassword/Confirm")]
        public async Task<ActionResult<GenericAddResponse>> ResetPassword([FromBody] ResetPasswordConfirmation request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            if (!_authConfigManager.TryGetConfig(session.TenantId, out var config))
                return NotFound();

            if (!ValidateModelState(out var res))
                return res;

            if (request.Password != request.PasswordConfirmation)
                return await ReturnValidationError(request,
                    new ValidationResult(Validation.PasswordConfirmationMismatch, new string[] { nameof(request.PasswordConfirmation) }));

            if (!config.Local.ValidatePassword(request.Password))
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.PasswordRequirements, new string[] { nameof(request.Password) }));
            }

            var admin = await db.Administrators.Include("Credentials").Where(a => a.Credentials.Username.ToLower() == request.Username.ToLower() && a.DeletedOn == null).FirstOrDefaultAsync();

            if (admin == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound, new string[] { nameof(request.Username) }));
            }

            // Only requests that are still valid, unconfirmed and newer than HoursBeforeInvalid
            // hours count; anything older is treated as if no request existed.
            var resetRequest = await db.PasswordResetRequests.Where(a => a.Username.ToLower() == request.Username.ToLower() && a.IsValid && a.ConfirmedOn == null && a.RequestedOn > _timeProvider.UtcNow().AddHours(-PasswordResetRequest.HoursBeforeInvalid)).FirstOrDefaultAsync();

            if (resetRequest == null) // no valid request found to fulfill
            {
                return await ReturnValidationError(request,
                    new ValidationResult(Validation.RequestDenied, new string[] { nameof(request.Username) }));
            }

            // The submitted code is encrypted and compared with the stored text. A match therefore
            // needs Encrypt to give the same output for the same input, and the code in the same
            // upper case that was emailed.
            if (resetRequest.ConfirmationCode != RijndaelEncrypter.Encrypt(request.ConfirmationCode))
            {
                resetRequest.Attempts += 1;
                // Each wrong code is saved as an attempt. The third wrong code (Attempts reaching
                // 3) makes the request invalid, and a new reset must then be requested.
                if (resetRequest.Attempts >= 3) //disable request - they've shot their shot
                {
                    resetRequest.IsValid = false;
                    await db.SaveChangesAsync();
                    return await ReturnValidationError(request,
                        new ValidationResult(Validation.RequestDeniedMaxAttempts, new string[] { nameof(request.Username) }));
                }
                else
                {
                    await db.SaveChangesAsync();
                    return await ReturnValidationError(request,
                        new ValidationResult(Validation.RequestDenied, new string[] { nameof(request.Username) }));
                }
            }

            // A confirmed request is marked used and made invalid so the code cannot be used
            // twice. The new password also clears any lockout, so the administrator can log in at
            // once.
            resetRequest.ConfirmedByIP = GetIpAddress();
            resetRequest.ConfirmedOn = _timeProvider.UtcNow();
            resetRequest.IsValid = false;
            int salt = CyvonixSecurityProvider.GetSalt();
            admin.Credentials.SetPassword(CyvonixSecurityProvider.Encrypt(request.Password, salt));
            admin.Credentials.Salt = salt;
            admin.Credentials.LastUpdated = _timeProvider.UtcNow();
            if (config.Local.PasswordExpiry > 0) admin.Credentials.ExpiresOn = _timeProvider.UtcNow().AddDays(config.Local.PasswordExpiry);
            else admin.Credentials.ExpiresOn = null;
            admin.LoginAttempts = 0;
            admin.LastLoginAttempt = null;
            _adminActivityFactory.Create(db, admin, ActivityType.ChangedPassword);
            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericAddResponse());
        }

        /// <summary>
        /// Builds the HTML reset email. The link appends #resetPassword/username/code to the base
        /// address. The localized body template receives the username, the requesting IP, the code
        /// and the link, in that order.
        /// </summary>
        private MailMessage CreateResetMailMessage(Administrator admin, PasswordResetRequest resetRequest, string confirmationCode, string from, string uri)
        {
            string url = uri + "#resetPassword/" + admin.Credentials.Username + "/" + confirmationCode;

            MailMessage msg = new MailMessage();
            msg.To.Add(admin.EmailAddress);
            msg.Subject = ProtectorNet.Lang.Emails.PasswordResetRequest_Subject;
            msg.IsBodyHtml = true;
            msg.From = new MailAddress(from);
            msg.Body = String.Format(ProtectorNet.Lang.Emails.PasswordResetRequest_Body,
                admin.Credentials.Username, resetRequest.RequestedByIP, confirmationCode, url);

            return msg;
        }

        /// <summary>
        /// The loop copies each character unchanged, so the result is the GUID's 32 hex digits
        /// without dashes. The caller upper-cases it.
        /// </summary>
        private string GenerateConfirmationCode()
        {
            var sb = new StringBuilder();
            var str = Guid.NewGuid().ToString().Replace("-", "", StringComparison.CurrentCultureIgnoreCase);
            for (var i = 0; i < str.Length; i++)
            {
                var c = str[i]; sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns null when there is no current HttpContext, connection or remote address.
        /// </summary>
        private string GetIpAddress()
        {
            return _httpContextAccessor.HttpContext?.Connection?.RemoteIpAddress?.ToString();
        }
        /// <summary>
        /// Saves a new tenant auth config and records an AuthConfigUpdated activity listing the
        /// changed values.
        /// </summary>
        [RequiresSysAdmin]
        [Authorize(AuthenticationSchemes = "Cookies,apikey")]
        [HttpPut("/api/auth/config")]
        public async Task<IActionResult> UpdateAuthConfig([FromBody] AuthConfig newConfig)
        {
            var session = await GetAdminSession();
            if (!_authConfigManager.TryGetConfig(session.TenantId, out var oldConfig))
                return NotFound();

            {
                // A blank secret means "keep the stored one". It is refilled from the old provider
                // with the same Id, which lets the blanked output of GetAuthConfig be sent back
                // unchanged. A blank secret for a new Id stays blank.
                foreach (var oauth in newConfig.OAuth.Where(e => string.IsNullOrEmpty(e.ClientSecret)))
                {
                    var original = oldConfig.OAuth.FirstOrDefault(e => e.Id == oauth.Id);
                    if (original != null) oauth.ClientSecret = original.ClientSecret;
                }

                // Duplicate prohibited passwords are removed before the config is saved.
                newConfig.Local.ProhibitedPasswords = newConfig.Local.ProhibitedPasswords.Distinct().ToList();

                await _authConfigManager.UpdateTenant(session.TenantId, newConfig);
            }

            {
                // Changes are compared at three levels: the top-level config, Local and TFA. The
                // activity is recorded against the session's customer, in a database save separate
                // from the config update.
                var custom = new List<AdminActivityChange>();
                custom.AddRange(_adminActivityFactory.GenerateChanges(oldConfig, newConfig));
                custom.AddRange(_adminActivityFactory.GenerateChanges(oldConfig.Local, newConfig.Local));
                custom.AddRange(_adminActivityFactory.GenerateChanges(oldConfig.TFA, newConfig.TFA));
                var db = await GetDb();
                var customer = await db.Customers.Where(e => e.Id == session.CustomerId).FirstOrDefaultAsync();
                _adminActivityFactory.Create(db, customer, ActivityType.AuthConfigUpdated, _ => _.AddRange(custom));
                await db.SaveChangesAsync();
            }
            return new OkObjectResult(new GenericUpdateResponse(0, 1));
        }
    }
}

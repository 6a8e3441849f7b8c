/*
 * Serves setup and installation queries for a tenant's customer over HTTP: the software version
 * check, the server's hostname, network interfaces and public address, the license agreement text,
 * email settings, and one-time initial configuration. Initial setup runs in order: a guard refuses
 * to run once a customer exists (unless the migrator reports Identities), migrations run, the
 * customer is built with keys from the license manager, the language is applied, and a private
 * helper seeds the remaining defaults and saves them. Email updates and initial setup share one
 * helper that sends a test message and reports success as a boolean. The hostname query and
 * initial setup use the same customer-exists guard, so both answer NotFound after setup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Health;
using ProtectorNet.Database.SQL;
using ProtectorNet.Obsidian;
using ProtectorNet.Licensing;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Obsidian.API;
using ProtectorNet.Security;
using ProtectorNet.Storage;
using ProtectorNet.EmailConfig;
using ProtectorNet.Utilities;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using Convert = System.Convert;
using DbCustomer = ProtectorNet.Db.Customer;

namespace ProtectorNet.App.Deployed.Controllers
{
    /// <summary>
    /// Handles queries for installation/customer information.
    /// </summary>
    /// <seealso cref="BaseController" />
    public class CustomerController : WebServices.SydeRo
    {
        private readonly ILicenseManager _licenseManager;
        private readonly IRuleManager _ruleManager;
        private readonly IRuleMetadataManager _ruleMetadataManager;
        private readonly IPathLocator _pathLocator;
        private readonly WebServerOptions _webServerOptions;        
        private readonly SystemManagerOptions _systemManagerOptions;
        /// <summary>
        /// Only its Username is read here; initial setup grants that database user permissions,
        /// next to the system manager user.
        /// </summary>
        private readonly SchlageServerOptions _schlageServerOptions;
        private readonly RuleLoader _ruleLoader;
        private readonly IDatabaseOperations _databaseOperations;
        /// <summary>
        /// Supplies the listen port returned by the hostname query; the request never sets it.
        /// </summary>
        private readonly TCPServerConfiguration _tcpConfig;
        private readonly ILogger<CustomerController> _logger;
        private readonly IEmailConfigManager _emailConfigManager;
        private readonly IDatabaseMigrator _databaseMigrator;
        private readonly IVendorFeatures _vendorFeatures;
        private readonly Auth.Abstract.Config.IAuthConfigManager _authConfigManager;
        private readonly ISettingsManager _settingsManager;
        private readonly LocalizationOptions _localizationOptions;
        /// <summary>
        /// Refreshed and read on each version query; it holds the current version, the latest
        /// version and a nullable up-to-date flag.
        /// </summary>
        private readonly SoftwareVersionTracker _softwareVersionTracker;
        /// <summary>
        /// Used only at the end of initial setup to register the new tenant when the client reports
        /// it is linked.
        /// </summary>
        private readonly ObsidianHTTPClient _httpService;
        private readonly IFileStorage _fileStorage;

        /// <summary>
        /// Stores the injected services; the tenant configuration manager, database locator,
        /// linking manager, activity factory and privilege cache go to the base class.
        /// </summary>
        public CustomerController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            IDatabaseOperations databaseOperations,     
            IPathLocator pathLocator,
            WebServerOptions webServerOptions,            
            SystemManagerOptions systemManagerOptions,
            SchlageServerOptions schlageServerOptions,
            RuleLoader ruleLoader,
            IRuleManager ruleManager,
            IRuleMetadataManager ruleMetadataManager, 
            ILicenseManager licenseManager,
            MultiTenant.Database.ITenantDatabaseLocator dbLocator,
            ACE.Server.ILinkingManager linkingManager,            
            TCPServerConfiguration tcpConfig,
            AdminActivity.IAdminActivityFactory adminActivityFactory,
            ILogger<CustomerController> logger,
            IEmailConfigManager emailConfigManager,
            IDatabaseMigrator databaseMigrator,
            Auth.Abstract.IPrivilegeCache privilegeCache,
            IVendorFeatures vendorFeatures,
            Auth.Abstract.Config.IAuthConfigManager authConfigManager,
            ISettingsManager settingsManager,
            LocalizationOptions localizationOptions,
            ObsidianHTTPClient httpService,
            IFileStorage fileStorage,
            SoftwareVersionTracker softwareVersionTracker) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _licenseManager = licenseManager;
            _ruleManager = ruleManager;
            _ruleMetadataManager = ruleMetadataManager;
            _pathLocator = pathLocator;
            _webServerOptions = webServerOptions;            
            _systemManagerOptions = systemManagerOptions;
            _ruleLoader = ruleLoader;
            _databaseOperations = databaseOperations;
            _tcpConfig = tcpConfig;
            _logger = logger;
            _emailConfigManager = emailConfigManager;
            _databaseMigrator = databaseMigrator;
            _schlageServerOptions = schlageServerOptions;
            _vendorFeatures = vendorFeatures;
            _authConfigManager = authConfigManager;
            _settingsManager = settingsManager;
            _localizationOptions = localizationOptions;
            _httpService = httpService;
            _fileStorage = fileStorage;
            _softwareVersionTracker = softwareVersionTracker;
        }

        #region Gets

        /// <summary>
        /// Gets the version available for the customer, and indicates whether it is newer than the current version.
        /// </summary>
        /// <returns>A response indicating the latest version, whether it is a newer version and other details about the version.</returns>
        [ServiceReturnType(typeof(WebServices.CustomerService.GetLatestSoftwareVersionResponse))]
        [HttpGet("/api/Customer/SoftwareVersion")]        
        public async Task<ActionResult<WebServices.CustomerService.GetLatestSoftwareVersionResponse>> GetSoftwareVersionFromRemote()
        {
            // Called outside the try, so a failure to get the session propagates and does not fall
            // back to the default response below.
            var session = await GetAdminSession();
            try
            {
                // Refreshes the tracker before reading from it; any exception from here on
                // produces the fallback response.
                await _softwareVersionTracker.RetrieveData(false);
                // Details are chosen by the session's language and may be null, in which case
                // Critical becomes false and Message becomes empty.
                var details = _softwareVersionTracker.GetVersionDetails(session.Language);
                // NewerAvailable inverts the nullable UpToDate: null gives false, true gives
                // false, false gives true.
                return Ok(new WebServices.CustomerService.GetLatestSoftwareVersionResponse()
                {
                    AvailableVersion = _softwareVersionTracker.GetLatestVersion(),
                    CurrentVersion = _softwareVersionTracker.CurrentVersion,                    
                    Critical = details?.Critical ?? false,
                    Message = details?.Message ?? "",
                    NewerAvailable = _softwareVersionTracker.UpToDate == null ? false : !(bool)_softwareVersionTracker.UpToDate
                });
            }
            catch (Exception)
            {
                // The fallback reports the current version as the available one with
                // NewerAvailable false, so a failed lookup looks the same to the caller as being
                // up to date.
                return Ok(new WebServices.CustomerService.GetLatestSoftwareVersionResponse()
                {
                    AvailableVersion = _softwareVersionTracker.CurrentVersion,
                    CurrentVersion = _softwareVersionTracker.CurrentVersion,
                    Critical = false,
                    Message = "",
                    NewerAvailable = false
                });
            }
        }

        /// <summary>
        /// Gets the hostname of the server, if available.
        /// </summary>
        /// <returns>The hostname of the server, if available.</returns>
        [ServiceReturnType(typeof(WebServices.CustomerService.GetServerHostNameResponse))]
        [HttpGet("/api/Server/Hostname")]        
        public async Task<ActionResult<WebServices.CustomerService.GetServerHostNameResponse>> GetServerHostname()
        {
            // Resolves the tenant first because the migration status is tracked per tenant id.
            var tenant = await GetTenant();

            MigrationMode status = await _databaseMigrator.GetDatabaseStatus(tenant.Id);

            // When the database is in Identities mode the customer check is skipped and the
            // interfaces are always returned.
            if (status != MigrationMode.Identities)
            {
                try
                {
                    // Any exception while opening or querying the database is swallowed, so an
                    // unreachable database also lets the request through to the interface listing.
                    using (var db = await GetDb())
                    {
                        // Once any customer row exists this query answers NotFound, which limits
                        // the network details to installations that have not been set up yet.
                        if (await db.Customers.AnyAsync())
                            return NotFound();
                    }
                }
                catch (Exception)
                {

                }
            }

            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            var interfaces = new List<WebServices.CustomerService.GetServerHostNameResponse.ServerInterface>();
            #pragma warning disable 618
            foreach (NetworkInterface objMO in adapters)
            {
                // The try is per adapter, so an adapter whose property lookups throw is left out
                // and the remaining adapters are still listed.
                try
                {
                    IPInterfaceProperties ipInfo = objMO.GetIPProperties();
                    // The IPv4 properties are read once per adapter but used only for the DHCP
                    // flag below.
                    var ipv4 = ipInfo.GetIPv4Properties();
                    string ipAddress = null;
                    foreach (UnicastIPAddressInformation ip in ipInfo.UnicastAddresses)
                    { 
                        // Only IPv4 addresses are reported; an adapter with two IPv4 addresses
                        // produces two entries with the same Name.
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipAddress = ip.Address.ToString();
                            if (string.IsNullOrEmpty(ipAddress))
                                continue;

                            interfaces.Add(new WebServices.CustomerService.GetServerHostNameResponse.ServerInterface()
                            {
                                Name = objMO.Name,
                                IpAddress = ipAddress,
                                DHCPEnabled = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && ipv4.IsDhcpEnabled,
                                HasGateway = ipInfo.GatewayAddresses != null && ipInfo.GatewayAddresses.Count > 0
                            });
                        }
                    }
                    ipAddress = null;
                }
                catch (Exception)
                {

                }
            }

            using (WebClient webClient = new WebClient())
            {
                string publicIP;
                try
                {
                    // Starts empty so that a failed lookup still returns a response, with PublicIP
                    // left as an empty string.
                    publicIP = string.Empty;
                    try
                    {
                        // The public address lookup: the Server:PublicIPLookupAddress setting, or icanhazip.com.
                        var lookup = HttpContext?.RequestServices.GetService(typeof(Microsoft.Extensions.Configuration.IConfiguration)) is Microsoft.Extensions.Configuration.IConfiguration configuration
                            ? configuration["Server:PublicIPLookupAddress"] : null;
                        // Removes newlines from the downloaded text, so a reply made of an address
                        // followed by a newline yields just the address.
                        publicIP = webClient.DownloadString(lookup ?? "http://icanhazip.com").Replace("\n", string.Empty, StringComparison.InvariantCultureIgnoreCase);
                    }
                    catch (Exception)
                    {
                        
                    }
                    return new OkObjectResult(new WebServices.CustomerService.GetServerHostNameResponse()
                    {
                        Hostname = DnsHelper.GetFQDN().ToUpper(),
                        PublicIP = publicIP,
                        Interfaces = interfaces.OrderByDescending(e => e.HasGateway).ToList(),
                        ServerPort = _tcpConfig.ListenPort
                    });
                }
                finally
                {
                }
            }            
            #pragma warning restore 618
        }

        /// <summary>
        /// Returns the End User License Agreement (EULA) for the currently installed version of the software.
        /// </summary>
        /// <returns>The End User License Agreement (EULA).</returns>
        [HttpGet("/api/Server/EULA")]
        public ActionResult GetEULA()
        {
            // Returns the vendor's agreement text as is; the method checks no session or tenant.
            return Ok(Vendor.EULA);
        }

        #endregion Gets
        #region Puts

        /// <summary>
        /// Sets the email configuration for this instance.
        /// </summary>
        /// <param name="request">The client request for putting the email configuration.</param>
        /// <returns>An empty task.</returns>
        [RequiresAccessToAnyPartition(Permissions.Manage_Email_Settings)]
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpPut("/api/Customer/Email")]
        [IgnoreLicenseRequestFilter]        
        [ServiceReturnType(typeof(WebServices.CustomerService.UpdateEmailSettingsResponse))]
        public async Task<ActionResult<WebServices.CustomerService.UpdateEmailSettingsResponse>> Put([FromBody] WebServices.CustomerService.UpdateEmailSettings request)
        {
            // One context covers the whole update, so the read, the change and the save all use
            // the same tracked entities.
            using (var db = await GetDb())
            {
                var session = await GetAdminSession();
                // The customer is chosen by the session's CustomerId, with its email configuration
                // loaded so the existing record can be updated or removed.
                Customer customer = await db.Customers
                    .Include("EmailConfiguration")
                    .Where(a => a.Id == session.CustomerId)
                    .SingleOrDefaultAsync();


                // Null when the customer has no email configuration yet.
                var record = customer.EmailConfiguration;

                // Settings are stored only when both the host and the reply address are given; a
                // request missing either one takes the else branch, which deletes any existing
                // configuration.
                if (!string.IsNullOrEmpty(request.HostAddress)
                    && !string.IsNullOrEmpty(request.ReplyAddress))
                {
                    // A missing record is created and added to the context before its fields are
                    // set, so the save below inserts it.
                    if (record == null)
                    {
                        record = new Db.EmailConfiguration();
                        db.EmailConfiguration.Add(record);
                    }

                    record.Username = request.Username;
                    // A blank password leaves the stored password untouched, so clients can change
                    // other settings without resending it; a newly created record then has no
                    // password.
                    if (!string.IsNullOrEmpty(request.Password))
                    {
                        byte[] passwordHash = System.Text.Encoding.UTF8.GetBytes(request.Password);
                        // The password is stored as Base64 of its UTF-8 bytes; for example "abc"
                        // is stored as "YWJj".
                        record.Password = Convert.ToBase64String(passwordHash); // Encryption Not Required
                    }

                    record.HostAddress = request.HostAddress;
                    record.HostPort = request.HostPort;
                    record.ReplyAddress = request.ReplyAddress;
                    record.EnableSSL = request.EnableSSL;                    
                    record.CustomerId = customer.Id;
                    customer.EmailConfiguration = record;
                    // Saving happens before the optional test message, so the settings stay stored
                    // even when the test send fails.
                    await db.SaveChangesAsync();

                    // Starts true so the response reports success when no test message was
                    // requested.
                    bool testEmailSent = true;
                    if (request.SendTestEmail)
                        testEmailSent = await SendTestEmail(record);

                    // Clears the cached configuration for the session's tenant after the save, so
                    // later readers load the new settings.
                    _emailConfigManager.ClearCache(session.TenantId);
                    return new OkObjectResult(new WebServices.CustomerService.UpdateEmailSettingsResponse()
                    {
                        TestEmailSent = testEmailSent
                    });
                }
                else
                {
                    // Clearing removes the record only when one exists; the save and cache clear
                    // run either way and the response always reports no test message.
                    if (record != null)
                        db.EmailConfiguration.Remove(record);
                    await db.SaveChangesAsync();
                    _emailConfigManager.ClearCache(session.TenantId);
                    return new OkObjectResult(new WebServices.CustomerService.UpdateEmailSettingsResponse()
                    {
                        TestEmailSent = false
                    });
                }
            }
        }

        /// <summary>
        /// Sends one message from the reply address to itself using the configuration's own client,
        /// and returns whether the send finished without an exception.
        /// </summary>
        private async Task<bool> SendTestEmail(Db.EmailConfiguration record)
        {
            bool testEmailSent = false;
            // Getting the client happens outside the try, so a failure there propagates to the
            // caller rather than returning false.
            var client = record.GetClient();
            try
            {
                using (var message = new MailMessage(record.ReplyAddress, record.ReplyAddress,
                   string.Format(Lang.Emails.TestMessage_Subject, Lang.Vendor.CompanyName), 
                   Lang.Emails.TestMessage_Body))
                    await client.SendMailAsync(message);

                // Reached only when the send completes; any exception from building or sending the
                // message lands in the catch and yields false.
                testEmailSent = true;
            }
            catch
            {
                // ignore, return false
                testEmailSent = false;
            }
            finally
            {
                // The client is disposed on every path once it has been created.
                client.Dispose();
            }
            return testEmailSent;
        }
        #endregion Puts

        #region Posts

        /// <summary>
        /// Initial configuration of the software.  This will set the initial customer, administrator, and all other database objects not already created.<br />
        /// This may only be run once, once the customer has already been configured it will return an error.
        /// </summary>
        /// <param name="request">The client request for initial configuration.</param>
        /// <returns>Whether the requested test email was sent.</returns>
        [HttpPost("/api/Customer")]
        [IgnoreLicenseRequestFilter]
        [SwaggerNotDocumented]
        public async Task<IActionResult> Post([FromBody]WebServices.CustomerService.InitialConfiguration request)
        {
            // Entities in this context are handed to the helper below, which adds them to its own
            // context; this context itself is never saved in this method.
            using (var db = await GetDb())
            {
                TenantConfig tenant = await GetTenant();

                ActionResult validationResult = null;
                // Invalid model state returns the validation result before any database work.
                if (!ValidateModelState(out validationResult))
                    return validationResult;

                MigrationMode status = await _databaseMigrator.GetDatabaseStatus(tenant.Id);

                // Same guard as the hostname query: unless the status is Identities, an existing
                // customer yields NotFound, and a failed query is ignored so setup carries on.
                if (status != MigrationMode.Identities)
                {
                    try
                    {
                        if (await db.Customers.AnyAsync())
                            return NotFound();
                    }
                    catch (Exception)
                    {

                    }
                }
                // Migrations run before any entity is created, so the tables exist when the helper
                // saves.
                await _databaseMigrator.PerformMigration(tenant.Id);

                // The license manager supplies three keys, which the customer constructor takes in
                // the order fingerprint, signing, security.
                var licenseIdentifiers = await _licenseManager.GenerateIdentifiers();                
                IMultiTenantConfigurationManager configurationManager = _multiTenantConfigurationManager;
                var signingKey = licenseIdentifiers.DKey;
                var securityKey = licenseIdentifiers.MKey;
                var fingerprintKey = licenseIdentifiers.FKey;

                // One salt is used to encrypt the administrator password and is stored with the
                // credentials, so both must use the same value.
                var salt = CyvonixSecurityProvider.GetSalt();


                // Defaults set here: server port 9876 no matter what the TCP listener uses, a
                // 5-digit LDAP PIN size, database-size alerts at 80 percent, a fresh GUID as the
                // unique server id, and the vendor's default card format.
                var customer = db.Customers.Add(new Db.Customer(
                    request.Name,
                    request.Description,
                    fingerprintKey,
                    signingKey,
                    securityKey)
                {
                    ServerAddress = request.ServerAddress,
                    ServerPort = 9876,
                    DealerName = request.DealerName,
                    DealerEmail = request.DealerEmail,
                    DealerPhoneNumber = request.DealerPhoneNumber,
                    DealerWebsite = request.DealerWebsite,
                    LDAPAutoGeneratedPinSize = 5,
                    DatabaseNotifyPercent = 80,
                    DatabaseNotifyFrequency = 168, // hours
                    NotifyDealerOfDatabaseSize = true,
                    DefaultCardFormat = _vendorFeatures.DefaultCardType,
                    UniqueServerId = Guid.NewGuid().ToString()
                });

                // As with the update method, email settings are created only when both the host
                // and the reply address are given.
                if (!string.IsNullOrEmpty(request.EmailHostAddress)
                && !string.IsNullOrEmpty(request.EmailReplyAddress))
                {
                    string passwordEncoded = null;
                    if (!string.IsNullOrEmpty(request.EmailPassword))
                    {
                        byte[] passwordHash = System.Text.Encoding.UTF8.GetBytes(request.EmailPassword);
                        passwordEncoded = Convert.ToBase64String(passwordHash);
                    }

                    customer.Entity.EmailConfiguration = new EmailConfiguration()
                    {
                        EnableSSL = request.EmailEnableSSL,
                        HostAddress = request.EmailHostAddress,
                        Name = "Email Configuration",
                        Password = passwordEncoded,        // Encryption Not Required
                        Username = request.EmailUsername,
                        ReplyAddress = request.EmailReplyAddress,
                        HostPort = request.EmailHostPort
                    };

                    db.EmailConfiguration.Add(customer.Entity.EmailConfiguration);
                }
                
                // The language is validated after the customer object is built but before anything
                // is saved, so rejecting it writes nothing beyond the migrations already run.
                if (!LanguageHelper.IsValidLanguage(request.Language))
                    return await ReturnValidationError(request,
                        new System.ComponentModel.DataAnnotations.ValidationResult("Specified language '" + request.Language + "' is not supported."));

                // set the thread's current language
                LanguageHelper.SetThreadLanguage(request.Language);

                // Only in single-tenant mode does the chosen language become the server default;
                // only the web server options are persisted, while the localization options change
                // in memory.
                if (!_multiTenantConfigurationManager.MultiTenantMode)
                {
                    // change to the customer's desired language selected                
                    _webServerOptions.DefaultLanguage = request.Language;
                    _localizationOptions.DefaultLanguage = request.Language;
                    try
                    {
                        await _settingsManager.Save(_webServerOptions);
                    }
                    catch (Exception ex)
                    {
                        // A failed save is logged and setup continues with the in-memory defaults.
                        _logger.LogError(ex, "Failed to update webserver config with new default language");
                    }
                }
                
                // The administrator takes the server's local standard time zone name, not the
                // request's TimeZone, which is used only for the default site.
                var administrator = new Administrator(request.FirstName, request.LastName, request.Username, request.EmailAddress, true) { Customer = customer.Entity, Language = request.Language, Timezone = TimeZoneInfo.Local.StandardName }
                        .SetCredentialInfo(CyvonixSecurityProvider.EncryptUpdate(request.Password, salt), salt);

                try
                {
                    // Any exception from seeding, including the customer-already-created check, is
                    // returned as a validation error carrying the exception message.
                    await InitialConfiguration(customer.Entity, administrator, request.TimeZone);
                }
                catch (Exception ex)
                {
                    return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(ex.Message));
                }
                                
                // The tenant's authentication configuration is loaded only after the seeded data
                // has been saved.
                await _authConfigManager.LoadTenant(tenant.Id);

                // send test email
                bool emailTestSent = true;
                // A test message is attempted only when requested and a host address was given;
                // otherwise the response reports true.
                if (request.SendTestEmail && !string.IsNullOrEmpty(request.EmailHostAddress))
                    emailTestSent = await SendTestEmail(customer.Entity.EmailConfiguration);
                try
                {
                    // Link the new tenant to Obsidian
                    if (await _httpService.IsLinked())
                        await _httpService.AddTenant(tenant.Id);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to add tenant to Obsidian");
                }

                // The response type is shared with the email update and carries only the test
                // message result.
                return new OkObjectResult(new WebServices.CustomerService.UpdateEmailSettingsResponse()
                {
                    TestEmailSent = emailTestSent
                });
            }
        }
        /// <summary>
        /// Seeds every default record for a new customer in a fresh context and saves them in one
        /// call, then loads the tenant's rules and styles; it throws if a customer already exists.
        /// </summary>
        private async Task InitialConfiguration(Customer newCustomer, Administrator newAdmin, string timeZone)
        {
            using (var db = await GetDb())
            {
                TenantConfig tenant = await GetTenant();

                // This check runs regardless of migration mode, unlike the caller's guard, so a
                // second setup call always fails here.
                if (await db.Customers.AnyAsync())
                    throw new InvalidOperationException("Customer Already Created. Initial Configuration Cannot be Run");

                try
                {
                    // Permission grants for both service accounts are best effort; each failure is
                    // logged and seeding continues.
                    await _databaseOperations.GrantSMUserDatabasePermissions(db.Database.GetDbConnection(), _systemManagerOptions.Username, _webServerOptions.ConnectionString);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"Failed to grant {_systemManagerOptions.Username} database permissions: {ex.Message}");
                }

                try
                {
                    await _databaseOperations.GrantSMUserDatabasePermissions(db.Database.GetDbConnection(), _schlageServerOptions.Username, _webServerOptions.ConnectionString);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"Failed to grant {_schlageServerOptions.Username} database permissions: {ex.Message}");
                }

                // The customer built by the caller, along with its email configuration when
                // present, is added to this context so the single save below inserts them.
                db.Customers.Add(newCustomer);

                if (newCustomer.EmailConfiguration != null)
                    db.EmailConfiguration.Add(newCustomer.EmailConfiguration);

                // SetupConfigurationOptions is called on the added partition entity and its result
                // becomes the partition used by the site and area.
                Partition partition = db.Partitions.Add(new Partition(DefaultNames.Partition_Name, null)
                {
                    Customer = newCustomer
                }).Entity
                .SetupConfigurationOptions(newCustomer);

                // The default partition is created with auto update enabled and a timer value of
                // 15.
                partition.EnableAutoUpdate = true;
                partition.AutoUpdateTimer = 15;

                // The site description is formatted with the product name, and the site uses the
                // time zone from the request.
                var site = db.Sites.Add(new Site(DefaultNames.Site_Name,
                    string.Format(DefaultNames.Site_Description, Vendor.ProductName),
                    timeZone)
                {
                    Customer = newCustomer,
                    Partition = partition
                });

                // The default area is number 0 and belongs to both the default site and the
                // default partition.
                var area = db.Areas.Add(new Area
                {
                    Name = DefaultNames.Area_Name,
                    Description = DefaultNames.Area_Description,
                    AreaNumber = 0,
                    Site = site.Entity,
                    Partition = partition
                });

                db.Administrators.Add(newAdmin);
                                
                // Sixteen security levels, numbered 0 to 15, are created with unlock door mode;
                // the fifth argument is false for levels 0, 1, 7 and 15 and true for all the
                // others.
                db.SecurityLevels.Add(new SecurityLevel(0, DefaultNames.SecurityLevel_0, null, DoorTimeZoneMode.Unlock, false) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(1, DefaultNames.SecurityLevel_1, null, DoorTimeZoneMode.Unlock, false) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(2, DefaultNames.SecurityLevel_2, null, DoorTimeZoneMode.Unlock, true) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(3, DefaultNames.SecurityLevel_3, null, DoorTimeZoneMode.Unlock, true) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(4, DefaultNames.SecurityLevel_4, null, DoorTimeZoneMode.Unlock, true) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(5, DefaultNames.SecurityLevel_5, null, DoorTimeZoneMode.Unlock, true) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(6, DefaultNames.SecurityLevel_6, null, DoorTimeZoneMode.Unlock, true) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(7, DefaultNames.SecurityLevel_7, null, DoorTimeZoneMode.Unlock, false) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(8, DefaultNames.SecurityLevel_8, null, DoorTimeZoneMode.Unlock, true) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(9, DefaultNames.SecurityLevel_9, null, DoorTimeZoneMode.Unlock, true) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(10,DefaultNames.SecurityLevel_10, null, DoorTimeZoneMode.Unlock, true) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(11,DefaultNames.SecurityLevel_11, null, DoorTimeZoneMode.Unlock, true) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(12,DefaultNames.SecurityLevel_12, null, DoorTimeZoneMode.Unlock, true) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(13,DefaultNames.SecurityLevel_13, null, DoorTimeZoneMode.Unlock, true) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(14,DefaultNames.SecurityLevel_14, null, DoorTimeZoneMode.Unlock, true) { Customer = newCustomer });
                db.SecurityLevels.Add(new SecurityLevel(15,DefaultNames.SecurityLevel_15, null, DoorTimeZoneMode.Unlock, false) { Customer = newCustomer });



                // Nine visit templates are seeded, each file name being its template name plus
                // ".html".
                newCustomer.EmailTemplates = new List<EmailTemplate>
                {
                    new EmailTemplate{ Type = TemplateType.Visit, Name = "Invitation-attendee", FileName = "Invitation-attendee.html" },
                    new EmailTemplate{ Type = TemplateType.Visit, Name = "Invitation-host", FileName = "Invitation-host.html" },
                    new EmailTemplate{ Type = TemplateType.Visit, Name = "CancelNotification-attendee", FileName = "CancelNotification-attendee.html" },
                    new EmailTemplate{ Type = TemplateType.Visit, Name = "CancelNotification-host", FileName = "CancelNotification-host.html" },
                    new EmailTemplate{ Type = TemplateType.Visit, Name = "MobileCredentialEnrollment", FileName = "MobileCredentialEnrollment.html" },
                    new EmailTemplate{ Type = TemplateType.Visit, Name = "CheckinSuccess-attendee", FileName = "CheckinSuccess-attendee.html" },
                    new EmailTemplate{ Type = TemplateType.Visit, Name = "CheckinSuccess-host", FileName = "CheckinSuccess-host.html" },
                    new EmailTemplate{ Type = TemplateType.Visit, Name = "ApproveRequest", FileName = "ApproveRequest.html" },
                    new EmailTemplate{ Type = TemplateType.Visit, Name = "VisitStatus", FileName = "VisitStatus.html" },
                };                   
                db.EmailTemplates.AddRange(newCustomer.EmailTemplates);
                                        
                // Two dashboards are added, a default and a standard one built for "en-US".
                db.DashboardLayouts.Add(DefaultDashboard.GetDefault());
                db.DashboardLayouts.Add(DefaultDashboard.GetStandardDashboard("en-US"));
                // The default dashboard id is set to the literal 1 rather than read from either
                // inserted dashboard.
                newCustomer.DefaultDashboardId = 1;
                
                // A disabled tenant is enabled and activated, and the tenant configuration is
                // saved before the database changes.
                if (!tenant.Enabled)
                {
                    tenant.Enabled = true;
                    tenant.Activated = true;
                    await _multiTenantConfigurationManager.Save();
                }       

                // One save commits every seeded record together.
                await db.SaveChangesAsync();

                // The two metadata rules, with ids "-1" and "-2", are added only when the tenant
                // has no rules yet, so a rerun does not duplicate them.
                var aces = await _ruleMetadataManager.GetRules(tenant.Id);
                if (!aces.Any())
                {
                    _ruleMetadataManager.AddRule(tenant.Id, new UserImageMetadataRule(_pathLocator, tenant.Id, "-1"));
                    _ruleMetadataManager.AddRule(tenant.Id, new AcknowledgeMetadataRule(tenant.Id, "-2"));
                }
                // Rules are loaded before styles, and both loads run only after the seeded data is
                // saved.
                await _ruleLoader.LoadRules(tenant.Id, _ruleManager);
                await _ruleLoader.LoadStyles(tenant.Id, _ruleMetadataManager);
            }
        }
        #endregion Posts
    }
}

/*
 * Handles first-time setup and global settings for a tenant's customer record. Post checks the
 * setup request, migrates the tenant database, builds the customer with license-derived keys,
 * optional email settings and a first administrator, then hands off to InitialConfiguration, which
 * seeds a partition, site, area, sixteen security levels and a dashboard, enables the tenant,
 * saves everything and loads its rules. GetServerHostname reports the host name, IPv4 interfaces
 * and public address, but only while no customer exists. Put creates, updates or removes the email
 * configuration and clears the tenant's email cache, and both email paths share SendTestEmail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Threading.Tasks;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.WebServices.CustomerService;
using ProtectorNet.WebServices.DashboardService;
using ProtectorNet.WebApp.Http.Session;
using ProtectorNet.Notifications;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Security;
using ProtectorNet.Security.Provider;
using ProtectorNet.Utilities;
using ProtectorNet.ACE.Server;
using ProtectorNet.Licensing;
using ProtectorNet.NCE;
using ProtectorNet.WebServices;
using ProtectorNet.WebAPI;
using ProtectorNet.Database.SQL;
using ProtectorNet.Notifications.Formatters;
using ProtectorNet.Db;
using ProtectorNet.Auth.Controllers.OpenID;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.JsonWebTokens;
using Newtonsoft.Json;
using InitialConfigurationRequest = ProtectorNet.WebServices.CustomerService.InitialConfiguration;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.AdminActivity;
using ProtectorNet.Notifications.Managers;
using ProtectorNet.Database;
using ProtectorNet.EmailConfig;
using ProtectorNet.Db.Queries;
using ProtectorNet.Lang;
using System.Net.Mail;
using ProtectorNet.Notifications.Queries.Request;
using ProtectorNet.Notifications.Queries.Response;
using ProtectorNet.App.Deployed.Config;
using Microsoft.AspNetCore.Hosting;
using ProtectorNet.WebApp.Http;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.WebServices.Auth.Endpoints;

namespace ProtectorNet.App.Deployed.Controllers
{
    /// <summary>
    /// The description marks these options as customer-wide, so they apply across every partition
    /// rather than to one.
    /// </summary>
    [ServiceDescription("Customer Service", "Manage options that affect the customer (global object). These options are shared accross all partitions")]
    public class CustomerController : SydeRo
    {
        private readonly ILicenseManager _licenseManager;
        private readonly IRuleManager _ruleManager;
        private readonly IRuleMetadataManager _ruleMetadataManager;
        private readonly IPathLocator _pathLocator;
        private readonly WebServerOptions _webServerOptions;
        private readonly SystemManagerOptions _systemManagerOptions;
        private readonly SchlageServerOptions _schlageServerOptions;
        /// <summary>
        /// After InitialConfiguration seeds a tenant, this loads that tenant's rules into
        /// _ruleManager and its styles into _ruleMetadataManager.
        /// </summary>
        private readonly RuleLoader _ruleLoader;
        private readonly IDatabaseOperations _databaseOperations;
        /// <summary>
        /// Only ListenPort is read from this, and GetServerHostname returns it as ServerPort.
        /// </summary>
        private readonly TCPServerConfiguration _tcpConfig;
        private readonly Microsoft.Extensions.Logging.ILogger<CustomerController> _logger;
        private readonly IEmailConfigManager _emailConfigManager;
        /// <summary>
        /// Used in two ways: to read a tenant's database status for the one-time setup guards, and
        /// to run pending migrations in Post.
        /// </summary>
        private readonly IDatabaseMigrator _databaseMigrator;
        /// <summary>
        /// Only read for DefaultCardType, which becomes the new customer's default card format.
        /// </summary>
        private readonly IVendorFeatures _vendorFeatures;
        private readonly IAuthConfigManager _authConfigManager;
        /// <summary>
        /// The first five dependencies go to the base constructor, and the remaining ones are kept
        /// in fields for the endpoints below.
        /// </summary>
        public CustomerController(IMultiTenantConfigurationManager multiTenantConfigurationManager, IDatabaseOperations databaseOperations, IPathLocator pathLocator, WebServerOptions webServerOptions, SystemManagerOptions systemManagerOptions, SchlageServerOptions schlageServerOptions, RuleLoader ruleLoader, IRuleManager ruleManager, IRuleMetadataManager ruleMetadataManager, ILicenseManager licenseManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, TCPServerConfiguration tcpConfig, IAdminActivityFactory adminActivityFactory, Microsoft.Extensions.Logging.ILogger<CustomerController> logger, IEmailConfigManager emailConfigManager, IDatabaseMigrator databaseMigrator, IPrivilegeCache privilegeCache, IVendorFeatures vendorFeatures, IAuthConfigManager authConfigManager) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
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
        }

        [ServiceReturnType(typeof(GetLatestSoftwareVersionResponse))]
        [HttpGet("/api/Customer/SoftwareVersion")]
        public async Task<ActionResult<GetLatestSoftwareVersionResponse>> GetSoftwareVersionFromRemote()
        {
            // The running assembly's version is the local side of the comparison.
            var thisApp = System.Reflection.Assembly.GetExecutingAssembly();
            System.Reflection.AssemblyName name = new System.Reflection.AssemblyName(thisApp.FullName);
            var currentVersion = name.Version;

            using (var client = new WebClient())
            {
                // The request carries an explicit User-Agent header.
                client.Headers.Add("User-Agent", "Nobody");
                // The JSON downloaded from the fixed address is deserialized into VersionInfo.
                var response = await client.DownloadStringTaskAsync(new Uri("http://updates.example/content/softwareVersions.json"));
                VersionInfo o = JsonConvert.DeserializeObject<VersionInfo>(response);

                // Version.Parse throws on a missing or malformed release string, so the request
                // fails instead of returning a result.
                var releaseVersion = Version.Parse(o.valnebexAC.releaseVersion);

                return new OkObjectResult(new GetLatestSoftwareVersionResponse()
                {
                    AvailableVersion = releaseVersion,
                    CurrentVersion = currentVersion,
                    NewerAvailable = releaseVersion > currentVersion
                });
            }

        }

        /// <summary>
        /// Setup endpoint; it skips the license filter and is left out of the generated API docs.
        /// </summary>
        [HttpPost("/api/Customer")]
        [IgnoreLicenseRequestFilter]
        [SwaggerNotDocumented]
        public async Task<IActionResult> Post([FromBody] InitialConfigurationRequest request)
        {

            var db = await GetDb();
            var tenant = await GetTenant();

            // ValidateModelState fills validationResult through the ref parameter when the model
            // is invalid, and that result is returned unchanged.
            ActionResult validationResult = null;
            if (!ValidateModelState(ref validationResult))
                return validationResult;

            // When the database needs a baseline, the customer check is skipped. Otherwise an
            // existing customer means 404, so setup can only run once. Query errors are swallowed,
            // so setup goes ahead on a missing or unstable database.
            var dbStatus = await _databaseMigrator.GetDatabaseStatus(tenant.Id);
            if (dbStatus != MigrationMode.RequiresBaseline)
            {
                try
                {
                    if (await db.Customers.AnyAsync())
                        return NotFound();
                }
                catch (Exception ex)
                {
                    // no-op, means there is no database or DB is in an unstable state.
                }
            }

            // check for migrations
            await _databaseMigrator.PerformMigration(tenant.Id);
            // The three keys passed to the Customer constructor come from freshly generated
            // license identifiers.
            var license = await _licenseManager.GenerateIdentifiers();
            var mgr = _multiTenantConfigurationManager;
            var defaultEncryptionKey = license.DKey;
            var mappingKey = license.MKey;
            var frvKey = license.FKey;
            // This one salt both encrypts the administrator's password and is stored with it by
            // SetCredentialInfo, so the two must match.
            var startingSalt = CyvonixSecurityProvider.GetSalt();

            // The customer is added here and passed to InitialConfiguration, which runs the one
            // SaveChangesAsync that saves it along with everything else.
            var newCustomer = db.Customers.Add(new Customer(request.Name, request.Description, frvKey, defaultEncryptionKey, mappingKey)
            {
                ServerAddress = request.ServerAddress,
                ServerPort = 9876,    // 9876 is the port that the door controllers allways send movement reports to
                DealerName = request.DealerName,
                DealerEmail = request.DealerEmail,
                DealerPhoneNumber = request.DealerPhoneNumber,
                DealerWebsite = request.DealerWebsite,
                LDAPAutoGeneratedPinSize = 5,
                DatabaseNotifyPercent = 80,
                DatabaseNotifyFrequency = 168,
                NotifyDealerOfDatabaseSize = true,
                DefaultCardFormat = _vendorFeatures.DefaultCardType,
            });

            // Email settings are created only when both a host and a reply address are given.
            // Otherwise the customer has no email configuration.
            if (!string.IsNullOrEmpty(request.EmailHostAddress) && !string.IsNullOrEmpty(request.EmailReplyAddress))
            {
                string emailPasswordHash = null;
                // An empty password leaves the stored Password null. A given password is UTF-8
                // encoded and then Base64 encoded, so "abc" is stored as "YWJj".
                if (!string.IsNullOrEmpty(request.EmailPassword))
                {
                    byte[] passwordHash = System.Text.Encoding.UTF8.GetBytes(request.EmailPassword);

                    //Base64 encoding is easy enough to decrypt but the only reason we do it
                    //is to obfuscate the value so someone just porking around the
                    //config file doesn't know the password by looking at it.
                    emailPasswordHash = Convert.ToBase64String(passwordHash);
                }
                // The configuration is attached to the customer and also added to its own set.
                newCustomer.Entity.EmailConfiguration = new ProtectorNet.Db.EmailConfiguration()
                {
                    EnableSSL = request.EmailEnableSSL,
                    HostAddress = request.EmailHostAddress,
                    Name = "Email Configuration",
                    Password = emailPasswordHash,
                    Username = request.EmailUsername,
                    ReplyAddress = request.EmailReplyAddress,
                    HostPort = request.EmailHostPort
                };
                db.EmailConfiguration.Add(newCustomer.Entity.EmailConfiguration);
            }

            // The language is checked only after the customer is staged. A failure returns a
            // validation error naming the rejected value.
            if (!LanguageHelper.IsValidLanguage(request.Language))
            {
                return await ReturnValidationError(request, new[]
                {
                    new System.ComponentModel.DataAnnotations.ValidationResult("Specified language '"+request.Language +"' is not supported.")
                });
            }

            // build the admin
            var newAdmin = new Administrator(request.FirstName, request.LastName, request.Username, request.EmailAddress, enabled: true)
            {
                Customer = newCustomer.Entity,
                Language = request.Language,
                Timezone = TimeZoneInfo.Local.StandardName,
            }.SetCredentialInfo(CyvonixSecurityProvider.Encrypt(request.Password, startingSalt), startingSalt);

            // Every exception from InitialConfiguration is captured, including its already-created
            // guard, and its message goes back to the caller as a validation error.
            Exception configurationError = null;
            try
            {
                await InitialConfiguration(newCustomer.Entity, newAdmin, request.TimeZone);
            }
            catch (Exception ex)
            {
                configurationError = ex;
            }

            if (configurationError != null)
            {
                return await ReturnValidationError(request, new[]
                {
                    new System.ComponentModel.DataAnnotations.ValidationResult(configurationError.Message)
                });
            }

            // Reloads the tenant's authentication settings once setup has succeeded, so the new
            // administrator can be authenticated.
            await _authConfigManager.LoadTenant(tenant.Id);

            // Starts as true, so the response says true whenever no test was asked for. Only the
            // host address is checked, because the configuration exists only when the reply
            // address was also given.
            bool testEmailSent = true;
            if (request.SendTestEmail && !string.IsNullOrEmpty(request.EmailHostAddress))
                testEmailSent = await SendTestEmail(newCustomer.Entity.EmailConfiguration);

            // Setup reuses the email-settings response type, so the sole field returned is the
            // test-email outcome.
            return new OkObjectResult(new UpdateEmailSettingsResponse
            {
                TestEmailSent = testEmailSent
            });
        }

        /// <summary>
        /// Gives setup screens the server's name, addresses and listening port, but only while no
        /// customer exists.
        /// </summary>
        [ServiceReturnType(typeof(GetServerHostNameResponse))]
        [HttpGet("/api/Server/Hostname")]
        public async Task<ActionResult<GetServerHostNameResponse>> GetServerHostname()
        {

            // only answer while no customer has been configured
            var tenant = await GetTenant();
            // Same guard as Post: an existing customer means 404, and database errors let the
            // request carry on.
            var dbStatus = await _databaseMigrator.GetDatabaseStatus(tenant.Id);
            if (dbStatus != MigrationMode.RequiresBaseline)
            {
                try
                {
                    var db = await GetDb();
                    if(await db.Customers.AnyAsync())
                        return NotFound();
                }
                catch(Exception ex)
                {
                    // if the db isnt valid, we should continue
                }
            }

            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

            var interfaces = new List<ProtectorNet.WebServices.CustomerService.GetServerHostNameResponse.ServerInterface>();

            // Any exception while reading one adapter skips only that adapter, so one bad
            // interface cannot fail the whole response.
            foreach (NetworkInterface objMO in adapters)
            {
                try
                {
                    IPInterfaceProperties ipInfo = objMO.GetIPProperties();
                    // IPv4 properties are read up front. An adapter without IPv4 support throws
                    // here and is skipped by the catch.
                    IPv4InterfaceProperties ipv4 = ipInfo.GetIPv4Properties();

                    String ipAddress = null;
                    foreach (IPAddressInformation ip in ipInfo.UnicastAddresses)
                    {
                        // Only IPv4 unicast addresses are listed. Each one becomes its own entry,
                        // so an adapter with two IPv4 addresses shows up twice.
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            ipAddress = ip.Address.ToString();
                            if (String.IsNullOrEmpty(ipAddress))
                            {
                                continue;
                            }

                            interfaces.Add(new ProtectorNet.WebServices.CustomerService.GetServerHostNameResponse.ServerInterface
                            {
                                Name = objMO.Name,
                                IpAddress = ipAddress,
                                DHCPEnabled = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? ipv4.IsDhcpEnabled : false,
                                HasGateway = ((ipInfo.GatewayAddresses != null) && (ipInfo.GatewayAddresses.Count > 0))
                            });
                        }
                    }

                    ipAddress = null;
                }
                catch (Exception x)
                {
                }
            }

            WebClient webClient = new WebClient();
            string publicIP = null;

            try
            {
                // Starts empty, so if the lookup fails PublicIP comes back as an empty string, not
                // null.
                publicIP = string.Empty;

                try
                {
                    // Asks a public lookup service for the address seen from outside and strips
                    // the trailing newline. A failure is ignored.
                    publicIP = webClient.DownloadString("http://icanhazip.com").Replace("\n", string.Empty, StringComparison.InvariantCultureIgnoreCase);
                }
                catch (Exception x)
                {
                }

                // The host name is the uppercased fully qualified name. Interfaces with a gateway
                // come first, and since OrderByDescending is a stable sort, adapters keep their
                // enumeration order within each group.
                return new OkObjectResult(new GetServerHostNameResponse
                {
                    Hostname = DnsHelper.GetFQDN().ToUpper(),
                    PublicIP = publicIP,
                    Interfaces = interfaces.OrderByDescending(e => e.HasGateway).ToList(),
                    ServerPort = _tcpConfig.ListenPort,
                    
                });
            }
            finally
            {
                // Disposed in finally so the client is released on every path out of the try.
                webClient.Dispose();
            }
        }

        /// <summary>
        /// Returns the vendor's license text with no checks on tenant or session.
        /// </summary>
        [HttpGet("/api/Server/EULA")]
        public ActionResult GetEULA()
        {
            return Ok(Vendor.EULA);
        }

        /// <summary>
        /// Caller needs EditGlobals on at least one partition and may authenticate by cookie or API
        /// key. The license filter is skipped here as well.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.EditGlobals)]
        [Authorize(AuthenticationSchemes = "Cookies,apikey")]
        [HttpPut("/api/Customer/Email")]
        [IgnoreLicenseRequestFilter]
        [ServiceReturnType(typeof(UpdateEmailSettingsResponse))]
        public async Task<ActionResult<UpdateEmailSettingsResponse>> Put([FromBody] UpdateEmailSettings request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The email configuration is loaded eagerly with the session's customer, so the code
            // below can update or remove it in place.
            var customer = await db.Customers.Include("EmailConfiguration").Where(a => a.Id == session.CustomerId).SingleOrDefaultAsync();
            var emailConfiguration = customer.EmailConfiguration;

            // A host plus a reply address means create or update. Anything else falls through to
            // removing the stored configuration.
            if (!string.IsNullOrEmpty(request.HostAddress) && !string.IsNullOrEmpty(request.ReplyAddress))
            {
                //new email configuration.
                if (emailConfiguration == null)
                {
                    // Used when the customer has no configuration yet. The new record is added so
                    // SaveChangesAsync inserts it.
                    emailConfiguration = new ProtectorNet.Db.EmailConfiguration();
                    db.EmailConfiguration.Add(emailConfiguration);
                }

                emailConfiguration.Username = request.Username;

                // An empty password keeps the stored one, so other settings can change without
                // re-entering it.
                if (!string.IsNullOrEmpty(request.Password))
                {
                    byte[] passwordHash = System.Text.Encoding.UTF8.GetBytes(request.Password);

                    //Base64 encoding is easy enough to decrypt but the only reason we do it
                    //is to obfuscate the value so someone just porking around the
                    //config file doesn't know the password by looking at it.
                    emailConfiguration.Password = Convert.ToBase64String(passwordHash);
                }

                emailConfiguration.HostAddress = request.HostAddress;
                emailConfiguration.HostPort = request.HostPort;
                emailConfiguration.ReplyAddress = request.ReplyAddress;
                emailConfiguration.EnableSSL = request.EnableSSL;
                emailConfiguration.CustomerId = customer.Id;
                customer.EmailConfiguration = emailConfiguration;
                // Saved before the test email is sent, so a failed test does not undo the new
                // settings.
                await db.SaveChangesAsync();

                var testEmailSent = true;
                if (request.SendTestEmail)
                    testEmailSent = await SendTestEmail(emailConfiguration);

                // The cache is cleared after saving so the next read for this tenant picks up the
                // new settings.
                _emailConfigManager.ClearCache(session.TenantId);
                return new OkObjectResult(new UpdateEmailSettingsResponse
                {
                    TestEmailSent = testEmailSent
                });
            }            
            
            // Without a host and reply address, any existing configuration is deleted, and the
            // response always reports that no test email was sent.
            if (emailConfiguration != null)
                db.EmailConfiguration.Remove(emailConfiguration);
            await db.SaveChangesAsync();
            _emailConfigManager.ClearCache(session.TenantId);
            return new OkObjectResult(new UpdateEmailSettingsResponse
            {
                TestEmailSent = false
            });

        }

        /// <summary>
        /// Sends a test email from the reply address to itself. Any exception turns into false, and
        /// the SMTP client is disposed on every path.
        /// </summary>
        private async Task<bool> SendTestEmail(ProtectorNet.Db.EmailConfiguration record)
        {
            bool testEmailSent = false;
            SmtpClient client = record.GetClient();

            try
            {
                // The subject is formatted with the company name. Disposing the message after
                // sending releases its resources.
                using (var message = new MailMessage(record.ReplyAddress, record.ReplyAddress, string.Format(Emails.TestMessage_Subject, Vendor.CompanyName), Emails.TestMessage_Body))
                    await client.SendMailAsync(message);
                testEmailSent = true;
            }
            catch
            {
                testEmailSent = false;
            }
            finally { client.Dispose(); }

            return testEmailSent;
        }

        /// <summary>
        /// Seeds a new tenant's starting data. It throws if a customer already exists, and Post
        /// turns that into a validation error.
        /// </summary>
        private async Task InitialConfiguration(Customer newCustomer, Administrator newAdmin, string timeZone)
        {
            var db = await GetDb();
            var tenant = await GetTenant();

            // Checks the database again, separately from Post's guard.
            if (await db.Customers.AnyAsync())
                throw new InvalidOperationException("Customer Already Created. Initial Configuration Cannot be Run");

            // Grants database permissions to the system manager service account. A failure is only
            // logged, so setup continues without those permissions.
            try
            {
                                // all new installations must grant SM db user's perms.
                await _databaseOperations.GrantSMUserDatabasePermissions(db.Database.GetDbConnection(), _systemManagerOptions.Username, _webServerOptions.ConnectionString);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to grant " + _systemManagerOptions.Username + " database permissions: " + ex.Message);
            }

            // The same grant for the other service account, again logged and not fatal.
            try
            {
                // all new installations must grant Schlage Server db user's perms.
                await _databaseOperations.GrantSMUserDatabasePermissions(db.Database.GetDbConnection(), _schlageServerOptions.Username, _webServerOptions.ConnectionString);
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Failed to grant " + _schlageServerOptions.Username + " database permissions: "+ex.Message);
            }

            db.Customers.Add(newCustomer);

            // Adds the email configuration here too when Post created one.
            if (newCustomer.EmailConfiguration != null)
                db.EmailConfiguration.Add(newCustomer.EmailConfiguration);

            // Creates the default partition and sets it up from the customer's options.
            // Auto-update is then switched on with a fixed timer value of 15.
            Partition partition = db.Partitions.Add(new Partition(DefaultNames.Partition_Name, null)
            {
                Customer = newCustomer
            }).Entity.SetupConfigurationOptions(newCustomer);
            partition.EnableAutoUpdate = true;
            partition.AutoUpdateTimer = 15;

            // The site description is formatted with the product name, and the site uses the time
            // zone from the request.
            var site = db.Sites.Add(new Site(DefaultNames.Site_Name, string.Format(DefaultNames.Site_Description, Vendor.ProductName), timeZone)
            {
                Customer = newCustomer,
                Partition = partition
            });

            // The default area gets number 0 and belongs to both the new site and the partition.
            var area = db.Areas.Add(new Area
            {
                Name = DefaultNames.Area_Name,
                Description = DefaultNames.Area_Description,
                AreaNumber = 0,
                Site = site.Entity,
                Partition = partition
            });

            // The administrator came from Post and already holds its encrypted password and salt.
            db.Administrators.Add(newAdmin);

            // default security levels
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(0, DefaultNames.SecurityLevel_0, null, DoorTimeZoneMode.None, false) { Customer = newCustomer });
            // Levels 0 through 15 each get a default name. The fifth argument is false for 0, 1, 7
            // and 15 and true for every other level.
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(1, DefaultNames.SecurityLevel_1, null, DoorTimeZoneMode.None, false) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(2, DefaultNames.SecurityLevel_2, null, DoorTimeZoneMode.None, true) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(3, DefaultNames.SecurityLevel_3, null, DoorTimeZoneMode.None, true) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(4, DefaultNames.SecurityLevel_4, null, DoorTimeZoneMode.None, true) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(5, DefaultNames.SecurityLevel_5, null, DoorTimeZoneMode.None, true) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(6, DefaultNames.SecurityLevel_6, null, DoorTimeZoneMode.None, true) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(7, DefaultNames.SecurityLevel_7, null, DoorTimeZoneMode.None, false) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(8, DefaultNames.SecurityLevel_8, null, DoorTimeZoneMode.None, true) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(9, DefaultNames.SecurityLevel_9, null, DoorTimeZoneMode.None, true) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(10, DefaultNames.SecurityLevel_10, null, DoorTimeZoneMode.None, true) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(11, DefaultNames.SecurityLevel_11, null, DoorTimeZoneMode.None, true) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(12, DefaultNames.SecurityLevel_12, null, DoorTimeZoneMode.None, true) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(13, DefaultNames.SecurityLevel_13, null, DoorTimeZoneMode.None, true) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(14, DefaultNames.SecurityLevel_14, null, DoorTimeZoneMode.None, true) { Customer = newCustomer });
            db.SecurityLevels.Add(new ProtectorNet.Db.SecurityLevel(15, DefaultNames.SecurityLevel_15, null, DoorTimeZoneMode.None, false) { Customer = newCustomer });

            // Adds the default dashboard layout and points the customer at dashboard id 1.
            db.DashboardLayouts.Add(DefaultDashboard.GetDefault());
            newCustomer.DefaultDashboardId = 1;

            // enable and activate the tenant
            if (!tenant.Enabled)
            {
                // Only a disabled tenant is changed: it is enabled, activated and saved through
                // the configuration manager, separately from the database save below.
                tenant.Enabled = true;
                tenant.Activated = true;
                await _multiTenantConfigurationManager.Save();
            }

            // All entities added above are written in this single save.
            await db.SaveChangesAsync();

            // add rules
            var result = await _ruleMetadataManager.GetRules(tenant.Id);
            // Two metadata rules are added only when the tenant has none yet, so running this
            // again does not duplicate them.
            if (!result.Any())
            {
                _ruleMetadataManager.AddRule(tenant.Id, new UserImageMetadataRule(_pathLocator, tenant.Id, "-1"));
                _ruleMetadataManager.AddRule(tenant.Id, new AcknowledgeMetadataRule(tenant.Id, "-2"));
            }
            // Rules are loaded first and styles second, both for this tenant.
            await _ruleLoader.LoadRules(tenant.Id, _ruleManager);
            await _ruleLoader.LoadStyles(tenant.Id, _ruleMetadataManager);
        }
    }
}

/*
 * Serves HTTP endpoints that manage the tenants of a multi-tenant server. Each tenant's
 * configuration (name, endpoints, panel MAC addresses, RENBELIX integration IDs) is held by the
 * configuration manager, while its customer, licence and device rows live in a per-tenant database
 * context opened through the database locator. Most actions look up the tenant, open its database,
 * check that the database exists and holds a customer, and only then read or write. Panel
 * ownership is kept in step with the unknown-panel tracker whenever MACs are added, replaced or
 * removed. Converting a single-site install reuses its connection string, moves uploads and backup
 * settings under a new tenant id and replaces the Guid.Empty tenant while the web server service
 * is stopped. Cloud linking and smart-lock syncing go through the HTTP client and the cloud
 * service.
 */
using App.SystemManager.Controllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using ProtectorNet.Backups.Backup;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Licensing;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Native.Abstract;
using ProtectorNet.Native.Abstract.Services;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian;
using ProtectorNet.Obsidian.API.HTTP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lang = App.SystemManager.Lang;

namespace App.SystemManager
{
    /// <summary>
    /// Every action in this controller requires an authenticated caller.
    /// </summary>
    [Authorize]
    public class TenantService : SystemManagerBaseController
    {
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        /// <summary>
        /// Tracks panels that have reported in without a tenant; the add, update, convert, sync and
        /// delete actions associate or release MACs here so a panel is listed as unknown only while
        /// no tenant claims it.
        /// </summary>
        private readonly IUnknownPanelTracker _unknownPanels;
        private readonly BackupSettingsManager _backupSettingsManager;
        private readonly BackupScheduler _backupScheduler;
        private readonly ITenantDatabaseLocator _dbLocator;
        /// <summary>
        /// Used to read a tenant's current licence from its customer row, while _licenseManager
        /// generates challenge keys and applies response keys.
        /// </summary>
        private readonly ILicenseDirector _deployedLicenseDirector;
        private readonly ILicenseManager _licenseManager;
        private readonly ILicenseCalculator _licenseCalculator;
        private readonly IPathLocator _pathLocator;
        private readonly WebServerOptions _webServerOptions;
        private readonly IEngageCloudService _engageCloudService;
        /// <summary>
        /// Decrypts stored smart-lock site passwords with each site's key before the cloud device
        /// query.
        /// </summary>
        private readonly ICredentialConverter _encryptor;
        private readonly ObsidianHTTPClient _httpService;
        private readonly IServiceManager _serviceManager;

        public TenantService(ICredentialConverter encryptor,
            IEngageCloudService engageCloudService,
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ILicenseManager licenseManager,
            ITenantDatabaseLocator dbLocator,
            IUnknownPanelTracker unknownPanels,
            BackupSettingsManager backupSettingsManager,
            BackupScheduler backupScheduler,
            ILicenseDirector deployedLicenseDirector,
            IPathLocator pathLocator,
            WebServerOptions webServerOptions,
            ILicenseCalculator licenseCalculator,
            ObsidianHTTPClient httpService,
            IServiceManager serviceManager)
        {
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _unknownPanels = unknownPanels;
            _backupSettingsManager = backupSettingsManager;
            _backupScheduler = backupScheduler;
            _dbLocator = dbLocator;
            _deployedLicenseDirector = deployedLicenseDirector;
            _licenseManager = licenseManager;
            _pathLocator = pathLocator;
            _webServerOptions = webServerOptions;
            _engageCloudService = engageCloudService;
            _encryptor = encryptor;
            _licenseCalculator = licenseCalculator;
            _httpService = httpService;
            _serviceManager = serviceManager;
        }

        /// <summary>
        /// Returns the configuration of every tenant exactly as the manager holds it, with no
        /// database access.
        /// </summary>
        [HttpGet("/api/tenant")]
        public IEnumerable<TenantConfig> QueryTenants()
        {
            return _multiTenantConfigurationManager.GetAllTenants();
        }

        /// <summary>
        /// Yields null rather than throwing when no tenant has this id, unlike the other
        /// single-tenant actions.
        /// </summary>
        [HttpGet("/api/tenant/{Id}")]
        public async Task<TenantConfig> FindTenant([FromRoute] Guid id)
        {
            return await _multiTenantConfigurationManager.FindTenant(id);
        }

        /// <summary>
        /// Builds a summary of backup schedule, account number, licence expiry and package; when
        /// the database or its customer is missing, only BackupSchedule is filled and the other
        /// fields keep their defaults.
        /// </summary>
        [HttpGet("/api/tenant/{Id}/Info")]
        public async Task<TenantInfo> GetTenantInfo([FromRoute] Guid id)
        {
            var tenant = await _multiTenantConfigurationManager.FindTenant(id);

            if (tenant == null)
                throw new ArgumentException(Lang.SysManager.TenantInvalid);

            // Settings are loaded by tenant id; a null result leaves the schedule text as
            // NotScheduled.
            var backupSettings = _backupSettingsManager.Load(id);

            var backupSchedule = Lang.SysManager.NotScheduled;
            if (backupSettings != null)
            {
                // Only Daily and Weekly produce a schedule string, e.g. Weekly on Monday at 09:00
                // gives "Monday @ 9:00 AM" in an en-US culture; any other interval keeps
                // NotScheduled. Both cases read SelectedTime.Value, so it must be set for these
                // modes.
                switch (backupSettings.BackupInterval)
                {
                    case BackupIntervalMode.Daily:
                        backupSchedule = string.Format(Lang.SysManager.DailySchedule, backupSettings.SelectedTime.Value.Hour, backupSettings.SelectedTime.Value.Minute);
                        break;
                    case BackupIntervalMode.Weekly:
                        backupSchedule = $"{backupSettings.WeeklyDayOfWeek.ToString()} @ {backupSettings.SelectedTime.Value.ToShortTimeString()}";
                        break;
                }
            }


            using (var context = await _dbLocator.LocateDatabase(id))
            {
                if (context.Database.GetService<IRelationalDatabaseCreator>().Exists())
                {
                    // Only the first customer row is used; each tenant database is treated as
                    // holding one customer.
                    Customer customer = await context.Customers.FirstOrDefaultAsync();
                    if (customer != null)
                    {
                        var license = await _deployedLicenseDirector.GetLicense(id, customer, false);

                        return new TenantInfo()
                        {
                            AccountNumber = Convert.ToInt32(customer.AccountNumber),
                            LicenseExpiry = license.ExpiryDate.Value,
                            Package = license.Product.ToString(),
                            BackupSchedule = backupSchedule
                        };
                    }
                }
            }

            return new TenantInfo()
            {
                BackupSchedule = backupSchedule
            };
        }

        /// <summary>
        /// Unlike GetTenantInfo, a missing database or customer is an error here, and the response
        /// also carries the licence status and the smallest package the calculator allows for this
        /// tenant.
        /// </summary>
        [HttpGet("/api/tenant/{Id}/License")]
        public async Task<TenantLicense> GetLicense([FromRoute] Guid id)
        {
            var tenant = await _multiTenantConfigurationManager.FindTenant(id);

            if (tenant == null)
                throw new ArgumentException(Lang.SysManager.TenantInvalid);

            using (var context = await _dbLocator.LocateDatabase(id))
            {
                if (!context.Database.GetService<IRelationalDatabaseCreator>().Exists())
                    throw new ArgumentException(Lang.SysManager.TenantInvalid);

                var customer = context.Customers.FirstOrDefault();
                if (customer == null)
                    throw new ArgumentException(Lang.SysManager.TenantInvalid);

                var license = await _deployedLicenseDirector.GetLicense(tenant.Id, customer, false);
                var min = await _licenseCalculator.GetMinimumPackage(tenant.Id);

                return new TenantLicense()
                {
                    AccountNumber = Convert.ToInt32(customer.AccountNumber),
                    ExpiryDate = license.ExpiryDate.Value,
                    Package = license.Product,
                    Status = license.Status,
                    MinimumPackage = min
                };
            }
        }

        [HttpGet("/api/UnknownPanels")]
        public ActionResult<UnknownPanelConfig> GetUnknownPanels()
        {
            // A panel counts as unknown when its tenant is null or Guid.Empty, so panels still
            // tied to the single-site placeholder id also appear.
            return Ok(new UnknownPanelConfig { Panels = _unknownPanels.Config.Panels.Where(e => e.Tenant == null || e.Tenant == Guid.Empty).ToList() });
        }

        /// <summary>
        /// Creates a tenant in the disabled state; every check runs before anything is stored, so a
        /// rejected request leaves both the configuration and the unknown-panel tracker untouched.
        /// </summary>
        [HttpPost("/api/tenant")]
        public async Task<Guid> AddTenant(AddTenant request)
        {
            // At least one endpoint is required, because requests are routed to tenants by
            // endpoint.
            if (request.EndPoints == null || request.EndPoints.Count == 0)
                throw new ArgumentException(Lang.SysManager.EndpointRequired);

            // The first requested endpoint already owned by any tenant aborts the add, and the
            // message names that owning tenant.
            string duplicateEndpoint = request.EndPoints.FirstOrDefault(e => _multiTenantConfigurationManager.GetTenantConfigByEndpoint(e) != null);
            if (duplicateEndpoint != null)
                throw new ArgumentException(string.Format(Lang.SysManager.EndpointInUse, duplicateEndpoint, _multiTenantConfigurationManager.GetTenantConfigByEndpoint(duplicateEndpoint).Name));

            var newTenant = new MultiTenantConfig
            {
                Id = Guid.NewGuid(),
                Name = request.Name,
                Enabled = false,
                ConnectionString = request.ConnectionString
            };

            // Endpoints are stored in sanitized form, e.g. "North Site-1" becomes "northsite1".
            foreach (var ep in request.EndPoints.ConvertAll(e => Sanitize(e)))
                newTenant.AddEndpoint(ep);

            foreach (var mac in request.PanelMACs)
                newTenant.AddMacAddress(mac);

            foreach (var intgId in request.RENBELIXIntgIds)
                newTenant.AddIntegrationId(intgId);

            // MAC and integration-id clashes are checked on the collections of the new tenant
            // after the Add calls, not on the raw request lists.
            string duplicateMAC = newTenant.AssociatedMacAddresses.FirstOrDefault(e => _multiTenantConfigurationManager.GetTenantConfigByMAC(e) != null);
            if (duplicateMAC != null)
                throw new ArgumentException(string.Format(Lang.SysManager.PanelInUse, duplicateMAC, _multiTenantConfigurationManager.GetTenantConfigByMAC(duplicateMAC).Name));

            string duplicateIntgId = newTenant.RENBELIXIntegrationIds.FirstOrDefault(e => _multiTenantConfigurationManager.GetTenantConfigByRENBELIXIntegrationId(e) != null);
            if (duplicateIntgId != null)
                throw new ArgumentException(string.Format(Lang.SysManager.PanelInUse, duplicateIntgId, _multiTenantConfigurationManager.GetTenantConfigByRENBELIXIntegrationId(duplicateIntgId).Name));

            // Claims the MACs in the tracker before the tenant is saved, so they leave the
            // unknown-panel list.
            _unknownPanels.Associate(newTenant.AssociatedMacAddresses, newTenant.Id);

            await _multiTenantConfigurationManager.AddTenant(newTenant, true);

            return newTenant.Id;
        }

        /// <summary>
        /// Converts a single-site install into the first tenant; it can run only once, while
        /// MultiTenantMode is false.
        /// </summary>
        [HttpPost("/api/tenant/enable")]
        public async Task<Guid> EnableMultiTenant()
        {
            if (_multiTenantConfigurationManager.MultiTenantMode)
                throw new InvalidOperationException(Lang.SysManager.MultiTenantAlreadyEnabled);

            // The new tenant points at the existing single-site connection string, so the current
            // database becomes its database; it is enabled at once and named "Tenant" until a
            // customer name is found.
            TenantConfig tenant = await _multiTenantConfigurationManager.AddTenant(new MultiTenantConfig()
            {
                Name = "Tenant",
                Id = Guid.NewGuid(),
                Enabled = true,
                ConnectionString = _webServerOptions.ConnectionString
            }, false);

            bool stoppedService = false;
            var serviceController = _serviceManager.GetService(ServiceCategory.WebServer);

            // The web server service is stopped only if it is found and running, and the flag
            // makes sure it is restarted only when this method stopped it.
            if (serviceController != null && await serviceController.GetStatus() == ServiceStatus.Running)
            {
                await serviceController.Stop();
                stoppedService = true;
            }

            using (var context = await _dbLocator.LocateDatabase(tenant.Id))
            {
                if (context.Database.GetService<IRelationalDatabaseCreator>().Exists())
                {
                    var customer = await context.Customers.FirstOrDefaultAsync();
                    if (customer != null)
                    {
                        // Name, non-deleted panel MACs and non-deleted RENBELIX integration IDs are
                        // copied from the existing database; without a customer row the tenant
                        // keeps the name "Tenant" and no panels.
                        tenant.Name = customer.Name;
                        tenant.UpdateMacAddresses(await context.Panels.Where(e => e.DeletedOn == null).Select(e => e.PanelMacAddress).ToListAsync());
                        tenant.UpdateIntegrationId(await context.RENBELIXAlarmPanels.Where(e => e.DeletedOn == null).Select(e => e.IntegrationId).ToArrayAsync());
                    }
                }
            }

            // The first endpoint comes from the name, e.g. customer "Acme Corp" gives "acmecorp"
            // and a database without a customer gives "tenant".
            tenant.AddEndpoint(Sanitize(tenant.Name));

            // Panels now owned by the new tenant are released from the unknown-panel tracker.
            foreach (var mac in tenant.AssociatedMacAddresses)
                _unknownPanels.Unassociate(mac);

            // Upload folders of the Guid.Empty placeholder are resolved here, and their files are
            // moved into a subfolder named after the new tenant id.
            string profilePicturePath = _pathLocator.GetUploadPath(Guid.Empty, UploadType.UserProfilePicture);
            string mapPicturePath = _pathLocator.GetUploadPath(Guid.Empty, UploadType.Map);
            string notificationImagesPath = _pathLocator.GetUploadPath(Guid.Empty, UploadType.NotificationImage);
            string notificationSoundsPath = _pathLocator.GetUploadPath(Guid.Empty, UploadType.NotificationSound);

            MigrateFolder(profilePicturePath, tenant.Id.ToString());
            MigrateFolder(mapPicturePath, tenant.Id.ToString());
            MigrateFolder(notificationImagesPath, tenant.Id.ToString());
            // Notification sounds are moved as *.mp3; the other three folders use MigrateFolder's
            // default of *.png.
            MigrateFolder(notificationSoundsPath, tenant.Id.ToString(), @extension: "*.mp3");

            // The single-site backup settings are read by file name, reassigned to the tenant with
            // a file prefix such as "acmecorp_", saved and handed to the scheduler; without such
            // settings no backup is moved.
            var backupSettings = _backupSettingsManager.Load("Backup.settings");
            if (backupSettings != null)
            {
                backupSettings.TenantId = tenant.Id;
                backupSettings.OutputFileName = Sanitize(tenant.Name) + "_";
                _backupSettingsManager.Save(backupSettings);
                _backupScheduler.Migrate(backupSettings);
            }

            // The Guid.Empty entry is removed before the new tenant is saved with the extra data
            // gathered above.
            await _multiTenantConfigurationManager.RemoveTenant(Guid.Empty);
            await _multiTenantConfigurationManager.UpdateTenant(tenant, true);

            // Any failure of the cloud link check or update is discarded, so the conversion still
            // returns and the service is still restarted.
            try
            {
                if (await _httpService.IsLinked())
                {
                    await _httpService.UpdateToMultitenant(tenant.Id);
                }
            }
            catch (Exception)
            {
            }
            
            if (stoppedService)
                await serviceController.Start();

            return tenant.Id;
        }

        /// <summary>
        /// Stores the requested account number on the tenant's customer and returns a licence
        /// challenge key built from it.
        /// </summary>
        [HttpPost("/api/tenant/{Id}/RequestKey")]
        public async Task<GetTenantRequestKeyResponse> GenerateTenantRequestKey([FromRoute] Guid id, GenerateTenantRequestKey request)
        {
            var tenant = await _multiTenantConfigurationManager.FindTenant(id);
            if (tenant == null)
                throw new ArgumentException(Lang.SysManager.TenantInvalid);

            // Every other tenant whose database exists is checked, and the request is refused when
            // any of their licences already carries the requested account number.
            var tenants = _multiTenantConfigurationManager.GetAllTenants();
            foreach (var _tenant in tenants)
            {
                if (_tenant.Id == tenant.Id)
                    continue;
                using (var tenantDb = await _dbLocator.LocateDatabase(_tenant.Id))
                {
                    if (!tenantDb.Database.GetService<IRelationalDatabaseCreator>().Exists())
                        continue;
                    var tenantCustomer = await tenantDb.Customers.FirstOrDefaultAsync();
                    // The customer can be null here when that tenant's database has no customer
                    // row; it is passed on as found.
                    var license = await _deployedLicenseDirector.GetLicense(_tenant.Id, tenantCustomer, true);
                    if (license.AccountNumber == request.AccountNumber)
                        throw new ArgumentException("Account number already in use");                    
                }
            }

            using (var context = await _dbLocator.LocateDatabase(id))
            {
                if (!context.Database.GetService<IRelationalDatabaseCreator>().Exists())
                    throw new ArgumentException(Lang.SysManager.TenantInvalid);

                var customer = await context.Customers.FirstOrDefaultAsync();
                if (customer == null)
                    throw new ArgumentException(Lang.SysManager.TenantInvalid);

                // The number is saved before the key is generated, so the challenge key is built
                // from the customer carrying it and the new number stays stored even if key
                // generation throws.
                customer.AccountNumber = request.AccountNumber.ToString();
                await context.SaveChangesAsync();

                var requestKey = await _licenseManager.GenerateChallengeKey(tenant.Id, customer);
                return new GetTenantRequestKeyResponse()
                {
                    RequestKey = requestKey
                };
            }
        }

        /// <summary>
        /// Applies a response key to the tenant's licence and returns the resulting licence wrapped
        /// in an object with a single license property.
        /// </summary>
        [HttpPost("/api/tenant/{Id}/License")]
        public async Task<object> UpdateTenantLicense([FromRoute] Guid id, UpdateTenantLicense request)
        {
            var tenant = await _multiTenantConfigurationManager.FindTenant(id);
            if (tenant == null)
                throw new ArgumentException(Lang.SysManager.TenantInvalid);

            using (var context = await _dbLocator.LocateDatabase(id))
            {
                if (!context.Database.GetService<IRelationalDatabaseCreator>().Exists())
                    throw new ArgumentException(Lang.SysManager.TenantInvalid);

                var customer = context.Customers.FirstOrDefault();
                if (customer == null)
                    throw new ArgumentException(Lang.SysManager.TenantInvalid);

                var license = await _licenseManager.UpdateLicense(tenant.Id, customer, request.ResponseKey);

                // Persists whatever the licence update changed on the tracked customer row; the
                // licence is returned only after this save.
                await context.SaveChangesAsync();

                return new
                {
                    license = license
                };
            }
        }

        /// <summary>
        /// Links this server to the cloud with a link key, then restarts the web server service if
        /// it was running.
        /// </summary>
        [HttpPost("api/tenant/ServerLink")]
        public async Task<object> LinkServer([FromBody] LinkServerRequest request)
        {
            ServerLinkResponse response= await _httpService.LinkServer(request.LinkKey);

            bool stoppedService = false;
            var serviceController = _serviceManager.GetService(ServiceCategory.WebServer);

            //restart the server service after the link
            if (serviceController != null && await serviceController.GetStatus() == ServiceStatus.Running)
            {
                await serviceController.Stop();
                stoppedService = true;
            }

            // Stop and Start run back to back, so the service is started again only when this call
            // stopped it.
            if (stoppedService)
                await serviceController.Start();

            return new
            {
                data = response
            };
        }

        /// <summary>
        /// Same name as the tenant-creating AddTenant, but a separate cloud route: registers a
        /// local tenant id with the linked cloud and returns the id the cloud reports.
        /// </summary>
        [HttpPost("api/tenant/Tenant")]
        public async Task<object> AddTenant([FromBody] LinkTenantRequest request)
        {
           ServerLinkResponse response= await _httpService.AddTenant(request.TenantId);
           return new
            {
                TenantId = response.Id
            };
        }

        /// <summary>
        /// Returns the ids of the tenants the cloud reports as linked, wrapped in a tenants
        /// property.
        /// </summary>
        [HttpGet("api/tenant/Tenants")]
        public async Task<object> LinkedTenants()
        {
            List<Guid> tenantIds = await _httpService.LinkedTenants();
            return new
            {
                tenants = tenantIds
            };
        }

        /// <summary>
        /// Replaces a tenant's name, enabled flag, connection string, endpoints, panel MACs and
        /// integration IDs with the request's values.
        /// </summary>
        [HttpPut("/api/tenant/{Id}")]
        public async Task<Guid> UpdateTenant([FromRoute] Guid id, [FromBody] UpdateTenant request)
        {
            var tenant = await _multiTenantConfigurationManager.FindTenant(id);
            if (tenant == null)
                throw new ArgumentException(Lang.SysManager.TenantInvalid);

            // The database check runs only when a disabled tenant is being enabled: its database
            // must be reachable and hold at least one customer, so a tenant that is not set up
            // cannot go live.
            if (!tenant.Enabled && request.Enabled)
            {
                using (var context = await _dbLocator.LocateDatabase(id))
                {
                    if (!context.Database.CanConnect() || !context.Customers.Any())
                        throw new ArgumentException(Lang.SysManager.TenantNotSetup);
                }
            }

            // The clash checks run before the tenant object is changed, so a refused request leaves
            // it as it was. A value counts as in use when another tenant owns it.
            string duplicateEndpoint = request.EndPoints.FirstOrDefault(e => _multiTenantConfigurationManager.GetTenantConfigByEndpoint(e) is { } owner && owner != tenant);
            if (duplicateEndpoint != null)
                throw new ArgumentException(string.Format(Lang.SysManager.EndpointInUse, duplicateEndpoint, _multiTenantConfigurationManager.GetTenantConfigByEndpoint(duplicateEndpoint).Name));

            string duplicatePanel = request.PanelMACs.FirstOrDefault(e => _multiTenantConfigurationManager.GetTenantConfigByMAC(e) is { } owner && owner != tenant);
            if (duplicatePanel != null)
                throw new ArgumentException(string.Format(Lang.SysManager.PanelInUse, duplicatePanel, _multiTenantConfigurationManager.GetTenantConfigByMAC(duplicatePanel).Name));

            string duplicateIntgId = request.RENBELIXIntgIds.FirstOrDefault(e => _multiTenantConfigurationManager.GetTenantConfigByRENBELIXIntegrationId(e) is { } owner && owner != tenant);
            if (duplicateIntgId != null)
                throw new ArgumentException(string.Format(Lang.SysManager.PanelInUse, duplicateIntgId, _multiTenantConfigurationManager.GetTenantConfigByRENBELIXIntegrationId(duplicateIntgId).Name));

            tenant.Name = request.Name;
            tenant.Enabled = request.Enabled;
            tenant.ConnectionString = request.ConnectionString;
            tenant.UpdateEndpoints(request.EndPoints.ConvertAll(e => Sanitize(e)));

            var removedMacs = tenant.AssociatedMacAddresses.Where(e => !request.PanelMACs.Contains(e));
            tenant.UpdateMacAddresses(request.PanelMACs);

            tenant.UpdateIntegrationId(request.RENBELIXIntgIds);

            // Requested MACs are claimed for this tenant in the tracker, and the removedMacs
            // sequence is enumerated only here, after the update calls above.
            _unknownPanels.Associate(request.PanelMACs, tenant.Id);

            foreach (var panel in removedMacs)
                _unknownPanels.Unassociate(panel);

            await _multiTenantConfigurationManager.UpdateTenant(tenant, true);

            return tenant.Id;
        }

        /// <summary>
        /// Refreshes the stored smart-lock devices of every non-deleted site in the tenant's
        /// database from the cloud, and answers with an OK status and a message on both success and
        /// failure.
        /// </summary>
        [HttpPut("/api/TenantService/EngageCloudService/SyncEngageDevices/{id}")]
        public async Task<IActionResult> UpdateEngageDevices([FromRoute] Guid id)
        {
            var tenant = await _multiTenantConfigurationManager.FindTenant(id);
            if (tenant == null)
                throw new ArgumentException(Lang.SysManager.TenantInvalid);
            // The context is opened directly rather than in a using block and is disposed in the
            // finally block.
            MainDatabaseContext db = await _dbLocator.LocateDatabase(tenant.Id);

            try
            {
                var records = await db.SchlageEngageSites.Where(a => a.DeletedOn == null)
                    .Include(e => e.Devices)
                    .ToListAsync();

                foreach (var record in records)
                {
                    if (record == null)
                        return Ok("Site Doesnt Currently Exist");

                    string password = _encryptor.DecryptPassword(record.Password, record.SiteKey);
                    string buf = record.Email + ":" + password;
                    string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

                    try
                    {
                        var result = await _engageCloudService.GetEngageDevices(record.SerialNumber, auth);

                        // The site's device list is copied and cleared, then rebuilt only from
                        // devices the cloud returns, so a stored device that the cloud no longer
                        // lists is not re-added.
                        var oldList = record.Devices.GetRange(0, record.Devices.Count);
                        record.Devices.Clear();


                        foreach (var item in result)
                        {
                            // check if it exists already

                            var devRecord = oldList.Where(e => e.DeviceReference == item.DeviceReference).FirstOrDefault();

                            if (devRecord == null) // new device (gateways are also added as panels)
                            {
                                var newDevice = new SchlageDevice();
                                newDevice.Name = item.FriendlyName;
                                newDevice.DeviceReference = item.DeviceReference;
                                newDevice.DeviceType = item.DeviceType;
                                newDevice.SerialNumberShort = item.SerialNumberShort;
                                newDevice.SerialNumberLong = item.SerialNumberLong;
                                newDevice.SiteReference = record.SerialNumber;
                                newDevice.GatewaySerialNumber = "";
                                newDevice.GatewayName = "";
                                newDevice.Timestamp = item.TimeStamp;
                                newDevice.LinkId = "";
                                // Every new device gets the same door time-zone id, and gateway
                                // and link fields start as empty strings.
                                newDevice.DoorTimeZoneId = 3;
                                record.Devices.Add(newDevice);

                                // A new gateway also becomes a hardware panel, tied to customer 1,
                                // the site row with id 1 and the partition of the smart-lock site
                                // record.
                                if (newDevice.IsGateway)
                                {
                                    var customer = await db.Customers.Where(a => a.Id == 1).FirstOrDefaultAsync();
                                    var partition = await db.Partitions.Where(a => a.DeletedOn == null).Where(a => a.Id == record.PartitionId).FirstOrDefaultAsync();
                                    var site = await db.Sites.Include("Partition").Where(a => a.DeletedOn == null).Where(a => a.Id == 1).FirstOrDefaultAsync();

                                    // create hardware panel
                                    var newGateway = new SchlageGateway
                                    {
                                        Name = item.FriendlyName,
                                        DeviceReference = item.DeviceReference,
                                        SerialNumberShort = item.SerialNumberShort,
                                        SerialNumberLong = item.SerialNumberLong,
                                        SiteReference = record.SerialNumber,
                                        EngageTimestamp = item.TimeStamp,
                                        PanelMacAddress = item.SerialNumberShort,
                                        Customer = customer,
                                        CustomerId = customer.Id,
                                        PanelModel = "Engage-Gateway",
                                        Partition = partition,
                                        Site = site,
                                        TamperSensorEnabled = false
                                    };

                                    var panel = newGateway;
                                    db.Panels.Add(panel);
                                    _unknownPanels.Remove(newGateway.SerialNumberShort.ToUpper()); // remove from unknown panels
                                }

                            }
                            else // exists already
                            {
                                // An existing device keeps its row and settings; only its cloud
                                // timestamp is refreshed before it is re-added.
                                devRecord.Timestamp = item.TimeStamp;
                                record.Devices.Add(devRecord);
                            }
                        }

                        // Changes are saved once per site, so sites processed before a failure
                        // keep their saved devices.
                        int changeCount = await db.SaveChangesAsync();
                    }
                    catch (Exception e)
                    {
                        // A failure on any site ends the sync with the exception message, and
                        // later sites are not processed.
                        return Ok(e.Message);
                    }
                }
                return Ok("Successfully Updated Devices Database");
            }
            finally
            {
                db?.Dispose();
            }
        }

        /// <summary>
        /// Removes the tenant's configuration, then passes the tenant id, rather than a MAC as
        /// elsewhere, to the tracker's Unassociate.
        /// </summary>
        [HttpDelete("/api/tenant/{Id}")]
        public async Task<Guid> DeleteTenant([FromRoute] Guid id)
        {
            var tenant = await _multiTenantConfigurationManager.FindTenant(id);
            if (tenant == null)
                throw new ArgumentException(Lang.SysManager.TenantInvalid);

            await _multiTenantConfigurationManager.RemoveTenant(id, true);
            _unknownPanels.Unassociate(id);

            return id;
        }

        /// <summary>
        /// Moves files matching the pattern from the top level of path into path/tenantId, creating
        /// that folder if needed; subfolders are not searched, and File.Move throws when a file of
        /// the same name is already in the target folder.
        /// </summary>
        private void MigrateFolder(string path, string tenantId, string @extension = "*.png")
        {
            var tenantPath = System.IO.Path.Combine(path, tenantId);
            System.IO.Directory.CreateDirectory(tenantPath);

            foreach (var file in System.IO.Directory.EnumerateFiles(path, @extension))
                System.IO.File.Move(file, System.IO.Path.Combine(tenantPath, System.IO.Path.GetFileName(file)));
        }

        /// <summary>
        /// Removes every character that is not a word character (letter, digit or underscore), then
        /// lower-cases the result, e.g. "Main Office #2" gives "mainoffice2"; a name made only of
        /// symbols becomes an empty string.
        /// </summary>
        private static string Sanitize(string input)
        {
            return Regex.Replace(input, "[^\\w]", "").ToLower();
        }
    }
}

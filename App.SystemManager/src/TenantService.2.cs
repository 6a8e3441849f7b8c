/*
 * Exposes HTTP endpoints for managing tenants: listing and finding tenant configurations,
 * reporting license and backup details, adding, updating and deleting tenants, and turning a
 * single-tenant setup into multi-tenant mode. Most actions first look the tenant up through the
 * configuration manager and throw ArgumentException when it is absent. They then open that
 * tenant's database through the database locator inside a using block. Endpoint, panel MAC and
 * RENBELIX integration id ownership is checked against other tenants before any change, and the
 * unknown-panel tracker is kept in step as MACs are assigned to or released from tenants. A
 * device-sync action pulls each site's devices from the cloud device service, rewrites the stored
 * device list and adds gateway panels for new gateway devices.
 */
using App.SystemManager.Controllers;
using App.SystemManager.Lang;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;

using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace App.SystemManager;

/// <summary>
/// Every action in this controller needs an authenticated caller because of the Authorize attribute
/// on the class.
/// </summary>
[Authorize]
public class TenantService : SystemManagerBaseController
{
    private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
    /// <summary>
    /// Tracks panels not bound to a tenant; actions here associate MACs with a tenant id,
    /// unassociate them on release, or remove a panel once it is stored as a gateway record.
    /// </summary>
    private readonly IUnknownPanelTracker _unknownPanels;
    private readonly BackupSettingsManager _backupSettingsManager;
    private readonly BackupScheduler _backupScheduler;
    /// <summary>
    /// Opens the database context for a tenant id; each caller disposes the context it gets.
    /// </summary>
    private readonly ITenantDatabaseLocator _dbLocator;
    /// <summary>
    /// Reads a tenant's current license for the info and license reports, while _licenseManager
    /// creates challenge keys and applies response keys.
    /// </summary>
    private readonly ILicenseDirector _deployedLicenseDirector;
    private readonly ILicenseManager _licenseManager;
    private readonly ILicenseCalculator _licenseCalculator;

    private readonly IPathLocator _pathLocator;
    private readonly WebServerOptions _webServerOptions;
    private readonly IEngageCloudService _engageCloudService;

    /// <summary>
    /// Decrypts stored site passwords, using the site key, before calls to the cloud device
    /// service.
    /// </summary>
    private readonly ICredentialConverter _encryptor;

    /// <summary>
    /// Each injected service is only stored in a field; nothing is validated or called here.
    /// </summary>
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
        ILicenseCalculator licenseCalculator)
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

    }

    [HttpGet("/api/tenant")]
    public IEnumerable<TenantConfig> QueryTenants()
    {
        return _multiTenantConfigurationManager.GetAllTenants();
    }

    /// <summary>
    /// Returns whatever the configuration manager finds for the id; unlike the other lookups, no
    /// error is thrown here for an unknown id.
    /// </summary>
    [HttpGet("/api/tenant/{Id}")]
    public async Task<TenantConfig> FindTenant([FromRoute] Guid id)
    {
        return await _multiTenantConfigurationManager.FindTenant(id);
    }

    [HttpGet("/api/tenant/{Id}/Info")]
    public async Task<TenantInfo> GetTenantInfo([FromRoute] Guid id)
    {
        // Confirms the id names a configured tenant before backup settings or the database are
        // touched.
        var tenant = await _multiTenantConfigurationManager.FindTenant(id);
        if (tenant == null)
            throw new ArgumentException(SysManager.TenantInvalid);

        var backupSettings = _backupSettingsManager.Load(id);
        // Stays at the not-scheduled text when no settings exist or the interval is neither Daily
        // nor Weekly.
        var backupSchedule = SysManager.NotScheduled;
        if (backupSettings != null)
        {
            switch (backupSettings.BackupInterval)
            {
                case BackupIntervalMode.Daily:
                    // Daily shows only the time, formatted with the current culture's short time
                    // pattern; SelectedTime is asserted non-null, so Daily settings without a time
                    // throw.
                    backupSchedule = string.Format(SysManager.DailySchedule
                        , backupSettings.SelectedTime!.Value.ToShortTimeString());
                    break;
                case BackupIntervalMode.Weekly:
                    // Weekly prefixes the day name, e.g. Monday at nine in the morning gives
                    // "Monday @ 9:00 AM" under an en-US culture.
                    backupSchedule = $"{backupSettings.WeeklyDayOfWeek} @ {backupSettings.SelectedTime!.Value.ToShortTimeString()}";
                    break;
            }
        }

        using (var context = await _dbLocator.LocateDatabase(id))
        {
            // A configured tenant whose database does not exist yet falls through to the
            // schedule-only result instead of throwing.
            if (context.Database.GetService<IRelationalDatabaseCreator>().Exists())
            {
                // Only the first customer row is read; the account number and the license lookup
                // both come from it.
                var customer = await context.Customers.FirstOrDefaultAsync();
                if (customer != null)
                {
                    var license = await _deployedLicenseDirector.GetLicense(id, customer);
                    // Convert.ToInt32 returns 0 for a null account number and throws
                    // FormatException for non-numeric text.
                    return new TenantInfo
                    {
                        AccountNumber = Convert.ToInt32(customer.AccountNumber),
                        LicenseExpiry = license.ExpiryDate!.Value,
                        Package = license.Product.ToString(),
                        BackupSchedule = backupSchedule
                    };
                }
            }
        }

        // Reached when the database is missing or has no customer, so AccountNumber, LicenseExpiry
        // and Package keep their defaults.
        return new TenantInfo
        {
            BackupSchedule = backupSchedule
        };
    }

    [HttpGet("/api/tenant/{Id}/License")]
    public async Task<TenantLicense> GetLicense([FromRoute] Guid id)
    {
        var tenant = await _multiTenantConfigurationManager.FindTenant(id);
        if (tenant == null)
            throw new ArgumentException(SysManager.TenantInvalid);

        using (var context = await _dbLocator.LocateDatabase(id))
        {
            // Unlike GetTenantInfo, a missing database or customer is an error here, reported with
            // the same invalid-tenant message as an unknown id.
            if (!context.Database.GetService<IRelationalDatabaseCreator>().Exists())
                throw new ArgumentException(SysManager.TenantInvalid);

            var customer = context.Customers.FirstOrDefault();
            if (customer == null)
                throw new ArgumentException(SysManager.TenantInvalid);

            var license = await _deployedLicenseDirector.GetLicense(tenant.Id, customer);
            // The minimum package is computed from the tenant id alone and returned beside the
            // current package so a caller can compare them.
            var min = await _licenseCalculator.GetMinimumPackage(tenant.Id);

            return new TenantLicense
            {
                AccountNumber = Convert.ToInt32(customer.AccountNumber),
                ExpiryDate = license.ExpiryDate!.Value,
                Package = license.Product,
                Status = license.Status,
                MinimumPackage = min
            };
        }
    }


    [HttpGet("/api/UnknownPanels")]
    public ActionResult<UnknownPanelConfig> GetUnknownPanels()
    {
        // Only panels whose tenant is null or Guid.Empty are listed; panels tied to a tenant are
        // filtered out.
        return Ok(new UnknownPanelConfig
        {
            Panels = _unknownPanels.Config.Panels.Where(e => e.Tenant == null || e.Tenant == Guid.Empty).ToList()
        });
    }



    [HttpPost("/api/tenant")]
    public async Task<Guid> AddTenant(AddTenant request)
    {
        if (request.EndPoints == null || request.EndPoints.Count == 0)
            throw new ArgumentException(SysManager.EndpointRequired);

        // Each endpoint is looked up as sent, before sanitizing, and the first one already owned
        // by any tenant is named in the error.
        var duplicateEndpoint = request.EndPoints
            .FirstOrDefault(e => _multiTenantConfigurationManager.GetTenantConfigByEndpoint(e) != null);

        if (duplicateEndpoint != null)
            throw new ArgumentException(string.Format(SysManager.EndpointInUse, duplicateEndpoint));

        // New tenants start disabled; UpdateTenant refuses to enable them until their database
        // accepts a connection and holds a customer.
        var newTenant = new MultiTenantConfig
        {
            Id = Guid.NewGuid(),
            Name = request.Name,
            Enabled = false,
            ConnectionString = request.ConnectionString
        };

        // Endpoints are stored sanitized, e.g. "North Site-2" becomes "northsite2".
        foreach (var ep in request.EndPoints.ConvertAll(e => Sanitize(e)))
            newTenant.AddEndpoint(ep);

        foreach (var mac in request.PanelMACs)
            newTenant.AddMacAddress(mac);

        foreach (var intgId in request.RENBELIXIntgIds)
            newTenant.AddIntegrationId(intgId);


        // MAC and integration id checks run on the values the new config stored after
        // AddMacAddress and AddIntegrationId, so they test what would be saved.
        var duplicateMAC = newTenant.AssociatedMacAddresses
            .FirstOrDefault(e => _multiTenantConfigurationManager.GetTenantConfigByMAC(e) != null);

        if (duplicateMAC != null)
            throw new ArgumentException(string.Format(SysManager.PanelInUse, duplicateMAC));

        var duplicateIntgId = newTenant.RENBELIXIntegrationIds
            .FirstOrDefault(e => _multiTenantConfigurationManager.GetTenantConfigByRENBELIXIntegrationId(e) != null);

        if (duplicateIntgId != null)
            throw new ArgumentException(string.Format(SysManager.PanelInUse, duplicateIntgId));

        // The MACs are bound to the new id in the unknown-panel tracker only after all duplicate
        // checks have passed.
        _unknownPanels.Associate(newTenant.AssociatedMacAddresses, newTenant.Id);
        await _multiTenantConfigurationManager.AddTenant(newTenant, true);

        return newTenant.Id;
    }

    [HttpPost("/api/tenant/enable")]
    public async Task<Guid> EnableMultiTenant()
    {
        // Runs once; a second call throws while multi-tenant mode is on.
        if (_multiTenantConfigurationManager.MultiTenantMode)
            throw new InvalidOperationException(SysManager.MultiTenantAlreadyEnabled);

        // The first tenant reuses the web server's connection string, so it points at the existing
        // database.
        var tenant = await _multiTenantConfigurationManager.AddTenant(new MultiTenantConfig
        {
            Name = "Tenant",
            Id = Guid.NewGuid(),
            Enabled = true,
            ConnectionString = _webServerOptions.ConnectionString
        }, false);

        var stoppedService = false;
        // The web server Windows service is stopped, and waited on until fully stopped, while data
        // and upload files are moved; it is restarted at the end only if this call stopped it.
        var serviceController =
            ServiceController.GetServices().FirstOrDefault(e => e.ServiceName == "ProtectorWebServer");
        if (serviceController != null && serviceController.Status == ServiceControllerStatus.Running)
        {
            serviceController.Stop();
            serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
            stoppedService = true;
        }

        using (var context = await _dbLocator.LocateDatabase(tenant.Id))
        {
            // With an existing database and customer, the tenant takes the customer's name and the
            // MACs and integration ids of non-deleted panels; otherwise it keeps the name "Tenant"
            // and no panels.
            if (context.Database.GetService<IRelationalDatabaseCreator>().Exists())
            {
                var customer = await context.Customers.FirstOrDefaultAsync();
                if (customer != null)
                {
                    tenant.Name = customer.Name;
                    // Only panels and RENBELIX panels that are not soft-deleted are carried over to the
                    // tenant.
                    tenant.UpdateMacAddresses(await context.Panels.Where(e => e.DeletedOn == null)
                        .Select(e => e.PanelMacAddress).ToListAsync());
                    tenant.UpdateIntegrationId(await context.RENBELIXAlarmPanels.Where(e => e.DeletedOn == null)
                        .Select(e => e.IntegrationId)
                        .ToArrayAsync());
                }
            }
        }

        // The sanitized tenant name becomes its endpoint, e.g. a customer named "Main Office"
        // gives "mainoffice".
        tenant.AddEndpoint(Sanitize(tenant.Name));

        // Panels now owned by the tenant are dropped from the unknown-panel tracker.
        foreach (var mac in tenant.AssociatedMacAddresses)
            _unknownPanels.Unassociate(mac);

        // The upload folders returned for Guid.Empty are the sources; matching files in each are
        // moved into a subfolder named by the new tenant id.
        var profilePicturePath = _pathLocator.GetUploadPath(Guid.Empty, UploadType.UserProfilePicture);
        var mapPicturePath = _pathLocator.GetUploadPath(Guid.Empty, UploadType.Map);
        var notificationImagesPath = _pathLocator.GetUploadPath(Guid.Empty, UploadType.NotificationImage);
        var notificationSoundsPath = _pathLocator.GetUploadPath(Guid.Empty, UploadType.NotificationSound);


        MigrateFolder(profilePicturePath, tenant.Id.ToString());
        MigrateFolder(mapPicturePath, tenant.Id.ToString());

        MigrateFolder(notificationImagesPath, tenant.Id.ToString());
        // Notification sounds use the mp3 pattern; the other three folders take the default png
        // pattern.
        MigrateFolder(notificationSoundsPath, tenant.Id.ToString(), "*.mp3");

        // The settings loaded from "Backup.settings" get the new tenant id and a file prefix of
        // the sanitized name plus an underscore, then are saved and passed to the scheduler to
        // migrate.
        var backupSettings = _backupSettingsManager.Load("Backup.settings", false);
        if (backupSettings != null)
        {
            backupSettings.TenantId = tenant.Id;
            backupSettings.OutputFileName = Sanitize(tenant.Name) + "_";

            _backupSettingsManager.Save(backupSettings);
            _backupScheduler.Migrate(backupSettings);
        }

        // The entry keyed by Guid.Empty is removed first, then UpdateTenant persists the name,
        // endpoint and panel lists set after AddTenant ran.
        await _multiTenantConfigurationManager.RemoveTenant(Guid.Empty, false);

        await _multiTenantConfigurationManager.UpdateTenant(tenant);

        // serviceController is non-null whenever stoppedService is true, which the null-forgiving
        // operator relies on.
        if (stoppedService)
            serviceController!.Start();

        return tenant.Id;

    }

    [HttpPost("/api/tenant/{Id}/RequestKey")]
    public async Task<GetTenantRequestKeyResponse> GenerateTenantRequestKey([FromRoute] Guid id, GenerateTenantRequestKey request)
    {
        var tenant = await _multiTenantConfigurationManager.FindTenant(id);
        if (tenant == null)
            throw new ArgumentException(SysManager.TenantInvalid);

        using (var context = await _dbLocator.LocateDatabase(id))
        {
            if (!context.Database.GetService<IRelationalDatabaseCreator>().Exists())
                throw new ArgumentException(SysManager.TenantInvalid);

            var customer = await context.Customers.FirstOrDefaultAsync();
            if (customer == null)
                throw new ArgumentException(SysManager.TenantInvalid);

            // The request's account number is written and saved before the challenge key is
            // generated, so the stored record and the key use the same number.
            customer.AccountNumber = request.AccountNumber.ToString();
            await context.SaveChangesAsync();

            var requestKey = await _licenseManager.GenerateChallengeKey(tenant.Id, customer);


            return new GetTenantRequestKeyResponse
            {
                RequestKey = requestKey
            };
        }
    }

    [HttpPost("/api/tenant/{Id}/License")]
    public async Task<object> UpdateTenantLicense([FromRoute] Guid id, UpdateTenantLicense request)
    {
        var tenant = await _multiTenantConfigurationManager.FindTenant(id);
        if (tenant == null)
            throw new ArgumentException(SysManager.TenantInvalid);

        using (var context = await _dbLocator.LocateDatabase(id))
        {
            if (!context.Database.GetService<IRelationalDatabaseCreator>().Exists())
                throw new ArgumentException(SysManager.TenantInvalid);

            var customer = context.Customers.FirstOrDefault();
            if (customer == null)
                throw new ArgumentException(SysManager.TenantInvalid);

            // The response key is applied through the license manager; saving afterwards persists
            // whatever changes this context is tracking, and the result is wrapped in an object
            // with a License property.
            var license = await _licenseManager.UpdateLicense(tenant.Id, customer, request.ResponseKey);
            await context.SaveChangesAsync();

            return new
            {
                License = license
            };
        }
    }

    [HttpPut("/api/tenant/{Id}")]
    public async Task<Guid> UpdateTenant([FromRoute] Guid id, [FromBody] UpdateTenant request)
    {
        var tenant = await _multiTenantConfigurationManager.FindTenant(id);
        if (tenant == null)
            throw new ArgumentException(SysManager.TenantInvalid);

        // The database check runs only when a disabled tenant is being enabled: it must accept a
        // connection and hold at least one customer; other updates skip it.
        if (!tenant.Enabled && request.Enabled)
        {
            using (var context = await _dbLocator.LocateDatabase(id))
            {
                if (!context.Database.CanConnect() || !context.Customers.Any())
                    throw new ArgumentException(SysManager.TenantNotSetup);
            }
        }

        // Duplicate checks ignore matches owned by this same tenant, so resubmitting its own
        // endpoints, MACs or integration ids passes, while a match owned by another tenant fails;
        // endpoints are checked as sent, before sanitizing.
        var duplicateEndpoint = request.EndPoints
            .FirstOrDefault(e => _multiTenantConfigurationManager.GetTenantConfigByEndpoint(e) is { } owner && owner != tenant);

        if (duplicateEndpoint != null)
            throw new ArgumentException(string.Format(SysManager.EndpointInUse, duplicateEndpoint));


        var duplicatePanel = request.PanelMACs
            .FirstOrDefault(e => _multiTenantConfigurationManager.GetTenantConfigByMAC(e) is { } owner && owner != tenant);

        if (duplicatePanel != null)
            throw new ArgumentException(string.Format(SysManager.PanelInUse, duplicatePanel));

        var duplicateIntgId = request.RENBELIXIntgIds
            .FirstOrDefault(e => _multiTenantConfigurationManager.GetTenantConfigByRENBELIXIntegrationId(e) is { } owner && owner != tenant);

        if (duplicateIntgId != null)
            throw new ArgumentException(string.Format(SysManager.PanelInUse, duplicateIntgId));

        tenant.Name = request.Name;
        tenant.Enabled = request.Enabled;
        tenant.ConnectionString = request.ConnectionString;
        tenant.UpdateEndpoints(request.EndPoints.ConvertAll(e => Sanitize(e)));

        // Removed MACs must be found before UpdateMacAddresses replaces the list. Example: old A
        // and B with request B and C gives removed A; B and C are then associated and A
        // unassociated.
        var removedMacs = tenant.AssociatedMacAddresses
            .Where(e => !request.PanelMACs.Contains(e)).ToList();

        tenant.UpdateMacAddresses(request.PanelMACs);

        tenant.UpdateIntegrationId(request.RENBELIXIntgIds);

        // Associate runs for every requested MAC, including ones the tenant already had.
        _unknownPanels.Associate(request.PanelMACs, tenant.Id);

        foreach (var panel in removedMacs)
            _unknownPanels.Unassociate(panel);


        await _multiTenantConfigurationManager.UpdateTenant(tenant);

        return tenant.Id;
    }

    [HttpPut("/api/TenantService/EngageCloudService/SyncEngageDevices/{id}")]
    public async Task<IActionResult> UpdateEngageDevices([FromRoute] Guid id)
    {
        var tenant = await _multiTenantConfigurationManager.FindTenant(id);
        if (tenant == null)
            throw new ArgumentException(SysManager.TenantInvalid);
        // The context stays open for the whole loop and is disposed when the method returns.
        using var db = await _dbLocator.LocateDatabase(tenant.Id);
        // Only non-deleted sites are synced, with their device lists loaded so they can be
        // rebuilt.
        var records = await db.SchlageEngageSites.Where(a => a.DeletedOn == null).Include(e => e.Devices)
            .ToListAsync();

        foreach (var record in records)
        {
            if (record == null)
                return Ok("Site Doesnt Currently Exist");
            var password = _encryptor.DecryptPassword(record.Password, record.SiteKey);
            var buf = record.Email + ":" + password;
            var auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));


            try
            {
                // Any exception from the fetch or the save ends the sync with a 200 result
                // carrying its message; sites saved in earlier iterations keep their changes and
                // later sites are not processed.
                var result = await _engageCloudService.GetEngageDevices(record.SerialNumber, auth);

                //delete old device records
                var oldList = record.Devices.GetRange(0, record.Devices.Count);
                // The old devices are copied before the list is cleared so each returned device
                // can be matched by DeviceReference; stored devices the service no longer returns
                // are left out of the rebuilt list.
                record.Devices.Clear();

                foreach (var item in result)
                {
                    //see if device already exists
                    var devRecord = oldList.Where(e => e.DeviceReference == item.DeviceReference).FirstOrDefault();

                    //create new device record
                    if (devRecord == null)
                    {
                        // Devices not seen before are built from the service data, with the site's
                        // serial number as SiteReference and empty gateway and link fields.
                        var temp = new SchlageDevice();
                        temp.Name = item.FriendlyName;
                        temp.DeviceReference = item.DeviceReference;
                        temp.DeviceType = item.DeviceType;
                        temp.SerialNumberShort = item.SerialNumberShort;
                        temp.SerialNumberLong = item.SerialNumberLong;
                        temp.SiteReference = record.SerialNumber;
                        temp.GatewaySerialNumber = "";
                        temp.GatewayName = "";
                        temp.Timestamp = item.TimeStamp;
                        temp.LinkId = "";
                        temp.DoorTimeZoneId = 3;
                        record.Devices.Add(temp);

                        // A device of type "gwe" also gets a gateway panel record tied to the
                        // customer and site with id 1 and to the site record's partition; its
                        // short serial doubles as the panel MAC.
                        if (temp.DeviceType == "gwe")
                        {
                            //add a new gateway in the hardware panels list
                            var customer = await db.Customers.Where(a => a.Id == 1).FirstOrDefaultAsync();
                            var partition = await db.Partitions.Where(a => a.DeletedOn == null)
                                .Where(a => a.Id == record.PartitionId)
                                .FirstOrDefaultAsync();
                            var site = await db.Sites.Include("Partition").Where(a => a.DeletedOn == null)
                                .Where(a => a.Id == 1).FirstOrDefaultAsync();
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
                            db.Panels.Add(newGateway);
                            // The upper-cased short serial is removed from the unknown-panel
                            // tracker, since it now belongs to a stored panel.
                            _unknownPanels.Remove(newGateway.SerialNumberShort.ToUpper());
                        }
                    }
                    else
                    {
                        // Known devices keep their existing row and only take the new timestamp
                        // before being re-added.
                        devRecord.Timestamp = item.TimeStamp;
                        record.Devices.Add(devRecord);
                    }

                }

                // Changes are saved once per site, after its device list and any gateway panels
                // have been rebuilt.
                var changeCount = await db.SaveChangesAsync();
            }
            catch (Exception e)
            {
                return Ok(e.Message);
            }
        }

        // Reached after every site synced, or at once when no site exists.
        return Ok("Successfully Updated Devices Database");
    }

    [HttpDelete("/api/tenant/{Id}")]
    public async Task<Guid> DeleteTenant([FromRoute] Guid id)
    {
        var tenant = await _multiTenantConfigurationManager.FindTenant(id);
        if (tenant == null)
            throw new ArgumentException(SysManager.TenantInvalid);

        // The tenant's configuration is removed first, then the unknown-panel tracker's
        // Unassociate overload taking a tenant id is called with the same id.
        await _multiTenantConfigurationManager.RemoveTenant(id);
        _unknownPanels.Unassociate(id);

        return id;
    }




    /// <summary>
    /// Only the top level of path is searched, so files already inside tenant subfolders are not
    /// moved again; File.Move throws if the tenant folder already holds a file of the same name.
    /// </summary>
    private void MigrateFolder(string path, string tenantId, string extension = "*.png")
    {
        var imagePath = Path.Combine(path, tenantId);
        Directory.CreateDirectory(imagePath);

        foreach (var file in Directory.EnumerateFiles(path, extension))
        {
            File.Move(file, Path.Combine(imagePath, Path.GetFileName(file)));
        }
    }

    /// <summary>
    /// Strips every non-word character (word characters are letters, digits and underscore) and
    /// lower-cases the rest, e.g. "Main_Office 2!" gives "main_office2"; a null input throws.
    /// </summary>
    private static string Sanitize(string input)
    {
        return Regex.Replace(input, @"[^\w]", "").ToLower();
    }
}

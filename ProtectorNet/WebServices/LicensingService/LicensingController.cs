/*
 * Exposes the licensing HTTP endpoints for the signed-in tenant: reading the license and a usage
 * summary, applying main, camera and add-on keys, and generating request keys. Each call opens the
 * tenant database, reads the session, loads its customer and delegates license work to the
 * director, manager and calculator services. Applying a main license key first hands the key to
 * the manager, then compares current door, elevator, LDAP, IO, monitored-door and partition usage
 * with the new limits, and saves only when every check passes. Generating a main request key first
 * scans every other tenant so that an account number is used only once.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Licensing.Cameras;
using ProtectorNet.MultiTenant.Database;
using static ProtectorNet.ServiceExtensionHelpers;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.LicensingService;

/// <summary>
/// A request is accepted when it authenticates under any one of the three listed schemes.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class LicensingController : SydeRo
{
    /// <summary>
    /// Supplies the license for a tenant and customer; used both for the caller's tenant and,
    /// during key generation, for every other tenant.
    /// </summary>
    private readonly ILicenseDirector _licenseDirector;
    /// <summary>
    /// Applies keys and generates request keys; CanUpdateLicense gates both key-generation
    /// endpoints.
    /// </summary>
    private readonly ILicenseManager _licenseManager;
    /// <summary>
    /// Reports current usage counts, in-use features and the minimum package the tenant needs.
    /// </summary>
    private readonly ILicenseCalculator _licenseCalculator;
    /// <summary>
    /// Used only to refresh the license-expired health issue after a main license is applied.
    /// </summary>
    private readonly ProtectorNet.Health.Abstract.IHealthTracker _healthTracker;

    /// <summary>
    /// The shared services go to the base class; only the licensing and health services are kept
    /// here.
    /// </summary>
    public LicensingController(
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ITenantDatabaseLocator dbLocator,
        ILinkingManager linkingManager,
        ILicenseDirector licenseDirector,
        ILicenseManager licenseManager,
        ProtectorNet.AdminActivity.IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache,
        ILicenseCalculator licenseCalculator,
        ProtectorNet.Health.Abstract.IHealthTracker healthTracker)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _licenseDirector = licenseDirector;
        _licenseManager = licenseManager;
        _licenseCalculator = licenseCalculator;
        _healthTracker = healthTracker;
    }

    [HttpGet("/api/Licensing")]
    [IgnoreLicenseRequestFilter]
    [SwaggerNotDocumented]
    public async Task<ActionResult<GetStatusResponse>> Get()
    {
        using var db = await GetDb();

        var session = await GetAdminSession();
        // FirstAsync throws when no customer matches the session, so the endpoint fails instead of
        // passing null on.
        var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstAsync();
        var status = await _licenseDirector.GetLicense(session.TenantId, customer, false);
        return new OkObjectResult(new GetStatusResponse() { Status = status });
    }

    [HttpGet("/api/licensing/details")]
    [RequiresAccessToAnyPartition(Permissions.Manage_Licensing)]
    public async Task<ActionResult<GetLicenseDetailsResponse>> GetLicensingDetails()
    {
        using var db = await GetDb();

        var session = await GetAdminSession();
        // Unlike the other endpoints, this uses SingleOrDefaultAsync, so a missing customer is
        // passed on as null.
        var customer = await db.Customers.SingleOrDefaultAsync(e => e.Id == session.CustomerId);
        var license = await _licenseDirector.GetLicense(session.TenantId, customer, false);

        var doorCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Doors);
        var cameraCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Cameras);
        var elevators = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Elevators);
        var partitionCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Partitions);
        var locksetCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Locksets);
        var io = await _licenseCalculator.CheckLicenseFeature(session.TenantId, LicenseFeatureType.IO);
        var ldap = await _licenseCalculator.CheckLicenseFeature(session.TenantId, LicenseFeatureType.LDAP);
        var monitored = await _licenseCalculator.CheckLicenseFeature(session.TenantId, LicenseFeatureType.MonitoredDoors);
        // The package limits are read from the enum member's attribute, not from the applied
        // license, so the Max values describe the smallest package that fits current usage.
        var minPackage = await _licenseCalculator.GetMinimumPackage(session.TenantId);

        // Reflection looks up the enum field whose name equals minPackage.ToString() and reads its
        // PackageOptionsAttribute, which carries that package's controller, camera, partition and
        // feature limits.
        var memInfo = typeof(FeatureSelection).GetMember(minPackage.ToString());
        var attributes = memInfo.FirstOrDefault()
            .GetCustomAttribute<PackageOptionsAttribute>();

        // Each pair puts current usage next to the package limit; elevators arrive as a count and
        // are reduced to a bool, so 3 elevators in use gives Elevators = true.
        return new OkObjectResult(new GetLicenseDetailsResponse()
        {
            Addons = license.Addons,
            MinimumPackage = minPackage,
            DoorCount = doorCount,
            MaxDoors = attributes.TotalControllers,
            CameraCount = cameraCount,
            MaxCameras = attributes.CamerasSupported,
            PartitionCount = partitionCount,
            MaxPartitions = attributes.NumberOfPartitions,
            Elevators = elevators > 0,
            SupportsElevators = attributes.ElevatorsSupported > 0,
            LDAP = ldap,
            SupportsLDAP = attributes.SupportsLDAP,
            UnmanagedDoors = monitored,
            SupportsUnmanaged = attributes.SupportsMonitoredDoors,
            IO = io,
            SupportsIO = attributes.SupportsIO,
            LocksetCount = locksetCount
        });
    }

    [HttpPut("/api/Licensing")]
    [IgnoreLicenseRequestFilter]
    [RequiresAccessToAnyPartition(Permissions.Manage_Licensing)]
    [SwaggerNotDocumented]
    public async Task<IActionResult> Put([FromBody] UpdateLicense request)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();
        var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstAsync();

        try
        {
            ILicenseInfo licStatus = null;
            try
            {
                // Trim drops spaces or line breaks around a pasted key before the manager parses
                // it.
                licStatus = await _licenseManager.UpdateLicense(session.TenantId, customer, request.Responsekey.Trim());
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException from the manager is replaced by the generic
                // invalid-key message; any other exception reaches the outer catch and keeps its
                // own message.
                return await ReturnValidationError(request, new ValidationResult(Validation.InvalidResponseKey));
            }
            var doorCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Doors);
            // Example: with 12 doors in use and a license for 10, the message is formatted with 10
            // and 12 and the key is rejected.
            if (doorCount > licStatus.NumberOfDoorsSupported)
                throw new InvalidOperationException(string.Format(Validation.LicenseDoorCount,
                    licStatus.NumberOfDoorsSupported, doorCount));

            var elevatorCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Elevators);
            if (elevatorCount > licStatus.NumberOfElevators)
                throw new InvalidOperationException(Validation.LicenseElevatorsInUse);

            // LDAP use is taken from the customer's own flag, while IO and monitored doors are
            // asked of the calculator.
            if (!licStatus.SupportsLDAP && customer.LDAPEnabled)
                throw new InvalidOperationException(Validation.LicenseLDAPInUse);

            var ioInUse = await _licenseCalculator.CheckLicenseFeature(session.TenantId, LicenseFeatureType.IO);
            if (!licStatus.SupportsIO & ioInUse)
                throw new InvalidOperationException(Validation.LicenseIOInUse);

            var monitoredInUse = await _licenseCalculator.CheckLicenseFeature(session.TenantId, LicenseFeatureType.MonitoredDoors);
            if (!licStatus.SupportsMonitoredDoors & monitoredInUse)
                throw new InvalidOperationException(Validation.LicenseMonitoredDoors);

            var partCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Partitions);
            if (partCount > licStatus.NumberOfPartitions)
                throw new InvalidOperationException(string.Format(Validation.LicensePartitionCount,
                    licStatus.NumberOfPartitions, partCount));

            // Reached only when every usage check has passed; any check that throws skips this
            // save and the health refresh.
            await db.SaveChangesAsync();

            // Refresh the expired license health issue immediately
            var healthIssue = _healthTracker.GetIssues(session.TenantId)
                .FirstOrDefault(e => e.Type == Health.Abstract.HealthIssueType.TenantLicenseExpiry);
            // Only the first license-expired issue is refreshed; if the tenant has none, nothing
            // happens.
            if (healthIssue != null)
                await healthIssue.RefreshAsync();

            return new OkObjectResult(new UpdateLicenseResponse());
        }
        catch (Exception ex)
        {
            // The usage-check exceptions above end here, so their formatted messages reach the
            // client as validation errors.
            return await ReturnValidationError(request, new ValidationResult(ex.Message));
        }
    }

    [HttpPut("/api/Licensing/Cameras")]
    [IgnoreLicenseRequestFilter]
    [RequiresAccessToAnyPartition(Permissions.Manage_Licensing)]
    public async Task<IActionResult> UpdateCameraLicense([FromBody] UpdateLicense request)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();
        var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstAsync();

        try
        {
            ICameraLicenseInfo licStatus = null;
            try
            {
                licStatus = await _licenseManager.UpdateCameraLicense(session.TenantId, customer, request.Responsekey.Trim());
            }
            catch (InvalidOperationException)
            {
                // As with the main key, only InvalidOperationException is turned into the
                // invalid-key message.
                return await ReturnValidationError(request, new ValidationResult(Validation.InvalidResponseKey));
            }

            await db.SaveChangesAsync();
            return new OkObjectResult(new UpdateLicenseResponse());
        }
        catch (Exception ex)
        {
            return await ReturnValidationError(request, new ValidationResult(ex.Message));
        }
    }

    [HttpPut("/api/Licensing/Addon")]
    [IgnoreLicenseRequestFilter]
    [RequiresAccessToAnyPartition(Permissions.Manage_Licensing)]
    [SwaggerNotDocumented]
    public async Task<IActionResult> UploadLicenseAddon([FromBody] UploadLicenseAddon request)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();
        var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstAsync();

        try
        {
            ILicenseInfo licStatus = null;
            try
            {
                licStatus = await _licenseManager.UpdateAddonLicense(session.TenantId, customer, request.AddonKey.Trim());
            }
            catch (InvalidOperationException)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.InvalidResponseKey));
            }

            await db.SaveChangesAsync();
            return new OkObjectResult(new UpdateLicenseResponse());
        }
        catch (Exception ex)
        {
            return await ReturnValidationError(request, new ValidationResult(ex.Message));
        }
    }

    [RequiresAccessToAnyPartition(Permissions.Manage_Licensing)]
    [IgnoreLicenseRequestFilter]
    [HttpPost("/api/Licensing/GenerateKey")]
    public async Task<ActionResult<GenerateLicenseKeyResponse>> Post([FromBody] GenerateLicenseKey request)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();
        // Checked before any data is read, so an unsupported setup never writes the account
        // number.
        if (!_licenseManager.CanUpdateLicense)
            throw new InvalidOperationException("License update not supported");

        var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstAsync();

        // Check that the account number is not already in use
        var tenants = _multiTenantConfigurationManager.GetAllTenants();
        // Every other tenant's database is opened in turn; the using declaration disposes each one
        // at the end of its loop pass, so the cost grows with the number of tenants.
        foreach (var tenant in tenants)
        {
            // The caller's own tenant is skipped, so re-requesting a key with the tenant's
            // existing number is allowed.
            if (tenant.Id == session.TenantId)
                continue;
            using var tenantDb = await _dbLocator.LocateDatabase(tenant.Id);
            // Tenants whose database has not been created yet are skipped instead of being
            // queried.
            if (!tenantDb.Database.GetService<IRelationalDatabaseCreator>().Exists())
                continue;
            // Only the first customer row of each tenant is compared; it may be null when the
            // table is empty.
            var tenantCustomer = await tenantDb.Customers.FirstOrDefaultAsync();
            var license = await _licenseDirector.GetLicense(tenant.Id, tenantCustomer, true);
            // The comparison is made against each tenant's license, not its stored customer
            // record; a match stops the loop and returns an error tied to the AccountNumber field.
            if (license.AccountNumber == request.AccountNumber)
                return await ReturnValidationError(request, new ValidationResult("Account number already in use",
                    new List<string>() { "AccountNumber" }));
        }
        // Stored as the decimal string of the long, so 1234 becomes "1234"; this is saved before
        // the key is generated, so the manager sees the new number.
        customer.AccountNumber = request.AccountNumber.ToString();
        await db.SaveChangesAsync();

        var result = await _licenseManager.GenerateChallengeKey(session.TenantId, customer);
        return new OkObjectResult(new GenerateLicenseKeyResponse() { Key = result });
    }

    [RequiresAccessToAnyPartition(Permissions.Manage_Licensing)]
    [IgnoreLicenseRequestFilter]
    [HttpPost("/api/Licensing/GenerateKey/Cameras")]
    public async Task<ActionResult<GenerateLicenseKeyResponse>> GenerateCameraRequestKey([FromBody] GenerateLicenseKey request)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();
        if (!_licenseManager.CanUpdateLicense)
            throw new InvalidOperationException("License update not supported");

        var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstAsync();
        customer.AccountNumber = request.AccountNumber.ToString();
        await db.SaveChangesAsync();
        // Counts only rows that FilterSoftDeleted keeps, and these counts are passed into the
        // camera request key.
        var recordingServerCount = await db.RecordingServers.FilterSoftDeleted().CountAsync();
        var cameraCount = await db.LocalCameras.FilterSoftDeleted().CountAsync();
        var result = await _licenseManager.GenerateCameraChallengeKey(session.TenantId, customer, recordingServerCount, cameraCount);
        return new OkObjectResult(new GenerateLicenseKeyResponse() { Key = result });
    }
}

/// <summary>
/// Body for applying an add-on key; Required makes model validation reject a missing key before the
/// Trim call is reached.
/// </summary>
public class UploadLicenseAddon
{
    [Required]
    public string AddonKey { get; set; }
}

/// <summary>
/// Each Max or Supports value comes from the minimum package's attribute, and the matching Count or
/// bool comes from current usage; LocksetCount has no package maximum.
/// </summary>
public class GetLicenseDetailsResponse
{
    public List<ProtectorNet.Licensing.Abstract.AddonLicenseKey> Addons { get; set; }
    public FeatureSelection MinimumPackage { get; set; }
    public int MaxDoors { get; set; }
    public int DoorCount { get; set; }
    public int MaxCameras { get; set; }
    public int CameraCount { get; set; }
    public int MaxPartitions { get; set; }
    public int PartitionCount { get; set; }
    public bool SupportsElevators { get; set; }
    public bool Elevators { get; set; }
    public bool SupportsLDAP { get; set; }
    public bool LDAP { get; set; }
    public bool SupportsIO { get; set; }
    public bool IO { get; set; }
    public bool SupportsUnmanaged { get; set; }
    public bool UnmanagedDoors { get; set; }
    public int LocksetCount { get; set; }
}

public class GetStatusResponse
{
    /// <summary>
    /// Holds whatever license info object the director returns for the session's tenant and
    /// customer.
    /// </summary>
    [Description("License Status")] public ILicenseInfo Status { get; set; }
    public ResponseStatus ResponseStatus { get; set; }
}

/// <summary>
/// Shared by the main and camera license endpoints; the required message comes from the Validation
/// resources.
/// </summary>
public class UpdateLicense
{
    [Description("License Response Key")]
    [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
    public string Responsekey { get; set; }
}

public class UpdateLicenseResponse
{
    public ResponseStatus ResponseStatus { get; set; }
}

[SwaggerNotDocumented]
public class GenerateLicenseKey
{
    /// <summary>
    /// A long cannot be null, so an omitted account number reaches the endpoints as 0 instead of
    /// failing Required.
    /// </summary>
    [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
    [Description("Customer Account Number")]
    public long AccountNumber { get; set; }
}

/// <summary>
/// Key carries the request key produced by the license manager for either the main or the camera
/// license.
/// </summary>
public class GenerateLicenseKeyResponse
{
    [Description("Generated request key")]
    public string Key { get; set; }

    public ResponseStatus ResponseStatus { get; set; }
}

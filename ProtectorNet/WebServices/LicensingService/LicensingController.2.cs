/*
 * Exposes license HTTP endpoints for the signed-in admin's tenant and customer: reading status and
 * usage details, applying a response key or an addon key, and generating a request key. Every
 * action resolves the tenant database and admin session through the base class and loads the
 * Customer row whose Id matches the session's CustomerId. Usage figures come from the license
 * calculator. License content is read through the director and written through the manager. The
 * two key-upload actions turn failures into validation responses and save database changes only
 * after the license call, and for response keys the usage checks, succeed.
 */
using ProtectorNet.Db;
using ProtectorNet.Lang;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using System.Transactions;
using ProtectorNet.CommonActors;


namespace ProtectorNet.WebServices.LicensingService;
/// <summary>
/// Callers are authenticated either by a cookie session or by an API key.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public class LicensingController : SydeRo
{
    /// <summary>
    /// Injected through the constructor: the director reads the current license, the manager
    /// applies keys and generates request keys, and the calculator measures the tenant's current
    /// usage.
    /// </summary>
    private readonly ILicenseDirector _licenseDirector;
    private readonly ILicenseManager _licenseManager;
    private readonly ILicenseCalculator _licenseCalculator;
    public LicensingController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, ILicenseDirector licenseDirector, ILicenseManager licenseManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, ILicenseCalculator licenseCalculator) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _licenseDirector = licenseDirector;
        _licenseManager = licenseManager;
        _licenseCalculator = licenseCalculator;
    }

    /// <summary>
    /// Get License Status
    /// </summary>
    [IgnoreLicenseRequestFilter]
    [HttpGet("/api/Licensing")]
    [SwaggerNotDocumented]
    public async Task<ActionResult<GetStatusResponse>> Get()
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        // FirstAsync throws when no customer row matches the session, so the status lookup is
        // never reached with a missing customer.
        var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstAsync();

        var status = await _licenseDirector.GetLicense(session.TenantId, customer, false);

        return new OkObjectResult(new GetStatusResponse { Status = status });
    }

    /// <summary>
    /// Get License details
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.System_Licensing_Upload)]
    [HttpGet("/api/licensing/details")]
    public async Task<ActionResult<GetLicenseDetailsResponse>> GetLicensingDetails()
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        var customer = await db.Customers.Where(e => e.Id == session.CustomerId).SingleOrDefaultAsync();
        var license = await _licenseDirector.GetLicense(session.TenantId, customer, false);
        // Each count is read in turn for the session's tenant; the elevator count is later reduced
        // to a flag (elevators > 0), while the other counts are returned as numbers.
        var doorCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Doors);
        var cameraCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Cameras);
        var elevators = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Elevators);
        var partitionCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Partitions);
        var locksetCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Locksets);

        var io = await _licenseCalculator.CheckLicenseFeature(session.TenantId, LicenseFeatureType.IO);
        var ldap = await _licenseCalculator.CheckLicenseFeature(session.TenantId, LicenseFeatureType.Ldap);
        var monitored = await _licenseCalculator.CheckLicenseFeature(session.TenantId, LicenseFeatureType.Monitored);

        // The minimum package enum value is turned into its member name and looked up on
        // FeatureSelection by reflection to read its PackageOptionsAttribute. Every Max and
        // Supports field below therefore reports the limits of that package, while the current
        // values come from the calculator and the addons from the license.
        var minPackage = await _licenseCalculator.GetMinimumPackage(session.TenantId);
        var packageOpts = typeof(FeatureSelection).GetMember(minPackage.ToString())
                    .FirstOrDefault().GetCustomAttribute<PackageOptionsAttribute>();

        return new OkObjectResult(new GetLicenseDetailsResponse
        {
            Addons = license.Addons,
            MinimumPackage = minPackage,
            DoorCount = doorCount,
            MaxDoors = packageOpts.TotalControllers,
            CameraCount = cameraCount,
            MaxCameras = packageOpts.CamerasSupported,
            PartitionCount = partitionCount,
            MaxPartitions = packageOpts.NumberOfPartitions,
            Elevators = elevators > 0,
            SupportsElevators = packageOpts.ElevatorsSupported > 0,
            LDAP = ldap,
            SupportsLDAP = packageOpts.SupportsLDAP,
            UnmanagedDoors = monitored,
            SupportsUnmanaged = packageOpts.SupportsMonitoredDoors,
            IO = io,
            SupportsIO = packageOpts.SupportsIO,
            LocksetCount = locksetCount
        });
    }

    /// <summary>
    /// Upload License Response Key
    /// </summary>
    [IgnoreLicenseRequestFilter]
    [RequiresAccessToAnyPartition(Permissions.System_Licensing_Upload)]
    [HttpPut("/api/Licensing")]
    [SwaggerNotDocumented]
    public async Task<IActionResult> Put([FromBody] UpdateLicense request)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstAsync();

        try
        {
            // Declared outside the inner try so the usage checks below can read the limits that
            // UpdateLicense returns.
            ILicenseInfo licStatus = null;
            try
            {
                // Whitespace is trimmed from the pasted key before it is applied. Only an
                // InvalidOperationException from this call is mapped to the fixed invalid-key
                // message; any other exception falls through to the outer catch, which returns
                // that exception's own message.
                licStatus = await _licenseManager.UpdateLicense(session.TenantId, customer, request.Responsekey.Trim());
            }
            catch (InvalidOperationException)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.InvalidResponseKey));
            }

            // verify that usage is less than package license.

            var doorCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Doors);
            // Usage equal to the limit passes, and only strictly greater usage fails. For example,
            // 12 doors in use against NumberOfDoorsSupported 10 throws, with LicenseDoorCount
            // formatted with 10 and then 12, while 10 in use against 10 passes.
            if(doorCount > licStatus.NumberOfDoorsSupported)
                throw new InvalidOperationException(String.Format(Validation.LicenseDoorCount, licStatus.NumberOfDoorsSupported, doorCount));

            var elevatorCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Elevators);
            // Unlike the door and partition checks, the elevator message carries no counts.
            if(elevatorCount > licStatus.NumberOfElevators) 
                throw new InvalidOperationException(Validation.LicenseElevatorsInUse);


            // LDAP Settings
            if(!licStatus.SupportsLDAP && customer.LDAPEnabled)
                throw new InvalidOperationException(Validation.LicenseLDAPInUse);

            // IO Schedules in Output Action
            var ioInUse = await _licenseCalculator.CheckLicenseFeature(session.TenantId, LicenseFeatureType.IO);
            if(!licStatus.SupportsIO & ioInUse) 
                throw new InvalidOperationException(Validation.LicenseIOInUse);

            // Check Unmanaged Doors
            var monitoredInUse = await _licenseCalculator.CheckLicenseFeature(session.TenantId, LicenseFeatureType.Monitored);
            if(!licStatus.SupportsMonitoredDoors & monitoredInUse)
                throw new InvalidOperationException(Validation.LicenseMonitoredDoors);

            // Partition
            var partCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Partitions);
            if(partCount > licStatus.NumberOfPartitions)
                throw new InvalidOperationException(String.Format(Validation.LicensePartitionCount, licStatus.NumberOfPartitions, partCount));

            // Reached only when every usage check passes; any check that throws skips this save.
            await db.SaveChangesAsync();
            return new OkObjectResult(new UpdateLicenseResponse());
        }
        catch (Exception ex)
        {
            // Check failures and unexpected errors both end here, so no exception leaves the try
            // block; the exception message is wrapped in a ValidationResult.
            return await ReturnValidationError(request, new ValidationResult(ex.Message));
        }

    }

    /// <summary>
    /// Upload License Addon Key
    /// </summary>
    [IgnoreLicenseRequestFilter]
    [RequiresAccessToAnyPartition(Permissions.System_Licensing_Upload)]
    [HttpPut("/api/Licensing/Addon")]
    [SwaggerNotDocumented]
    public async Task<IActionResult> UploadLicenseAddon([FromBody] UploadLicenseAddon request)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstAsync();

        try
        {
            try
            {
                // Addon keys go through no usage checks, and the returned license info is not read
                // further.
                ILicenseInfo licStatus = await _licenseManager.UpdateAddonLicense(session.TenantId, customer, request.AddonKey.Trim());
            }
            catch (InvalidOperationException)
            {
                // Returns the same invalid-key message as a failed response-key upload.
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

    /// <summary>
    /// Generates a license request key for the customer.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.System_Licensing_Upload)]
    [IgnoreLicenseRequestFilter]
    [HttpPost("/api/Licensing/GenerateKey")]
    public async Task<ActionResult<GenerateLicenseKeyResponse>> Post([FromBody] GenerateLicenseKey request)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        var licManager = _licenseManager;
        // Request keys are generated only when the manager reports CanUpdateLicense; otherwise the
        // action throws before the customer is read or changed.
        if(!licManager.CanUpdateLicense)
            throw new InvalidOperationException("License update not supported");
        var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstAsync();
        // The account number is stored on the customer as decimal text, so 1234 becomes "1234". It
        // is saved before the challenge key is generated from that same customer entity.
        customer.AccountNumber = request.AccountNumber.ToString();
        await db.SaveChangesAsync();

        // generate the request file based off the current license being used.
        var result = await licManager.GenerateChallengeKey(session.TenantId, customer);

        return new OkObjectResult(new GenerateLicenseKeyResponse
        {
            Key = result
        });
    }
}

/// <summary>
/// Body for the addon upload; the key is trimmed before it is handed to the license manager.
/// </summary>
public class UploadLicenseAddon
{
    [Required]
    public string AddonKey { get; set; }
}

/// <summary>
/// Pairs each current usage value with the matching limit or support flag of the minimum package.
/// Doors, cameras and partitions are given as counts, elevators, LDAP, IO and unmanaged doors as
/// flags, and locksets only as a count with no limit.
/// </summary>
public class GetLicenseDetailsResponse
{
    public List<AddonLicenseKey> Addons { get; set; }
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

[ProtectorNet.WebAPI.SwaggerNotDocumented]
public class GenerateLicenseKey
{
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
    [Description("Customer Account Number")]
    public Int64 AccountNumber { get; set; }
}
/// <summary>
/// Carries the license info the director returns for the session's tenant and customer.
/// </summary>
public class GetStatusResponse
{
    [Description("License Status")]
    public ILicenseInfo Status { get; set; }

    public ResponseStatus ResponseStatus { get; set; }
}

/// <summary>
/// The key is trimmed and passed to the license manager; a key the manager rejects produces the
/// invalid-key validation message.
/// </summary>
public class UpdateLicense
{
    [Description("License Response Key")]
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
    public string Responsekey { get; set; }
}

public class UpdateLicenseResponse
{
    public ResponseStatus ResponseStatus { get; set; }
}

public class GenerateLicenseKeyResponse
{
    [Description("Generated request key")]
    public string Key { get; set; }
    public ResponseStatus ResponseStatus { get; set; }
}

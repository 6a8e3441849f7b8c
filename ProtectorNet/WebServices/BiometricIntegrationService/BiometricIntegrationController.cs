/*
 * Serves HTTP endpoints for biometric integrators and their devices: list, read, add, update and
 * delete integrators; sync and purge devices; query device status; start face or fingerprint
 * scans; and pick an unused card number. Each action opens a database context with GetDb, loads
 * the admin session, and narrows the query with soft-delete and permission filters before acting
 * on what is left. Vendor work (sync, scans, remote user removal) runs through SupremaSyncronizer
 * or SupremaUserAction instances built per request from the injected service provider. Status goes
 * through a configurator from the config factory. Writes record admin activity before
 * SaveChangesAsync, so the activity row and the change are stored by the same call.
 */
using System.ComponentModel.DataAnnotations;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Abstract.Models;
using ProtectorNet.Biometrics.Suprema;
using ProtectorNet.Biometrics.Suprema.Exceptions;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using static ProtectorNet.Biometrics.Suprema.Server.SupremaApiClient;

namespace ProtectorNet.WebServices.BiometricIntegrationService;
/// <summary>
/// Any one of the three listed authentication schemes admits a caller, so cookie sessions and both
/// key types reach every action in the class.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[ServiceDescription("Biometric Integration Service", "Manage third party biometric integration with Protector.Net")]
public class BiometricIntegrationController : SydeRo
{
    private readonly IDatabaseOperations _databaseOperations;
    private readonly IPanelDataManager _panelDataManager;
    private readonly IVendorFeatures _vendorFeatures;
    private readonly IStatusTracker _statusTracker;
    /// <summary>
    /// Supplies QueryUnusedCard to GetRandomCardNumber.
    /// </summary>
    private readonly IDatabaseOperations _dbOperations;
    /// <summary>
    /// Called after an integrator update so the integrator's session uses the values just saved.
    /// </summary>
    private readonly ISessionRefresherService _sessionRefresherService;
    /// <summary>
    /// Maps an integrator type to a device configurator; QueryAllDeviceStatusByIntegrator treats
    /// any exception from it as an unsupported type.
    /// </summary>
    private readonly IBiometricDeviceConfigFactory _biometricDeviceConfigFactory;
    private readonly ILicenseManager _licenseManager;
    /// <summary>
    /// Passed to ActivatorUtilities so each request gets a fresh syncronizer or user action with
    /// its constructor dependencies resolved from the container.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly ILicenseDirector _licenseDirector;
    private readonly ITimeProvider _timeProvider;
    /// <summary>
    /// Several dependencies go straight to the base constructor; _adminActivityFactory and
    /// _privilegeCache, used below, are not assigned here and come from the base class.
    /// </summary>
    public BiometricIntegrationController(
        IServiceProvider serviceProvider,
        ITimeProvider timeProvider,
        IDatabaseOperations databaseOperations,
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ILicenseDirector licenseDirector,
        ILicenseManager licenseManager,
        ILinkingManager linkingManager,
        ITenantDatabaseLocator dbLocator,
        IPanelDataManager panelDataManager,
        IVendorFeatures vendorFeatures,
        IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache,
        IStatusTracker statusTracker,
        IDatabaseOperations dbOperations,
        ISessionRefresherService sessionRefresherService,
        IBiometricDeviceConfigFactory biometricDeviceConfigFactory
    ) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _licenseManager = licenseManager;
        _serviceProvider = serviceProvider;
        _databaseOperations = databaseOperations;
        _timeProvider = timeProvider;
        _panelDataManager = panelDataManager;
        _vendorFeatures = vendorFeatures;
        _statusTracker = statusTracker;
        _dbOperations = dbOperations;
        _sessionRefresherService = sessionRefresherService;
        _biometricDeviceConfigFactory = biometricDeviceConfigFactory;
    }

    [HttpGet("/api/BiometricIntegrators/Available")]
    public IActionResult QueryAvailableIntegrators()
    {
        // Lists every BiometricIntegratorType value, so a new enum member shows up here with no
        // other change. The sync and scan actions accept only BiometricIntegratorType.Suprema, so
        // a listed value is not necessarily usable there.
        return new OkObjectResult(new { Result = Enum.GetValues(typeof(BiometricIntegratorType)).Cast<BiometricIntegratorType>().ToList() });
    }

    [ServiceReturnType(typeof(GenericPagedResponse<BiometricIntegrator>))]
    // Existing route for non-partitioned access
    [HttpGet("/api/BiometricIntegrators")]
    // New route for partitioned access
    [HttpGet("/api/Partitions/{PartitionId}/BiometricIntegrators")]
    public async Task<ActionResult<IPagedResultSet<BiometricIntegrator>>> QueryBiometricIntegrators(
        [FromRoute] int? partitionId,
        [FromQuery] QueryBiometricIntegrators request)
    {
        // A partition id in the route wins over the query string; for example,
        // /api/Partitions/5/BiometricIntegrators?PartitionId=7 filters by 5.
        partitionId = partitionId is not null ? partitionId : (int?)request.PartitionId;

        using var db = await GetDb();
        var session = await GetAdminSession();

        // The order of steps is: drop soft-deleted rows, keep only rows the session may view (with
        // the failover variant of the permission filter), then apply the caller's optional filter
        // expression.
        var query = db.BiometricIntegrators
            .FilterSoftDeleted()
            .FilterActorByPermissionWithFailover(session,
                Permissions.View_Biometric_Integration)
            .OptionalFilter(request.Filter);

        if (partitionId.HasValue)
        {
            // Copies the value into a local, so the expression compares against a plain int rather
            // than the nullable parameter.
            var partitionConstraint = partitionId.Value;
            query = query.Where(a => a.PartitionId == partitionConstraint);
        }

        // Passes Name ascending as the default ordering for the paged result.
        var result = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.ASC, "Name"));

        return new OkObjectResult(result);
    }

    [ServiceReturnType(typeof(GenericFindResponse<BiometricIntegrator>))]
    [HttpGet("/api/BiometricIntegrators/{Id}")]
    public async Task<ActionResult<GenericFindResponse<BiometricIntegrator>>> GetBiometricIntegrator(
        [FromRoute]
        int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // Soft-deleted rows and rows the session lacks view permission for both yield null here. A
        // hidden id therefore gets the same 404 as a missing one.
        var biometricIntegrator = await db.BiometricIntegrators
            .FilterSoftDeleted()
            .Where(a => a.Id == id)
            .FilterActorByPermission(session, Permissions.View_Biometric_Integration)
            .FirstOrDefaultAsync();

        if (biometricIntegrator == null)
        {
            // The 404 body is the requested id itself.
            return new NotFoundObjectResult(id);
        }

        return new OkObjectResult(new GenericFindResponse<BiometricIntegrator>(biometricIntegrator));
    }

    [RequiresAccessToAnyPartition(Permissions.Edit_Biometric_Integration)]
    [HttpPost("/api/BiometricIntegrators/{Id}/Sync")]
    public async Task<ActionResult<SyncronizeDeviceResponse>> SyncronizeDevices(
        [FromRoute]
        int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // Devices are loaded with the integrator so the syncronizer receives the existing device
        // list along with it.
        var biometricIntegrator = await db.BiometricIntegrators
            .FilterSoftDeleted()
            .Where(a => a.Id == id)
            .Include(e => e.Devices)
            .FilterActorByPermission(session, Permissions.Edit_Biometric_Integration)
            .FirstOrDefaultAsync();

        if (biometricIntegrator == null)
            return await ReturnValidationError(new ValidationResult(Lang.Validation.BiometricIntegratorNotFound, new string[] { "Id" }));

        // Only BiometricIntegratorType.Suprema passes; every other type returns a validation error
        // before any remote call is made.
        switch (biometricIntegrator.IntegratorType)
        {
            case BiometricIntegratorType.Suprema:
                break;
            default:
                return await ReturnValidationError(new ValidationResult(Lang.Validation.BiometricIntegratorNotSupported, new string[] { "Id" }));
        }

        var syncronizer = ActivatorUtilities.CreateInstance<SupremaSyncronizer>(_serviceProvider);

        SyncronizerResult syncResult;
        try
        {
            syncResult = await syncronizer
                .SynchronizeDevicesAsync(session.TenantId, biometricIntegrator);
        }
        catch (Exception exception)
        {
            // Any exception whose message contains "400" is reported as a connection problem, and
            // every other exception as a generic sync failure. The original exception is not
            // attached as an inner exception, so its detail never reaches the caller.
            if (exception.Message.Contains("400"))
            {
                throw new Exception("Unable to connect to the biometric integration server. " +
                                        "Please verify the server address you provided and ensure that " +
                                        "the target server is up and running.");
            }

            throw new Exception("An unexpected error occurred during device synchronization. " +
                                    "Please check your biometric integration settings or contact support if the problem persists.");
        }

        // A null result is reported as a failed sync rather than as an empty device list.
        if (syncResult == null)
            throw new Exception("Sync Failed. No Result was returned");


        var deviceResults = new List<BiometricDevice>();

        // OfType keeps only BiometricDevice entries from AssociatedDevices. Each kept device is
        // given the integrator's partition, so synced devices sit in the same partition as their
        // integrator.
        foreach (var device in syncResult.Integrator.AssociatedDevices.OfType<BiometricDevice>())
        {
            device.PartitionId = biometricIntegrator.PartitionId;
            deviceResults.Add(device);
        }

        // Activity is logged against the integrator, not the individual devices, and is saved
        // together with the device changes.
        _adminActivityFactory.Create(db, biometricIntegrator, ActivityType.Updated);

        await db.SaveChangesAsync();

        // The response lists the synced devices sorted by name.
        return new OkObjectResult(new SyncronizeDeviceResponse(
            deviceResults
                .OrderBy(a => a.Name)
                .ToList()));
    }

    [RequiresAccessToAnyPartition(Permissions.Edit_Biometric_Integration)]
    [HttpDelete("/api/BiometricIntegrators/{Id}/Purge")]
    public async Task<ActionResult<PurgedevicesResponse>> PurgeDevices(
        [FromRoute]
        int id, [FromQuery] PurgeDevices request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var biometricIntegrator = await db.BiometricIntegrators
            .FilterSoftDeleted()
            .Where(a => a.Id == id)
            .Include(e => e.Devices)
            .FilterActorByPermission(session, Permissions.Edit_Biometric_Integration)
            .FirstOrDefaultAsync();

        if (biometricIntegrator == null)
            return await ReturnValidationError(new ValidationResult(Lang.Validation.BiometricIntegratorNotFound, new string[] { "Id" }));


        // Only devices flagged SyncFailed are picked; they are removed outright rather than
        // soft-deleted.
        var toDeleteDevices = biometricIntegrator.Devices.Where(a => a.SyncFailed).ToList();

        foreach (var device in toDeleteDevices)
        {
            db.BiometricDevices.Remove(device);
        }

        _adminActivityFactory.Create(db, biometricIntegrator, ActivityType.Updated);

        await db.SaveChangesAsync();

        // Returns the ids of the removed devices; the entity objects still hold their ids after
        // the save.
        return new OkObjectResult(new PurgeDevicesResponse(toDeleteDevices.Select(a => a.Id).ToList()));
    }

    [HttpPut("/api/BiometricIntegrators/{Id}")]
    public async Task<ActionResult<GenericUpdateResponse>>
        UpdateBiometricIntegrator([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var result = await db.BiometricIntegrators.FilterSoftDeleted().Where(a => a.Id == id)
            .FilterActorByPermission(session, Permissions.Edit_Biometric_Integration)
            .FirstOrDefaultAsync();

        if (result == null)
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.BiometricIntegratorNotFound, new string[] { "Id" }));

        // The Password property is found case-insensitively. Its value is UTF-8 encoded and then
        // Base64 encoded before storage; for example, "abc" is stored as "YWJj". A null value
        // leaves the stored password unchanged.
        if (request.Properties.Where(a => string.Equals(a.Name, nameof(BiometricIntegrator.Password), StringComparison.CurrentCultureIgnoreCase)).Any())
        {
            var addPartition = request.Properties.Where(a => string.Equals(a.Name, nameof(BiometricIntegrator.Password),StringComparison.CurrentCultureIgnoreCase)).First();
            if (addPartition.Value is not null)
            {
                string changeString = addPartition.Value.ToString();
                byte[] pBytes = Encoding.UTF8.GetBytes(changeString);

                result.Password = Convert.ToBase64String(pBytes);
            }
        }

        // Password is excluded from the generic binding, so the encoded value set above is not
        // overwritten with the raw request value.
        await ModelBinder.ModelBinder.Bind<BiometricIntegrator, MainDatabaseContext>(result,
            request.Properties.Where(a => !string.Equals(a.Name, nameof(BiometricIntegrator.Password), StringComparison.CurrentCultureIgnoreCase)).ToArray(), db);

        _adminActivityFactory.Create(db, result, ActivityType.Updated);

        await db.SaveChangesAsync();

        // The refresh runs after SaveChangesAsync, so it sees the updated integrator as stored.
        await _sessionRefresherService
            .RefreshSessionAsync(session.TenantId, result);

        // The response carries only the id; the updated fields are not echoed back.
        return Ok(new BiometricIntegratorConfigResponse()
        {
            Id = id
        });
    }

    [HttpGet("/api/BiometricIntegrators/{Id}/Devices/Status")]
    public async Task<ActionResult<List<DeviceStatusResponse>>> QueryAllDeviceStatusByIntegrator([FromRoute] int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // The permission filter runs before the id filter here; the result is the same as in the
        // other actions, either the visible integrator or null.
        var integrator = await db.BiometricIntegrators
            .FilterSoftDeleted()
            .FilterActorByPermission(session, Permissions.View_Biometric_Integration)
            .Where(a => a.Id == id)
            .FirstOrDefaultAsync();

        if (integrator == null)
            return await ReturnValidationError(new ValidationResult(Lang.Validation.BiometricIntegratorNotFound, new string[] { "Id" }));

        IBiometricDeviceConfigurator configurator;
        try
        {
            // The configurator depends only on the integrator type; an exception here becomes a
            // "not supported" validation error rather than a server error.
            configurator = _biometricDeviceConfigFactory.CreateDeviceConfigurator(integrator!.IntegratorType);
        }
        catch (Exception)
        {
            return await ReturnValidationError(
                new ValidationResult(
                Lang.Validation.BiometricIntegratorNotSupported,
                new string[] { "Id" }));
        }

        // The configurator builds the status list itself, and it is returned as is.
        List<DeviceStatusResponse> deviceResults = await configurator.GetAllDeviceStatusAsync(session.TenantId, integrator);

        return new OkObjectResult(deviceResults);
    }

    [HttpGet("/api/BiometricDevices/{id}/ScanFace")]
    public async Task<ActionResult<EnrollFaceCredentialResponse>> ScanDevice(
        [FromRoute]
        int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // This permission filter variant receives selectors for the device's partition and for its
        // integrator id, so access is judged from both. The integrator is included because its
        // type and connection data are needed below.
        var device = await db.BiometricDevices
            .FilterSoftDeleted()
            .Where(b => b.Id == id)
            .Include(e => e.BiometricIntegrator)
            .FilterActorByPermission(
                session,
                e => e.PartitionId,
                e => e.BiometricIntegratorId,
                Permissions.View_Biometric_Integration)
            .FirstOrDefaultAsync();

        if (device == null)
            return await ReturnValidationError(
                new ValidationResult(
                    Lang.Validation.BiometricIntegratorNotFound,
                    new string[] { "Id" }));

        // The device's integrator type decides support; only BiometricIntegratorType.Suprema
        // continues.
        switch (device.BiometricIntegrator.IntegratorType)
        {
            case BiometricIntegratorType.Suprema:
                break;
            default:
                return await ReturnValidationError(
                    new ValidationResult(
                        Lang.Validation.BiometricIntegratorNotSupported,
                        new string[] { "Id" }));
        }

        var userAction = ActivatorUtilities.CreateInstance<SupremaUserAction>(_serviceProvider);

        try
        {
            // The device's DeviceId is sent to the remote side as a string, together with the
            // integrator, which supplies the connection details.
            var result = await userAction.EnrollFaceCredential<EnrollFaceCredentialResponse>(session.TenantId, device.DeviceId.ToString(), device.BiometricIntegrator);

            // A result with neither a response nor credentials counts as no face captured and
            // returns 422.
            if (result.Response == null && result.Credentials == null)
                return CreateError(
                    422,
                    "BiometricNotScannedFace",
                    device.Name);

            return result;
        }
        catch (SessionRefreshException)
        {
            return CreateError(
                422,
                "BiometricIntegratorNotSupported",
                device.Name);
        }
        catch (Exception)
        {
            return CreateError(
                422,
                "BiometricNotScannedFace",
                device.Name);
        }
    }

    [HttpGet("/api/BiometricDevices/{id}/ScanFingerPrint")]
    public async Task<ActionResult<ScanFingerPrintCredentialResponse>> ScanFingerPrint(
    [FromRoute]
        int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Same lookup and permission rules as ScanDevice, checked through both the device's
        // partition and its integrator id.
        var device = await db.BiometricDevices
            .FilterSoftDeleted()
            .Where(d => d.Id == id)
            .Include(e => e.BiometricIntegrator)
            .FilterActorByPermission(
                session,
                e => e.PartitionId,
                e => e.BiometricIntegratorId,
                Permissions.View_Biometric_Integration)
            .FirstOrDefaultAsync();

        if (device == null)
            return await ReturnValidationError(
                new ValidationResult(
                    Lang.Validation.BiometricIntegratorNotFound,
                    new string[] { "Id" }));

        switch (device.BiometricIntegrator.IntegratorType)
        {
            case BiometricIntegratorType.Suprema:
                break;
            default:
                return await ReturnValidationError(
                    new ValidationResult(
                        Lang.Validation.BiometricIntegratorNotSupported,
                        new string[] { "Id" }));
        }

        var userAction = ActivatorUtilities.CreateInstance<SupremaUserAction>(_serviceProvider);

        try
        {
            // Mirrors the face scan flow, but calls ScanFingerPrint and uses the fingerprint error
            // keys.
            var result = await userAction.ScanFingerPrint<ScanFingerPrintCredentialResponse>(session.TenantId, device.DeviceId.ToString(), device.BiometricIntegrator);

            // Both parts missing means no fingerprint was captured; the 422 error is built with
            // the device name.
            if (result.Credentials == null && result.Response == null)
                return CreateError(
                    422,
                    "BiometricNotScannedFinger",
                    device.Name);

            return result;
        }
        catch (SessionRefreshException)
        {
            return CreateError(
                422,
                "BiometricIntegratorNotSupported",
                device.Name);
        }
        catch (Exception)
        {
            return CreateError(
                422,
                "BiometricNotScannedFinger",
                device.Name);
        }
    }

    [HttpGet("/api/Biometric/getRandomCardNumber/{userId}")]
    public async Task<IActionResult> GetRandomCardNumber([FromRoute] int? userId)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        IEnumerable<int> parts;
        // With a user id, the user is found only through partitions of the session's customer, so
        // a user of another customer yields UserNotFound. That user's partitions then bound the
        // card search.
        if (userId != null)
        {
            var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .Include(a => a.User).ThenInclude(a => a.Partitions)
                .Select(a => a.User).FilterSoftDeleted()
                .Where(a => a.Id == userId)
                .FirstOrDefaultAsync();

            if (user == null) return await ReturnValidationError(userId, new ValidationResult(Lang.Validation.UserNotFound, new string[] { "UserId" }));
            parts = user.Partitions.Select(e => e.PartitionId).ToList();
        }
        else
            parts = await session.GetPartitionsWithPermission(Permissions.View_Users);

        // Runs the unused-card query on the context's own connection over the chosen partitions
        // and returns its result as the body.
        var id = await _dbOperations.QueryUnusedCard(db.Database.GetDbConnection(), parts.ToList(), 0, 1, 9999999);
        return Ok(id);
    }

    /// <summary>
    /// Builds a JSON error body and status code without going through model validation, so scan
    /// failures can name the device.
    /// </summary>
    private ObjectResult CreateError(int statusCode, string errorKey, string? entityName = null, string? fieldName = null)
    {
        var template = Lang.Validation.ResourceManager.GetString(errorKey);
        // With an entity name, the name is formatted into the resource template. The error code
        // becomes the key plus the name; for example, key "BiometricNotScannedFace" and device
        // "Lobby" give "BiometricNotScannedFace.Lobby".
        var message = entityName != null ? string.Format(template, entityName) : string.Format(template);
        var errorCode = entityName != null ? errorKey + "." + entityName : errorKey;

        var error = new
        {
            Error = new
            {
                ErrorCode = errorCode,
                Message = message,
                Errors = new[]
                {
                    new
                    {
                        ErrorCode = errorCode,
                        FieldName = fieldName ?? entityName ?? "Unknown",
                        Message = message
                    }
                }
            }
        };

        // The status code comes from the caller; every caller in this class passes 422.
        return new ObjectResult(error)
        {
            StatusCode = statusCode,
            ContentTypes = { "application/json" }
        };
    }

    [ServiceReturnType(typeof(GenericDeleteResponse))]
    [HttpDelete("/api/BiometricIntegrators/{Id}")]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteBiometricIntegrator([FromRoute] int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var biometricIntegrator = await db.BiometricIntegrators
            .FilterSoftDeleted()
            .Where(b => b.Id == id)
            .FilterActorByPermission(
                session,
                Permissions.Delete_Biometric_Integration)
            .FirstOrDefaultAsync();//retrieves integrators from user's customer

        // A missing or hidden integrator returns 404 with the id, unlike the validation errors the
        // other lookups use.
        if (biometricIntegrator == null)
            return new NotFoundObjectResult(id);

        // Integrators of any other type skip this whole block, so the action returns the empty
        // success response without changing anything.
        if (biometricIntegrator.IntegratorType == BiometricIntegratorType.Suprema)
        {
            switch (biometricIntegrator.IntegratorType)
            {
                case BiometricIntegratorType.Suprema:
                    break;
                default:
                    return await ReturnValidationError(new ValidationResult(Lang.Validation.BiometricIntegratorNotSupported, new string[] { "Id" }));
            }
        
            var userAction = ActivatorUtilities.CreateInstance<SupremaUserAction>(_serviceProvider);

            // The credentials are loaded first; they drive the remote user removal and are deleted
            // at the end.
            var supremaCredentials = await db.SupremaCredentials
                .Where(s => s.BiometricIntegratorId == id)
                .ToListAsync();

            // Grouping by BioStarUserId removes each remote user only once; for example, three
            // credentials for two users give two RemoveUser calls.
            var allSupremaServerUserIds = supremaCredentials
                .GroupBy(s => s.BioStarUserId)
                .Select(g => new { bioUserId = g.Key, Credentials = g.ToList() })
                .ToList();

            foreach (var cred in allSupremaServerUserIds)
            {
                // Int32.Parse throws on a non-numeric id. That aborts the action before
                // SaveChangesAsync, while remote removals already made stay done.
                await userAction.RemoveUser(session.TenantId, Int32.Parse(cred.bioUserId));
            }

            // This query has no soft-delete filter, so every device linked to the integrator is
            // marked, including ones already deleted.
            var allDevices = await db.BiometricDevices
                .Where(b => b.BiometricIntegratorId == id)
                .ToListAsync();

            foreach (var device in allDevices)
            {
                device.DoSoftDelete();
            }

            // The filtered include loads only cards of type BiometricCredential, so only those
            // cards are soft-deleted below; the users' other cards are untouched.
            var credentialsWithFilteredCards =
                await db.SupremaCredentials
                    .Include(sc => sc.User)
                        .ThenInclude(u => u.Cards.Where(c => c.CredentialType == CredentialType.BiometricCredential))
                    .Where(sc => sc.BiometricIntegratorId == id)
                    .ToListAsync();

            foreach (var cred in credentialsWithFilteredCards)
            {
                var user = cred.User;

                if (user is not null && user.Cards is not null)
                {
                    foreach (var card in user.Cards)
                    {
                        card.DoSoftDelete();
                    }
                }
            }

            // Credentials are removed outright while the integrator is only soft-deleted. The
            // activity entry and all of these changes are stored by the single SaveChangesAsync
            // below.
            db.RemoveRange(supremaCredentials);
            biometricIntegrator.DoSoftDelete();

            _adminActivityFactory.Create(db, biometricIntegrator, ActivityType.Deleted);
            await db.SaveChangesAsync();

        }

        return new OkObjectResult(new GenericDeleteResponse());
    }

    [RequiresAccessToAnyPartition(Permissions.Add_Biometric_Integration)]
    [HttpPost("/api/BiometricIntegrators")]
    public async Task<ActionResult<GenericAddResponse>> AddBiometricIntegrator([FromBody] AddBiometricIntegrator request)
    {
        // An invalid model state returns before any database work.
        if (!ValidateModelState(out var validationResult)) return validationResult;

        using var db = await GetDb();
        var session = await GetAdminSession();

        // Creation goes ahead only if the session may add biometric integrations in the requested
        // partition.
        if (await ValidatePartitionSelection(request, session, new int[] { request.PartitionId }, Permissions.Add_Biometric_Integration))
        {
            // New integrators start with no flags and the time zone "Default". IntegratorType is
            // dereferenced with !, so the request must carry a value.
            var result = new BiometricIntegrator()
            {
                Name = request.Name,
                Address = request.Address,
                UsbAgentAddress = request.UsbAgentAddress,
                IntegratorType = request.IntegratorType!.Value,
                PartitionId = request.PartitionId,
                Username = request.Username,
                IntegratorFlags = 0,
                TimeZone = "Default"
            };

            // The password uses the same UTF-8 plus Base64 storage as the update action; an empty
            // or null password leaves the field unset.
            if (!string.IsNullOrEmpty(request.Password))
            {
                byte[] pBytes = Encoding.UTF8.GetBytes(request.Password);
                result.Password = Convert.ToBase64String(pBytes);
            }
                
            db.BiometricIntegrators.Add(result);
            // The activity is recorded through SaveLinked, and the partition link is added
            // afterwards through InclusivePartitionAdd; the id returned is read from the entity
            // after both calls.
            await _adminActivityFactory.SaveLinked(db, result, ActivityType.Added);
            await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Biometric_Integration, request.PartitionId, result);
            return new OkObjectResult(new GenericAddResponse() { Id = result.Id });
        }
        else
        {
            // The error message names the missing permission.
            return await ReturnValidationError(request, new ValidationResult(
                string.Format(ProtectorNet.Lang.Validation.NoPermissionsToPartition, Permissions.Add_Biometric_Integration)));
        }
    }

    [HttpGet("/api/BiometricIntegrators/Devices")]
    [HttpGet("/api/BiometricIntegrators/{integratorId}/Devices")]
    [HttpGet("/api/BiometricIntegrators/{integratorId}/Devices/{deviceType}")]
    public async Task<ActionResult<ActionResult<GenericFindResponse<List<BiometricDevice>>>>> QueryAllDevices(
        [FromRoute] int? integratorId,
        int? deviceType,
        [FromQuery] QueryAllDevicesByIntegrator request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        IQueryable<BiometricDevice> query = db.BiometricDevices;

        // Without an integrator id, devices of every integrator the session can see are listed.
        if (integratorId.HasValue)
            query = query.Where(e => e.BiometricIntegratorId == integratorId);

        query = query.FilterSoftDeleted();
        query = query.FilterActorByPermission(
            session,
            e => e.PartitionId,
            e => e.BiometricIntegratorId,
            Permissions.View_Biometric_Integration);

        if (deviceType.HasValue)
        {
            // Device type 0 selects devices with the Fingerprint flag; any other value selects
            // FaceRecognition. For example, 3 filters for face devices.
            if (deviceType == 0)
                query = query.Where(e => e.BiometricDeviceType.HasFlag(BiometricDeviceType.Fingerprint));
            else
                query = query.Where(e => e.BiometricDeviceType.HasFlag(BiometricDeviceType.FaceRecognition));
        }

        // An empty ordering on the request is replaced with Name ascending, so paging always gets
        // a stable order.
        if (request.OrderByDefintion == null || request.OrderByDefintion.Count == 0)
            request.OrderByDefintion = new List<OrderByDefinition> { new OrderByDefinition(OrderByDirection.ASC, "Name") };

        var result = await DefaultPagedResponse<BiometricDevice, BiometricDevice>(query, request, new OrderByDefinition(OrderByDirection.ASC, "Name"));

        return new OkObjectResult(result);
    }

    [HttpGet("/api/BiometricIntegrators/{Id}/Devices/All")]
    public async Task<ActionResult<GenericPagedResponse<BiometricDevice>>> QueryAllDevicesByIntegrator(
        [FromRoute] int id,
        [FromQuery] QueryAllDevicesByIntegrator request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Joining with the integrators the session may view hides devices whose integrator is
        // deleted or not permitted, even when the device itself is visible.
        var query = from d in db.BiometricDevices.FilterSoftDeleted().OptionalFilter(request.Filter)
                    join bi in db.BiometricIntegrators.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Biometric_Integration)
                        on d.BiometricIntegratorId equals bi.Id
                    where d.BiometricIntegratorId == id
                    select d;

        // The same Name-ascending default as in QueryAllDevices applies when the request sets no
        // ordering.
        if (request.OrderByDefintion == null || request.OrderByDefintion.Count == 0)
            request.OrderByDefintion = new List<OrderByDefinition> { new OrderByDefinition(OrderByDirection.ASC, "Name") };

        var result = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.ASC, "Name"));

        return new OkObjectResult(result);
    }

}

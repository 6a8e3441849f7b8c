/*
 * Exposes HTTP endpoints that find a biometric reader or integration in the tenant database, check
 * that it is not soft-deleted and that the admin session may see or edit it, and then pass the
 * work to a vendor-specific configurator chosen by the integrator type. Each action opens its own
 * tenant database context and admin session, and returns a validation error naming "Id" when the
 * record is missing or its type has no configurator. Only the Suprema type is served, and every
 * request builds a new SupremaDeviceConfigurator from the service provider. Device actions read,
 * update, initialize, reconnect or factory-reset one reader; initialize and factory-reset also set
 * or clear the device's LastUpdated. The mass-configuration actions start a job over all
 * non-deleted devices of an integration and poll its progress.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Server;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Suprema;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Database.SQL;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.BiometricIntegrationService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[ServiceDescription("Biometric Integration Configuration Service", "Manage third party biometric integration Configuration with Protector.Net")]
public partial class DeviceConfigurationController : SydeRo
{
    private readonly IDatabaseOperations _databaseOperations;
    private readonly IPanelDataManager _panelDataManager;
    private readonly IVendorFeatures _vendorFeatures;
    private readonly IStatusTracker _statusTracker;
    private readonly IDatabaseOperations _dbOperations;
    private readonly IBiometricDeviceConfigurator _deviceConfigurator;
    private readonly ILicenseManager _licenseManager;
    /// <summary>
    /// Container that ActivatorUtilities uses to build the configurator in each action, so the
    /// configurator type need not be registered itself; its constructor arguments are resolved from
    /// this provider.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly ILicenseDirector _licenseDirector;

    /// <summary>
    /// Source of the timestamp written to a device's LastUpdated after a successful initialization.
    /// </summary>
    private readonly ITimeProvider _timeProvider;

    /// <summary>
    /// The tenant, linking, admin-activity and privilege services go to SydeRo; the rest are
    /// kept in fields for the actions below.
    /// </summary>
    public DeviceConfigurationController(IServiceProvider serviceProvider, ITimeProvider timeProvider, IDatabaseOperations databaseOperations, IMultiTenantConfigurationManager multiTenantConfigurationManager, ILicenseDirector licenseDirector, ILicenseManager licenseManager, ILinkingManager linkingManager, ITenantDatabaseLocator dbLocator, IPanelDataManager panelDataManager, IVendorFeatures vendorFeatures, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IStatusTracker statusTracker, IDatabaseOperations dbOperations) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _licenseManager = licenseManager;
        _serviceProvider = serviceProvider;
        _databaseOperations = databaseOperations;
        _timeProvider = timeProvider;
        _panelDataManager = panelDataManager;
        _vendorFeatures = vendorFeatures;
        _statusTracker = statusTracker;
        _dbOperations = dbOperations;
    }

    #region Device Configuration APIs

    [ServiceReturnType(typeof(GenericFindResponse<BiometricIntegrator>))]
    [HttpGet("/api/BiometricDeviceConfig/{id}")]
    public async Task<ActionResult<BiometricDeviceConfig>>
        GetBiometricDeviceConfiguration([FromRoute] int id)
    {
        // The context is disposed when the action returns, so the loaded device and any saves
        // belong to this request only.
        using var db = await GetDb();
        // The session supplies both the tenant id passed to the configurator and the permissions
        // used by the query filter.
        var session =
            await GetAdminSession();

        // A row survives only if it matches the id, is not soft-deleted, and the session may
        // access its partition and integrator with the view permission, unlike the editing actions. The integrator is included because its type
        // picks the configurator.
        var device = await db.BiometricDevices
                .Where(b => b.Id == id)
                .Include(e=>e.BiometricIntegrator)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.PartitionId,
                    e => e.BiometricIntegratorId, Permissions.View_Biometric_Integration)
                .FirstOrDefaultAsync();

        // A device that does not exist and one the admin may not access both end here with the
        // same not-found error, so the response does not show which case occurred.
        if (device is null)
         return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotFound,
            new[] { "Id" }));

        IBiometricDeviceConfigurator deviceConfigurator;
        // Dispatch on integrator type: a new vendor needs its own case here and in every other
        // action, or its requests get the not-supported error.
        switch (device.BiometricIntegrator.IntegratorType)
        {
            case BiometricIntegratorType.Suprema:
                deviceConfigurator = ActivatorUtilities.CreateInstance<SupremaDeviceConfigurator>(_serviceProvider);
                break;
            default:
                return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotSupported,
            new[] { "Id" }));
        }

        // The configuration comes from the configurator, not the database row; the stored
        // LastUpdated is copied onto it so the caller sees the value this controller sets on
        // initialization and clears on factory reset.
        var result = await deviceConfigurator.GetConfigurationAsync(session.TenantId, id);
        result.LastUpdated = device.LastUpdated;
        return result;
    }

    /// <summary>
    /// Replaces one reader's configuration; the body reaches the configurator without further
    /// checks in this action.
    /// </summary>
    [HttpPut("/api/BiometricDeviceConfig/{id}")]
    public async Task<ActionResult<GenericAddResponse>> UpdateBiometricDeviceConfiguration([FromRoute] int id, [FromBody] BiometricDeviceConfig deviceConfig)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Permissions.Edit_Biometric_Integration is required, so an admin who can view the device but not edit it gets
        // the not-found error.
        var device = await db.BiometricDevices
                .Where(b => b.Id == id)
                .Include(e => e.BiometricIntegrator)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.PartitionId,
                    e => e.BiometricIntegratorId,
                    Permissions.Edit_Biometric_Integration)
                .FirstOrDefaultAsync();

        if (device is null)
            return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotFound,
                new[] { "Id" }));

        IBiometricDeviceConfigurator deviceConfigurator;
        switch (device.BiometricIntegrator.IntegratorType)
        {
            case BiometricIntegratorType.Suprema:
                deviceConfigurator = ActivatorUtilities.CreateInstance<SupremaDeviceConfigurator>(_serviceProvider);
                break;
            default:
                return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotSupported,
                    new[] { "Id" }));
        }

        // The configurator gets the tenant id, the database id of the device and the body as sent;
        // LastUpdated is not changed by an update.
        var result = await deviceConfigurator.UpdateConfigurationAsync(session.TenantId, id, deviceConfig);

        // The response echoes the route id.
        return Ok(new GenericAddResponse { Id = id, Message = "Update successfully done" });
    }

    [HttpPut("/api/BiometricDevice/{id}/Reconnect")]
    public async Task<ActionResult<GenericAddResponse>> Reconnect([FromRoute] int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Reconnecting takes the view permission, not Permissions.Edit_Biometric_Integration.
        var device = await db.BiometricDevices
                .Where(b => b.Id == id)
                .Include(e => e.BiometricIntegrator)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.PartitionId,
                    e => e.BiometricIntegratorId, Permissions.View_Biometric_Integration)
                .FirstOrDefaultAsync();

        if (device is null)
            return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotFound,
                new[] { "Id" }));

        IBiometricDeviceConfigurator deviceConfigurator;
        switch (device.BiometricIntegrator.IntegratorType)
        {
            case BiometricIntegratorType.Suprema:
                deviceConfigurator = ActivatorUtilities.CreateInstance<SupremaDeviceConfigurator>(_serviceProvider);
                break;
            default:
                return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotSupported,
                    new[] { "Id" }));
        }

        // The reader is addressed by its own DeviceId as a string together with the loaded
        // integrator, not by the database id that the read, update and initialize calls use.
        await deviceConfigurator.ReConnectDeviceAsync(session.TenantId, device.DeviceId.ToString(),
            device.BiometricIntegrator);

        return Ok(new GenericAddResponse { Id = id, Message = "Update successfully done" });
    }

    [HttpPost("/api/BiometricDeviceConfig/Initial/{id}")]
    public async Task<ActionResult<GenericAddResponse>> InitializeConfiguration([FromRoute] int id, [FromBody] BiometricDeviceConfig deviceConfig)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Edit permission is required because a successful initialization writes to the device
        // record.
        var device = await db.BiometricDevices
                .Where(b => b.Id == id)
                .Include(e => e.BiometricIntegrator)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.PartitionId,
                    e => e.BiometricIntegratorId,
                    Permissions.Edit_Biometric_Integration)
                .FirstOrDefaultAsync();

        if (device is null)
            return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotFound,
                new[] { "Id" }));

        IBiometricDeviceConfigurator deviceConfigurator;
        switch (device.BiometricIntegrator.IntegratorType)
        {
            case BiometricIntegratorType.Suprema:
                deviceConfigurator = ActivatorUtilities.CreateInstance<SupremaDeviceConfigurator>(_serviceProvider);
                break;
            default:
                return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotSupported,
                    new[] { "Id" }));
        }

        // The configurator reports success as a boolean.
        var result = await deviceConfigurator.InitializeConfigurationAsync(session.TenantId, id, deviceConfig);

        // LastUpdated is stamped only on success; on failure nothing is saved and the same OK body
        // is returned.
        if (result)
        {
            // The device is tracked by this context, so setting the property and calling
            // SaveChangesAsync is enough to store it.
            device.LastUpdated = _timeProvider.Now();
            await db.SaveChangesAsync();
        }


        return Ok(new GenericAddResponse { Id = id, Message = "Update successfully done" });
    }

    [HttpPost("/api/BiometricIntegrators/factoryReset/{id}")]
    public async Task<ActionResult<GenericAddResponse>> FactoryReset([FromRoute] int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var device = await db.BiometricDevices
                .Where(b => b.Id == id)
                .Include(e => e.BiometricIntegrator)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.PartitionId,
                    e => e.BiometricIntegratorId,
                    Permissions.Edit_Biometric_Integration)
                .FirstOrDefaultAsync();

        if (device is null)
            return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotFound,
                new[] { "Id" }));

        IBiometricDeviceConfigurator deviceConfigurator;
        switch (device.BiometricIntegrator.IntegratorType)
        {
            case BiometricIntegratorType.Suprema:
                deviceConfigurator = ActivatorUtilities.CreateInstance<SupremaDeviceConfigurator>(_serviceProvider);
                break;
            default:
                return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotSupported,
                    new[] { "Id" }));
        }

        // Like Reconnect, the reset addresses the reader by DeviceId and the loaded integrator.
        var result = await deviceConfigurator.FactoryReset(session.TenantId, device.DeviceId.ToString(),
        device.BiometricIntegrator);

        // After a successful reset LastUpdated is cleared to null, so a later read returns a null
        // LastUpdated; a failed reset leaves the row unchanged and still returns OK.
        if (result)
        {
            device.LastUpdated = null;
            await db.SaveChangesAsync();
        }

        return Ok(new GenericAddResponse { Id = id, Message = "Update successfully done" });
    }
    #endregion

    #region Mass Configuration
    
    /// <summary>
    /// Starts one configuration job covering every active reader of the integration and returns its
    /// first progress snapshot.
    /// </summary>
    [HttpPost("/api/BiometriAllDeviceConfig/{integrationId}")]
    public async Task<IActionResult> StartAllDeviceConfiguration([FromRoute] int integrationId)
    {
        using var db = await GetDb();
        var session =
            await GetAdminSession();

        // Here the Edit check applies to the integration itself; the filtered Include loads only
        // devices whose DeletedOn is null, so soft-deleted readers are left out of the job.
        var integration = await db.BiometricIntegrators
            .FilterSoftDeleted()
            .Where(b => b.Id == integrationId)
            .Include(b=>b.Devices.Where(d=>d.DeletedOn == null))
            .FilterActorByPermission(session,
                Permissions.Edit_Biometric_Integration)
            .FirstOrDefaultAsync();

        if (integration is null)
            return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotFound,
                new[] { "Id" }));

        // An integration with no active devices gets the same not-found error as a missing one, so
        // no job is started over an empty list.
        if (integration.Devices.Count() <= 0)
            return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotFound,
                new[] { "Id" }));

        IBiometricDeviceConfigurator deviceConfigurator;
        switch (integration.IntegratorType)
        {
            case BiometricIntegratorType.Suprema:
                deviceConfigurator = ActivatorUtilities.CreateInstance<SupremaDeviceConfigurator>(_serviceProvider);
                break;
            default:
                return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotSupported,
                    new[] { "Id" }));
        }

        // The device list is copied into a List and passed with the integration; each field of the
        // returned job snapshot is copied into StartJobResponse.
        var result = await deviceConfigurator.StartConfigureAllAsync(session.TenantId, integration.Devices.ToList(),
            integration);


        return Ok(new StartJobResponse
        {
            JobId = result.JobId,
            Status = result.Status,
            Total = result.Total,
            Succeeded = result.Succeeded,
            Failed = result.Failed,
            Percent = result.Percent
        });
    }

    /// <summary>
    /// Polls the mass-configuration job of one integration; only the tenant id and the integration
    /// are passed, so no devices are loaded.
    /// </summary>
    [HttpGet("api/BiometricIntegrators/{integrationId}/checkConfigJob")]
    public async Task<IActionResult> CheckConfigurationJob([FromRoute] int integrationId)
    {
        using var db = await GetDb();
        var session =
            await GetAdminSession();

        // Polling takes the view permission, while starting a job requires Edit.
        var integration = await db.BiometricIntegrators
            .FilterSoftDeleted()
            .Where(b => b.Id == integrationId)
            .FilterActorByPermission(session, Permissions.View_Biometric_Integration)
            .FirstOrDefaultAsync();

        if (integration is null)
            return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotFound,
                new[] { "Id" }));

        IBiometricDeviceConfigurator deviceConfigurator;
        switch (integration.IntegratorType)
        {
            case BiometricIntegratorType.Suprema:
                deviceConfigurator = ActivatorUtilities.CreateInstance<SupremaDeviceConfigurator>(_serviceProvider);
                break;
            default:
                return await ReturnValidationError(new ValidationResult(Validation.BiometricIntegratorNotSupported,
                    new[] { "Id" }));
        }

        var result = await deviceConfigurator.ChechkConfigureAllAsync(session.TenantId, integration);
        // A null result is passed to Ok; with the default ASP.NET Core output formatters a null
        // value is sent as 204 No Content, not as an error.
        if(result == null)
            return Ok(result);

        return Ok(new StartJobResponse
        {
            JobId = result.JobId,
            Status = result.Status,
            Total = result.Total,
            Succeeded = result.Succeeded,
            Failed = result.Failed,
            Percent = result.Percent
        });
    }

    /// <summary>
    /// Response shape for both starting and polling a mass-configuration job; both actions fill
    /// every property from the configurator's result.
    /// </summary>
    public class StartJobResponse
    {
        public Guid JobId { get; set; }
        /// <summary>
        /// InProgress is only the initializer; both actions overwrite it with the configurator's
        /// status.
        /// </summary>
        public ConfigurationJobState Status { get; set; } = ConfigurationJobState.InProgress;
        public int Total { get; set; }
        public int Succeeded { get; set; }
        public int Failed { get; set; }
        /// <summary>
        /// Percent is copied from the configurator as is; this class does not compute it from
        /// Total, Succeeded and Failed.
        /// </summary>
        public int Percent { get; set; }
    }
    #endregion
}

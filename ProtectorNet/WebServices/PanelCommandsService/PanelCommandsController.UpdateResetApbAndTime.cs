/*
 * Three endpoints that each look up one non-deleted panel by MAC address, limited to panels the
 * admin session may act on, and return 404 with the requested MAC when none matches. The update
 * endpoint requires the session's customer to exist. Unless licensing is disabled, it checks
 * system totals against license limits, then picks a push path by panel kind, logs the update and
 * saves once. The anti-passback and time endpoints only send a request over the web link for the
 * matched panel, then answer with its stored MAC.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.ByteTable;
using CommonValidators;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lang;
using ProtectorNet.Assa.Session;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;
using ProtectorNet.Licensing;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Controllers.SchlageServerService;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Licensing.Abstract;

namespace ProtectorNet.WebServices.PanelCommandsService;

public partial class PanelCommandsController : SydeRo
{
    [RequiresAccessToAnyPartition(Permissions.Update_Panel)]
    [HttpPost("/api/PanelCommands/{macAddress}/Update")]
    [IgnoreLicenseRequestFilter]
    public async Task<ActionResult<UpdatePanelsResponse>> UpdatePanel([FromRoute, MacAddressValidator] string macAddress, [FromQuery] bool forceUpdate = false)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        // Both sides are lowered before comparing, so a route value "AA:BB:CC:DD:EE:FF" matches a
        // stored "aa:bb:cc:dd:ee:ff".
        var record = await db.Panels
            .FilterActorByPermission(session, Permissions.Update_Panel)
            .Include(e => e.Site)
            .FilterSoftDeleted()
            .Where(a => a.PanelMacAddress.ToLower() == macAddress.ToLower())
            .FirstOrDefaultAsync();

        if (record == null)
        {
            return new NotFoundObjectResult(macAddress);
        }

        // A missing customer ends the request with a validation error before any license check or
        // push.
        Customer? customer = await db.Customers
            .Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
        
        if (customer == null)
        {
            return await ReturnValidationError(new ValidationResult(Validation.CustomerNotFound));
        }

        var licStatus = await _licenseDirector.GetLicense(session.TenantId, customer, false);

        // When the license reports Error, every capacity check is skipped and the update
        // goes ahead.
        var enforceCapacityLimits = licStatus.Status != LicenseStatus.Error;
        if (enforceCapacityLimits)
        {
            var doorCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Doors);
            var elevatorCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Elevators);
            // The sum covers every non-deleted panel of these two models, not only this one and
            // without the permission filter. Panels with 3 and 5 expanders give 8, which fails a
            // limit of 6.
            var ioExpandersCount = await db.Panels
                .FilterSoftDeleted()
                .Where(e => (e.PanelModel == "POE-IO-64" || e.PanelModel == "PRS-IO-Master") && e.NumberOfIO8Expanders > 0)
                .SumAsync(a => a.NumberOfIO8Expanders);
            var locksetCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Locksets);

            // Checks run in order doors, elevators, IO expanders, and only the first exceeded
            // limit is reported. The comparison is strictly greater, so a count equal to the limit
            // passes.
            if (doorCount > licStatus.NumberOfDoorsSupported)
            {
                return await ReturnValidationError(macAddress, new ValidationResult(string.Format(Validation.MaxItemsWhenUpdating, licStatus.NumberOfDoorsSupported, SystemWide.Doors, SystemWide.Doors)));
            }
            if (elevatorCount > licStatus.NumberOfElevators)
            {
                return await ReturnValidationError(macAddress, new ValidationResult(string.Format(Validation.MaxItemsWhenUpdating, licStatus.NumberOfElevators, SystemWide.Elevators, SystemWide.Elevators)));
            }
            if (ioExpandersCount > licStatus.NumberOfIOExpanders)
            {
                return await ReturnValidationError(macAddress, new ValidationResult(string.Format(Validation.MaxItemsWhenUpdating, licStatus.NumberOfIOExpanders, SystemWide.IOExpanders, SystemWide.IOExpanders)));
            }
        }


        var response = new UpdatePanelResponse(record.PanelMacAddress);

        // Engage gateways are chosen by model string, but lockset cleanup runs only when the
        // entity is also a SchlageGateway. The gateway update is sent either way.
        if (record.PanelModel == "Engage-Gateway")
        {
            if (record is SchlageGateway schlageGateway)
            {
                var removedLocks = await SchlageLocksetCleanup.RemoveLocksetsDeletedInEngageAsync(
                    db, _engageLink, _engageCloudService, _credentialConverter, _logger, session.TenantId, schlageGateway);

                // An extra Updated entry is written only when at least one lockset was removed. It
                // is saved together with the PanelUpdated entry at the end.
                if (removedLocks.Count > 0)
                    _adminActivityFactory.Create(db, schlageGateway, ActivityType.Updated);
            }

            await _engageLink.UpdateGateway(session.TenantId, record.Id);
        }
        else
        {
            // Third-party lockset gateway — if it has an IntegrationConfigId, trigger integration device sync
            if (record is LocksetIntegrationGateway locksetGateway && locksetGateway.IntegrationConfigId.HasValue)
            {
                // If no config row holds this id, no sync starts, yet the PanelUpdated entry is
                // still written below.
                var integrationKey = await db.LocksetIntegrationConfigs
                    .Where(c => c.Id == locksetGateway.IntegrationConfigId.Value)
                    .Select(c => c.IntegrationKey)
                    .FirstOrDefaultAsync();

                if (integrationKey != null)
                    await _integarationUpdateStarter.StartConfigureGatewayAsync(
                        session.TenantId,
                        IntegrationKey.From(integrationKey),
                        locksetGateway.IntegrationConfigId.Value,
                        locksetGateway.ExternalDeviceId,
                        session.UserName,
                        CancellationToken.None);
            }
            else
            {
                // Panels that are neither Engage gateways nor integration gateways with a config
                // id end up here. This is the only path that uses forceUpdate.
                await _byteTableDirector.GenerateTablesForPanel(session.TenantId, true, forceUpdate, record);

            }


        }

        // Every path that reaches here logs PanelUpdated. A failure thrown by an earlier push
        // skips this entry and the save.
        _adminActivityFactory.Create(db, record, ActivityType.Updated);

        // One save commits the activity entries along with any changes the Engage cleanup made
        // through this context.
        await db.SaveChangesAsync();

        // The stored MAC is returned, so its casing comes from the database rather than the route.
        return new OkObjectResult(new UpdatePanelResponse(record.PanelMacAddress));
    }

    [RequiresAccessToAnyPartition(Permissions.View_Panels)]
    [HttpPost("/api/PanelCommands/{macAddress}/ResetAllAPB")]
    [IgnoreLicenseRequestFilter]
    public async Task<ActionResult<ResetAllAPBResponse>> ResetAPB([FromRoute, MacAddressValidator] string macAddress)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        var record = await db.Panels
            .FilterActorByPermission(session, Permissions.View_Panels)
            .FilterSoftDeleted()
            .Where(a => a.PanelMacAddress.ToLower() == macAddress.ToLower())
            .FirstOrDefaultAsync();

        if (record == null)
        {
            return new NotFoundObjectResult(macAddress);
        }

        // The request is handed to the web link, and success is returned without a database write
        // or activity entry.
        _webLink.ResetAllAPB(session.TenantId, record.PanelMacAddress);

        return new OkObjectResult(new ResetAllAPBResponse(record.PanelMacAddress));
    }

    [RequiresAccessToAnyPartition(Permissions.View_Panels)]
    [HttpPost("/api/PanelCommands/{macAddress}/GetTime")]
    [IgnoreLicenseRequestFilter]
    public async Task<ActionResult<GetTimeResponse>> GetPanelTime([FromRoute, MacAddressValidator] string macAddress)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        var record = await db.Panels
            .FilterActorByPermission(session, Permissions.View_Panels)
            .FilterSoftDeleted()
            .Where(a => a.PanelMacAddress.ToLower() == macAddress.ToLower())
            .FirstOrDefaultAsync();

        if (record == null)
        {
            return new NotFoundObjectResult(macAddress);
        }

        // The reply holds only the panel's MAC. This method neither waits for nor returns the
        // panel's time.
        _webLink.GetPanelTime(session.TenantId, record.PanelMacAddress);

        return new OkObjectResult(new GetTimeResponse(record.PanelMacAddress));
    }
}

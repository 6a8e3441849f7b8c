/*
 * Handles an authenticated PUT that applies a list of named property changes to one panel visible
 * to the caller. Expander requests are first checked against the panel type and the tenant
 * licence. A new MAC address is upper-cased, and a Wi-Fi passphrase is encrypted before any
 * property is bound. Binding then runs per concrete panel type with MAC, name and site checks, and
 * logs an admin activity. After the model validates, the changes are saved, a panel whose MAC
 * changed is disconnected, and tamper status, message cache and panel features are refreshed.
 */
namespace ProtectorNet.WebServices.PanelsService;

using System.ComponentModel.DataAnnotations;
using Controllers;
using Controllers.Gen1;
using Controllers.Gen1.Abstract;
using Controllers.Gen1.Status;
using Db;
using ModelBinder;
using ProtectorNet.Lang;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

/// <summary>
/// Controller to handle the panels
/// </summary>
/// <response code="400">There was an error validating request. We ran into a bad data, query param, body element etc. See RESPONSE body for error details and correct query parameters.</response>
/// <response code="401">Authentication error - authentication failure or authentication token expired. Re-authenticate and try again. Refer to Return Codes section for more information.</response>
/// <response code="403">You are authenticated but don't have sufficient rights to access the requested</response>
/// <response code="500">Internal server error. We don't know what happened so we don't send back any response. Please contact support.</response>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public partial class PanelsController : SydeRo
{
    /// <summary>
    /// Update the Panel
    /// </summary>
    /// <remarks>
    /// This service updates minus readers.
    /// 
    ///     Powered By ProtectorNet&#x2122;
    /// </remarks>
    /// <response code="200">Panel updated.</response>
    [RequiresAccessToAnyPartition(Permissions.Update_Panel)]
    [HttpPut("/api/Panels/{id}")]
    public async Task<ActionResult<GenericUpdateResponse>> UpdatePanel(
        [FromRoute] int id,
        [FromBody] GenericUpdateRequest request)
    {
        // The context is disposed when the method returns, so every query and the save below share
        // this one context and its change tracking.
        await using var db = await GetDb();
        var session = await GetAdminSession();

        // Only panels on non-deleted sites that the session may update, and that are not
        // themselves deleted, can match; a panel outside the caller's permissions is treated the
        // same as a missing one.
        var panel =
            await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterActorByPermission(session, Permissions.Update_Panel)
                .Include(e => e.Readers)
                .FilterSoftDeleted()
                .Where(a => a.Id == id).FirstOrDefaultAsync();
        Customer customer = await db.Customers.Where(a =>
            a.Id == session.CustomerId).FirstAsync();

        // Returns 404 with the requested id when no permitted panel matched.
        if (panel is null || customer is null) return NotFound(id);

        var panelModel = await _panelModelManager.FindPanelModel(panel.PanelModel);
        // Set before binding so the forced encryption mode is saved together with the requested
        // changes.
        if (_byteTableOptions.ForcePanelEncryption) panel.AesFlag = AESMode.Enabled256Bit;

        // The licence and the expander totals are only loaded when the request touches the IO8
        // expander count.
        if (request.Properties.Any(e => e.Name == nameof(HardwarePanel.NumberOfIO8Expanders)))
        {
            var license = await _licenseDirector.GetLicense(session.TenantId, customer, false);
            var expanders =
                await db.Panels.BindCustomer(customer.Id).FilterSoftDeleted().Has().SupportForExpanders().SumAsync(e => e.NumberOfIO8Expanders);

            var io8ExpandersValue = request.Properties.FirstOrDefault(e =>
                e.Name == nameof(HardwarePanel.NumberOfIO8Expanders));
            // The raw property value is converted to an int; a value that cannot be converted
            // throws here instead of producing a validation error.
            var io8ExpanderCount = Convert.ToInt32(io8ExpandersValue.Value);

            // Example: a request for 5 expanders on a panel that is both PRS and a door panel is
            // rejected, while 4 is allowed.
            if (io8ExpanderCount > 4 && panel.Is().PRS() && panel.Is().Door())
                return await ReturnValidationError(request, new[]
                {
                    new ValidationResult(Validation.ExpanderLimit4,
                        new[] { nameof(HardwarePanel.NumberOfIO8Expanders) })
                });

            var newIo8Expanders = io8ExpanderCount - panel.NumberOfIO8Expanders;

            // Only IO panels with an onboard PSU, or IO-classified gateway panels, are counted
            // against the licence; other panel models skip the licence check.
            var isInstalledPanel = panelModel.FirmwareDeviceType == FirmwareDeviceType.IO64 ||
                                   (panelModel.FirmwareDeviceType == FirmwareDeviceType.PRSMaster &&
                                    panelModel.PanelType == PanelClassification.InputOutput);
            if (isInstalledPanel)
            {
                // Sums expanders over all non-deleted panels of the two listed models, without a
                // customer filter.
                var hardwareExpanders = await db.Panels.FilterSoftDeleted()
                    .Where(e => (e.PanelModel == "POE-IO-64" || e.PanelModel == "PRS-IO-Master")
                                && e.NumberOfIO8Expanders > 0)
                    .SumAsync(a => a.NumberOfIO8Expanders);

                // Example: 6 expanders already recorded on those models plus a requested 3 gives
                // 9, which exceeds a licence of 8 and returns the formatted licence error.
                if (hardwareExpanders + io8ExpanderCount >
                    license.NumberOfIOExpanders) // we must allow the current Panel to have the at least amount of defined IO8 expanders
                    return await ReturnValidationError(request, new[]
                    {
                        new ValidationResult(
                            string.Format(Validation.LicenseMaxIOExpanders, license.NumberOfIOExpanders))
                    });
            }
        }

        string macAddress = null;
        if (request.Properties.Any(e => e.Name == nameof(HardwarePanel.PanelMacAddress)))
        {
            // Upper-casing the request value itself means the stored MAC and the comparison below
            // both use the upper-case form, e.g. "aa:bb" becomes "AA:BB".
            var macProperty = request.Properties.First(e => e.Name == nameof(HardwarePanel.PanelMacAddress));
            macProperty.Value = macProperty.Value?.ToString()?.ToUpper();
            // Keeps the old MAC only when it differs from the requested one, so the disconnect
            // after saving targets the address the panel was connected under.
            if (macProperty.Value?.ToString() != panel.PanelMacAddress)
                macAddress = panel.PanelMacAddress;

            // Drops the cache entry keyed by the MAC held before binding.
            _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::Panel::{panel.PanelMacAddress}");
        }

        try
        {
            // Only these five panel types are bound; any other type skips binding and activity
            // logging and goes straight to the checks and save below.
            if (panel is DoorPanel doorPanel)
            {
                if (request.Properties.Where(a => a.Name == "WifiPassphrase").Any())
                {
                    var item = request.Properties.Where(a => a.Name == "WifiPassphrase").First();
                    // An empty or missing passphrase is replaced with a placeholder, so the value
                    // that gets stored is always an encrypted, non-empty string.
                    if (item.Value is null || string.IsNullOrEmpty(item.Value.ToString()))
                        item.Value = "Not Set";
                    item.Value = item.Value.ToString().AsEncrypted();
                }

                // Binds the request properties onto the panel, running the custom checks for MAC,
                // name, site and motion; a failing check surfaces as the exception caught below.
                await ProtectorNet.ModelBinder.ModelBinder.Bind(doorPanel, request.Properties, db,
                    // mac address
                    ModelBinderCustomCheck<DoorPanel, MainDatabaseContext>.Create(a => a.PanelMacAddress, ValidateMacAddress),
                    // name
                    ModelBinderCustomCheck<DoorPanel, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName),
                    // site id
                    ModelBinderCustomCheck<DoorPanel, MainDatabaseContext>.Create(a => a.SiteId, ValidateSiteId),
                    // integrated motion enabled
                    ModelBinderCustomCheck<DoorPanel, MainDatabaseContext>.Create(a => a.IntegratedMotionEnabled, ValidateMotion));

                // Records the update activity in the same context, so it is only persisted if the
                // save below runs.
                _adminActivityFactory.Create(db, doorPanel, ActivityType.Updated);
            }
            else if (panel is SchlageGateway schlageGateway)
            {
                await ProtectorNet.ModelBinder.ModelBinder.Bind(schlageGateway, request.Properties, db,
                    // mac address
                    ModelBinderCustomCheck<SchlageGateway, MainDatabaseContext>.Create(a => a.PanelMacAddress, ValidateMacAddress),
                    // name
                    ModelBinderCustomCheck<SchlageGateway, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName),
                    // site id
                    ModelBinderCustomCheck<SchlageGateway, MainDatabaseContext>.Create(a => a.SiteId, ValidateSiteId));

                _adminActivityFactory.Create(db, schlageGateway, ActivityType.Updated);
            }
            else if (panel is LocksetIntegrationGateway integrationGateway)
            {
                await ProtectorNet.ModelBinder.ModelBinder.Bind(integrationGateway, request.Properties, db,
                    // mac address
                    ModelBinderCustomCheck<LocksetIntegrationGateway, MainDatabaseContext>.Create(a => a.PanelMacAddress, ValidateMacAddress),
                    // name
                    ModelBinderCustomCheck<LocksetIntegrationGateway, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName),
                    // site id
                    ModelBinderCustomCheck<LocksetIntegrationGateway, MainDatabaseContext>.Create(a => a.SiteId, ValidateSiteId));

                _adminActivityFactory.Create(db, integrationGateway, ActivityType.Updated);
            }
            else if (panel is ElevatorPanel elevatorPanel)
            {
                await ProtectorNet.ModelBinder.ModelBinder.Bind(elevatorPanel, request.Properties, db,
                    // mac address
                    ModelBinderCustomCheck<ElevatorPanel, MainDatabaseContext>.Create(a => a.PanelMacAddress, ValidateMacAddress),
                    // name
                    ModelBinderCustomCheck<ElevatorPanel, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName),
                    // site id
                    ModelBinderCustomCheck<ElevatorPanel, MainDatabaseContext>.Create(a => a.SiteId, ValidateSiteId));

                _adminActivityFactory.Create(db, elevatorPanel, ActivityType.Updated);
            }
            else if (panel is IOPanel ioPanel)
            {
                await ProtectorNet.ModelBinder.ModelBinder.Bind(ioPanel, request.Properties, db,
                    // mac address
                    ModelBinderCustomCheck<IOPanel, MainDatabaseContext>.Create(a => a.PanelMacAddress, ValidateMacAddress),
                    // name
                    ModelBinderCustomCheck<IOPanel, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName),
                    // site id
                    ModelBinderCustomCheck<IOPanel, MainDatabaseContext>.Create(a => a.SiteId, ValidateSiteId));

                _adminActivityFactory.Create(db, ioPanel, ActivityType.Updated);
            }
        }
        catch (InvalidPropertyValidationException exp)
        {
            // Returns a validation error built from the single failed check; nothing has been
            // saved at this point.
            return await ReturnValidationError(request, new[] { exp.ValidationResult });
        }

        // if the installed state was changed, clear the hw cache to force us to load it again
        if (request.Properties.Any(e => e.Name == "Installed"))
        {
            // Runs after binding, so the MAC key below is the new address when the request changed
            // it.
            _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::Panel::{panel.Id}");
            _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::Panel::{panel.PanelMacAddress}");
        }

        // When the bound panel passes validation, it is saved and the runtime state is refreshed;
        // otherwise the results collected by Validate are returned.
        if (Validate(panel))
        {
            var changes = await db.SaveChangesAsync();

            if (!string.IsNullOrEmpty(macAddress))
                // disconnect the panel if it's connected
                try
                {
                    // Any failure to disconnect is swallowed, so the response still reports the
                    // save that already succeeded.
                    _webLink.DisconnectPanel(session.TenantId, macAddress);
                }
                catch
                {
                    // suppress the error connecting to the panel
                } // disconnect the panel if mac address was changed.

            // The tamper adjustment applies only when a status entity is tracked for this panel.
            if (_statusTracker.Get(session.TenantId, StatusEntityCategory.Panel,
                    panel.Id) is PanelStatusEntity panelStatus)
                if (panelStatus.Tamper == TamperStatus.NotSupported && !panel.TamperSensorEnabled)
                    panelStatus.Tamper = TamperStatus.Normal;

            // Clears the cached message data for this panel so later messages pick up the saved
            // values.
            _messageGenerator.ClearCacheEntry(session.TenantId, $"Panel::{panel.Id}");

            // Recomputes the cached feature set from the saved panel for this tenant.
            await _featureCache.UpdatePanelFeaturesAsync(session.TenantId, panel.Id);

            return Ok(new GenericUpdateResponse
            {
                Changes = changes,
                Id = id
            });
        }

        // A Schlage gateway that fails validation is still saved and returns success, but it skips
        // the disconnect, status and cache refresh steps.
        if (panel is SchlageGateway)
        {
            // Changing gateway mac address does not save change (Saves lockset to database)
            var changes = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse
            {
                Changes = changes,
                Id = id
            });
        }

        // Returns every result gathered by the failed Validate call; the pending changes are not
        // saved.
        return await ReturnValidationError(request, LastValidationResults.ToArray());
    }
}

/*
 * Updates the input and relay settings of one door panel that the caller may access, then saves
 * them as a single admin update. The panel is loaded with its input and relay rows. Request
 * entries are matched to those rows by Id and copied onto them in place, and each row that really
 * changed gets its own activity record and cache clear. A strike-relay rule, the door IO checks
 * and panel validation then run in that order. Any failure returns before the save, so in-memory
 * edits are dropped with the context.
 */
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.IO;
using System.Linq;
using ProtectorNet.Database;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Primitives;
using ProtectorNet.Cameras.Abstract;
using LinqKit;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lockset.Schlage.Common;

using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.PanelsService;

/// <summary>
/// Get panels
/// </summary>
public partial class PanelsController : SydeRo
{
    /// <summary>
    /// Update POE settings
    /// </summary>
    [RequiresAccessToAnyPartition(Db.Permissions.Manage_Panel_IO)]
    [HttpPut("/api/Panels/{panelId}/ODMIO")]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateODMIO([FromRoute] int panelId, [FromBody] UpdateDoorIO request)
    {
        // The context is disposed when the method ends, on every return path, early validation
        // errors included.
        using var db = await GetDb();
        var adminSession = await GetAdminSession();
        // Panels are reached only through sites that aren't soft-deleted, filtered by permission,
        // and limited to door panels. A panel the caller can't see therefore gives the same
        // PanelNotFound error as a missing one. Both IO collections are included so the loops
        // below work on loaded rows.
        var accCtrl = 
            await db
                .Sites
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterActorByPermission(adminSession, Db.Permissions.Manage_Panel_IO)
                .Where(t => t is DoorPanel)
                .Include(t => t.InputConfigurationItems)
                .Include(t => t.RelayConfigurationItems)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == panelId);
        if (accCtrl == null)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.PanelNotFound));
        }

        // The model's Name decides below whether a strike relay is required.
        var panelModel = await _panelModelManager.FindPanelModel(accCtrl.PanelModel);

        // Only ODM inputs with an index above zero and a default usage other than Disable can
        // change. Other inputs keep their settings even when the request names them.
        foreach (var existingInput in accCtrl.InputConfigurationItems.OfType<ODMInputConfiguration>().Where(a => a.IndexOnPanel > 0 && a.DefaultInputUsage != IOInputUsage.Disable))
        {
            // Matching is by row Id, not by position. Inputs missing from the request keep their
            // settings, and if an Id is repeated, the first entry wins.
            var input = request.Inputs.Where(a => existingInput.Id == a.Id).FirstOrDefault();

            if (input is not null)
            {
                // Every field is copied from the request. A missing name falls back to the index,
                // so index 3 becomes "Input 3".
                existingInput.DoNotReportEvents = input.DoNotReportEvents;
                existingInput.DoorIndex = input.DoorIndex;
                existingInput.InputActionCodeVal = input.InputActionCodeVal;
                existingInput.InputTarget = input.InputTarget;
                existingInput.InputUsageVal = (byte)input.InputUsageVal;
                existingInput.IsInverted = input.IsInverted;
                existingInput.IsSupervised = input.IsSupervised;
                (existingInput as PanelInputConfiguration).Name = input.Name ?? $"Input {existingInput.IndexOnPanel}";
                existingInput.DetectionTime = input.DetectionTime;
                // Missing second-action fields fall back to Do_nothing, target 0 and No_Condition.
                existingInput.InputAction2Code = input.InputAction2Code ?? InputActionCodeOld.Do_nothing;
                existingInput.InputAction2StartDelay = input.InputAction2StartDelay;
                existingInput.InputAction2Target = input.InputAction2Target ?? 0;
                existingInput.InputActionCondition = input.InputActionCondition ?? POEActionCondition.No_Condition;
                existingInput.SoftwareInput = input.SoftwareInput;
                existingInput.SoftwareInputInitValue = input.SoftwareInputInitValue;
                existingInput.UseLinkedInput = input.UseLinkedInput;
                existingInput.UseLinkedRelay = input.UseLinkedRelay;
                existingInput.LinkedIOIndex = input.LinkedIOIndex;

                // Unchanged means the copied values matched the stored ones, so no activity is
                // logged and no cache is cleared for that input.
                var ioChanges = FindChanges<PanelInputConfiguration, int>(db, existingInput.Id, a => a.Entity.Id);

                if (ioChanges.State != EntityState.Unchanged)
                {
                    _adminActivityFactory.Create(db, existingInput, ActivityType.Modified);
                    // The key is built from the row Id, so input 17 clears "Input::17".
                    _messageGenerator.ClearCacheEntry(adminSession.TenantId, $"Input::{existingInput.Id.ToString()}");
                }
            }
        }

        // Relays are filtered only on default usage, with no index check.
        foreach (var existingRelay in accCtrl.RelayConfigurationItems.OfType<ODMRelayConfiguration>().Where(a => a.DefaultRelayUsage != IORelayUsage.Disable))
        {
            var relay = request.Relays.Where(a => existingRelay.Id == a.Id).FirstOrDefault();

            if (relay is not null)
            {
                // Relay names count from one, so a nameless relay at index 0 becomes "Relay 1".
                existingRelay.DoNotReportEvents = relay.DoNotReportEvents;
                existingRelay.DoorIndex = relay.DoorIndex;
                existingRelay.IsNormallyClosed = relay.IsNormallyClosed;
                existingRelay.RelayUsageVal = (byte)relay.RelayUsageVal;
                (existingRelay as PanelRelayConfiguration).Name = relay.Name ?? $"Relay {existingRelay.IndexOnPanel + 1}";
                existingRelay.Protected = relay.Protected;
                existingRelay.ResetValue = relay.ResetValue;

                var ioChanges = FindChanges<PanelRelayConfiguration, int>(db, existingRelay.Id, a => a.Entity.Id);

                if (ioChanges.State != EntityState.Unchanged)
                {
                    _adminActivityFactory.Create(db, existingRelay, ActivityType.Modified);
                    _messageGenerator.ClearCacheEntry(adminSession.TenantId, $"Relay::{existingRelay.Id.ToString()}");
                }
            }
        }

        string[] requireStrikeRelayToBeSelected = { "POE-ODM-X", "POE-ODM-M", "POE-ODM-XW", "POE-ODM-MW", "POE-TDM" };
        // For the five listed models, at least one relay on the panel, of any subtype, must have
        // Door_Strike usage after the edits above. Every other model passes this check.
        var usingStrikeRelay = !requireStrikeRelayToBeSelected.Contains(panelModel.Name) || accCtrl.RelayConfigurationItems.Where(a => a.RelayUsageVal == (byte)IORelayUsage.Door_Strike).Any();

        if (!usingStrikeRelay)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.DoorStrikeRequired));
        }

        // All door IO errors are returned together in one response.
        var errors = ValidatePOEDoor(accCtrl.InputConfigurationItems.OfType<ODMInputConfiguration>(), accCtrl.RelayConfigurationItems.OfType<ODMRelayConfiguration>());

        if (errors.Count() > 0)
        {
            return await ReturnValidationError(request, errors.ToArray());
        }
        else
        {

            // Panel-level validation comes last, and its failures are read from
            // LastValidationResults.
            if (Validate(accCtrl))
            {
                // This single save writes all edits, and its change count goes into the response.
                var changesCount = await _adminActivityFactory.SaveLinked(db, accCtrl, ActivityType.UpdatedIO);
                // Panel 42 clears "Panel::42", and the panel's features are refreshed after that.
                _messageGenerator.ClearCacheEntry(adminSession.TenantId, $"Panel::{accCtrl.Id.ToString()}");
                await _featureCache.UpdatePanelFeaturesAsync(adminSession.TenantId, accCtrl.Id);
                return new OkObjectResult(new GenericUpdateResponse { Changes = changesCount, Id = panelId });
            }
            else
            {
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }
        }
    }
}

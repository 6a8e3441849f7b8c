/*
 * Handles a PATCH that rewrites the input and relay settings of one door panel. It loads the panel
 * with its IO items, copies matching request entries onto them, and logs activity and clears the
 * cache for each changed item. It then runs a door strike check for listed models, the POE door
 * rules and general validation. Only when all pass does it save the linked changes and clear the
 * panel's cache entry.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.Notifications.MessageGenerator;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController : SydeRo
    {

        /// <summary>
        /// Updates a panel's settings.
        /// </summary>
        /// <param name="panelId">The panel to update.</param>
        /// <param name="request">The panel update.</param>
        /// <returns></returns>
        [Authorize(Policy = "A:65")]
        [Authorize(Policy = "A:129")]
        [HttpPatch("{panelId}")]
        public async Task<ActionResult<GenericUpdateResponse>> SaveIODoorPanel(
            int panelId, [FromBody] UpdateDoorIO request)
        {
            // The `using` declaration disposes the context when the method returns, so tracked
            // edits on early-return paths are never saved by this method.
            using var dbContext = await GetDb();
            var adminSession = await GetAdminSession();
            // A panel on a soft-deleted site, a deleted panel, a non-door panel and a panel the
            // admin lacks Admin or Write permission for all yield null. Each of these gets the
            // same PanelNotFound error.
            var panelData = await dbContext.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterActorByPermission(adminSession, Permissions.Admin | Permissions.Write)
                .Where(p => p is DoorPanel).Include(a => a.InputConfigurationItems)
                .Include(a => a.RelayConfigurationItems).FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == panelId);
            if (panelData == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.PanelNotFound));
            }
            // The model is needed only for the door strike check further down.
            var existingPanelModel = await _panelModelManager.FindPanelModel(panelData.PanelModel);

            // Update Input parameters
            foreach (var existingInput in panelData.InputConfigurationItems.OfType<ODMInputConfiguration>()
                .Where(a => a.IndexOnPanel > 0 && a.DefaultInputUsage != IOInputUsageOld.NotConfigured))
            {
                // Request entries are matched by index, and the first match wins if duplicates
                // exist. Inputs with no matching entry keep their current values. Entries for
                // index 0 or NotConfigured inputs are ignored by the filter above.
                var input = request.Inputs.Where(a => a.IndexOnODMPanel == existingInput.IndexOnPanel)
                    .FirstOrDefault();
                if (input != null)
                {
                    existingInput.DoNotReportEvents = input.DoNotReportEvents;
                    existingInput.DoorIndex = input.DoorIndex;
                    existingInput.InputActionCodeVal = (int)input.InputActionCodeVal;
                    existingInput.InputTarget = input.InputTarget;
                    existingInput.InputUsageVal = (byte)input.InputUsageVal;
                    existingInput.IsInverted = input.IsInverted;
                    existingInput.IsSupervised = input.IsSupervised;
                    // The default name uses the index unchanged, so index 3 gives "Input 3". The
                    // relays below add one, so index 0 gives "Relay 1".
                    existingInput.Name = input.Name ?? $"Input {existingInput.IndexOnPanel}";

                    var entry = FindChanges<PanelInputConfiguration, int>(
                        dbContext, existingInput.Id, a => a.Entity.Id);
                    // Activity logging and cache clearing happen only when the tracker sees a
                    // modified entry. Resubmitting identical values therefore records nothing for
                    // that input.
                    if (entry.State != EntityState.Unchanged)
                    {
                        _adminActivityFactory.Create(dbContext,
                        existingInput,
                        ActivityType.ConfigChange);
                        // Each changed input has its own cache key, so only that input's entry is
                        // dropped.
                        _messageGenerator.ClearCacheEntry(adminSession.TenantId, $"Input::{existingInput.Id}");
                    }
                }
            }

            // Update Relay parameters
            foreach (var existingRelay in panelData.RelayConfigurationItems.OfType<ODMRelayConfiguration>()
                .Where(a => a.DefaultRelayUsage != IORelayUsageOld.NotConfigured))
            {
                // Unlike inputs, relays have no index filter, so index 0 relays can be updated.
                var relay = request.Relays.Where(a => a.IndexOnODMPanel == existingRelay.IndexOnPanel)
                    .FirstOrDefault();
                if (relay != null)
                {
                    existingRelay.DoNotReportEvents = relay.DoNotReportEvents;
                    existingRelay.DoorIndex = relay.DoorIndex;
                    existingRelay.IsNormallyClosed = relay.IsNormallyClosed;
                    existingRelay.RelayUsageVal = (byte)relay.RelayUsageVal;
                    existingRelay.Name = relay.Name ?? $"Relay {(existingRelay.IndexOnPanel + 1)}";
                    existingRelay.GlobalExternalBuzzer = relay.GlobalExternalBuzzer;
                    existingRelay.GlobalExternalBuzzerDisableHeldOpen = relay.GlobalExternalBuzzerDisableHeldOpen;

                    var entry = FindChanges<PanelRelayConfiguration, int>(
                        dbContext, existingRelay.Id, a => a.Entity.Id);
                    // As with inputs, only relays whose assigned values actually changed are
                    // logged and uncached.
                    if (entry.State != EntityState.Unchanged)
                    {
                        _adminActivityFactory.Create(dbContext,
                        existingRelay,
                        ActivityType.ConfigChange);
                        _messageGenerator.ClearCacheEntry(adminSession.TenantId, $"Relay::{existingRelay.Id}");
                    }
                }
            }
            string[] models = new string[]
            {
                               "POE-ODM-X", "POE-ODM-M", "POE-ODM-XW", "POE-ODM-MW", "POE-TDM"
            };
            // The check reads the relay values after the updates above. A request that moves the
            // only relay with usage value 1 to another usage is therefore rejected for these
            // models.
            if (models.Contains(existingPanelModel.Name) && !panelData.RelayConfigurationItems.Where(a => a.RelayUsageVal == 1).Any())
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.DoorStrikeRequired));
            }

            // Both sets of items pass here, including ones the loops skipped.
            var validationRes = ValidatePOEDoor(panelData.InputConfigurationItems.OfType<ODMInputConfiguration>(),
                panelData.RelayConfigurationItems.OfType<ODMRelayConfiguration>());

            // Any single result rejects the whole request and returns every result together.
            if (validationRes.Count() > 0)
            {
                return await ReturnValidationError(request, validationRes.ToArray());
            }

            // Save
            if (Validate(panelData))
            {
                // `SaveLinked` persists the edits and yields the change list returned to the
                // caller.
                var changes = await _adminActivityFactory.SaveLinked(dbContext, panelData, ActivityType.PanelConfigChange);
                // The panel-level cache entry is cleared only after a successful save.
                _messageGenerator.ClearCacheEntry(adminSession.TenantId, $"Panel::{panelData.Id}");
                return new OkObjectResult(new GenericUpdateResponse()
                {
                    Changes = changes,
                    Id = panelId
                });

            }
            else
            {
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }
        }
    }
}

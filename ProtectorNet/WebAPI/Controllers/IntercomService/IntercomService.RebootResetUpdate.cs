/*
 * Exposes intercom management over HTTP: rebooting, factory-resetting, updating settings, and
 * adding or updating door links. Every action loads the intercom through the same soft-delete and
 * permission filters, and answers not-found when nothing matches. Reboot, factory reset and
 * settings updates need the intercom's Integration to find its recording server session. Reboot
 * and reset fail with a validation error when that session is absent. An update is saved to the
 * database first and then queued to the recorder only if a session exists.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.ModelBinder;
using ProtectorNet.Cameras.Recording;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Controllers.IntercomService
{
    /// <summary>
    /// Every action in the class is gated by the IntercomManagement feature flag and accepts any of
    /// three authentication schemes: cookies, an API key or the odyssey key.
    /// </summary>
    [FeatureGate(VendorFeatureFlags.Intercom)]
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class IntercomService : SydeRo
    {
        /// <summary>
        /// Reboot The Intercom
        /// </summary>
        /// <param name="id">Id of the Intercom</param>
        [HttpPost("/api/Intercoms/{id}/Reboot")]
        [ProducesResponseType(typeof(ProtectorNet.WebAPI.Common.DTOs.BaseResponse), 404)]
        [ProducesResponseType(typeof(ProtectorNet.WebAPI.Common.DTOs.BaseResponse), 400)]
        public async Task<ActionResult<GenericUpdateResponse>> RebootIntercom([FromRoute] int id)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // Integration is included because its RecordingServerId is read below. Soft-deleted
            // intercoms and those outside the session's permissions are excluded, so either case
            // returns 404 just like a missing id.
            var intercom = await db.Intercoms
                .Include(e => e.Integration)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Edit_Intercoms)
                .FirstOrDefaultAsync(x => x.Id == id);

            if (intercom == null)
                return ReturnNotFoundError("id", id);

            //Queue this action to execute as soon as possible in the recording server
            //If we can't right away, return a validation error
            var recordingSession = GetRecordingSession(session.TenantId, intercom.Integration.RecordingServerId);
            // A null session means the recorder is not connected, so the reboot is never sent and
            // the caller gets a validation error instead of success.
            if (recordingSession != null)
            {
                await recordingSession.Connection.RebootIntercom(intercom.Id);

                return Ok(new GenericUpdateResponse()
                {
                    Id = intercom.Id
                });
            }
            
            return await ReturnValidationError("The Recording Server the intercom belongs to is offline.");
        }

        /// <summary>
        /// Perform a Factory Reset on the Intercom
        /// </summary>
        /// <param name="id">Id of the Intercom</param>
        [HttpPost("/api/Intercoms/{id}/FactoryReset")]
        [ProducesResponseType(typeof(ProtectorNet.WebAPI.Common.DTOs.BaseResponse), 404)]
        [ProducesResponseType(typeof(ProtectorNet.WebAPI.Common.DTOs.BaseResponse), 400)]
        public async Task<ActionResult<GenericUpdateResponse>> FactoryResetIntercom([FromRoute] int id)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // Uses the same lookup and permission filter as reboot, so a factory reset needs only
            // Add or Update permission on the intercom.
            var intercom = await db.Intercoms
                .Include(e => e.Integration)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Edit_Intercoms)
                .FirstOrDefaultAsync(x => x.Id == id);

            if (intercom == null)
                return ReturnNotFoundError("id", id);

            //Queue this action to execute as soon as possible in the recording server
            //If we can't right away, return a validation error
            var recordingSession = GetRecordingSession(session.TenantId, intercom.Integration.RecordingServerId);
            // The reset is sent only through a live recorder connection; the offline case falls
            // through to the validation error below.
            if (recordingSession != null)
            {
                await recordingSession.Connection.FactoryResetIntercom(intercom.Id);

                return Ok(new GenericUpdateResponse()
                {
                    Id = intercom.Id
                });
            }

            return await ReturnValidationError("The Recording Server the intercom belongs to is offline.");
        }
        
        /// <summary>
        /// Update an existing Intercom
        /// </summary>
        /// <param name="id">Id of the Intercom</param>
        /// <param name="request">The Request Properties</param>
        [HttpPut("/api/Intercoms/{id}")]
        [ProducesResponseType(typeof(ProtectorNet.WebAPI.Common.DTOs.BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateIntercom([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // Integration is loaded because the extension, dial timeout and talk timeout checks
            // and the recorder lookup all read it.
            var intercom = await db.Intercoms
                .Include(e => e.Integration)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Edit_Intercoms)
                .FirstOrDefaultAsync(x => x.Id == id);

            if (intercom == null)
                return ReturnNotFoundError("id", id);

            // Only names without a dot are bound onto the entity's own properties. For example,
            // "Extension" is bound here, while "Device.Timezone" is written into Config further
            // down.
            await ModelBinder.ModelBinder.Bind<Intercom, MainDatabaseContext>(intercom, request.Properties.Where(e => !e.Name.Contains('.')), null);

            // An early return here, or at any later check, leaves the context unsaved, and it is
            // disposed when the method exits.
            if (!Validate(intercom))
                //Validation failed, return validation error code with error info
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            // The name match ignores case. A value that does not parse as an integer skips the
            // uniqueness check entirely.
            var extProp = request.Properties.FirstOrDefault(e => e.Name.ToLower() == "extension");
            if(extProp != null)
            {
                if(int.TryParse(extProp.Value.ToString(), out int ext))
                {
                    // Extensions must be unique among non-deleted intercoms on the same recording
                    // server, excluding this one. For example, saving 101 on intercom 7 fails if
                    // intercom 9 on that server already uses 101.
                    if (await db.Intercoms.FilterSoftDeleted().AnyAsync(e => e.Integration.RecordingServerId == intercom.Integration.RecordingServerId && e.Id != id && e.Extension == ext))
                    {
                        return await ReturnValidationError(request, new ValidationResult("Extension is already in use", new List<string> { "Extension" }));
                    }
                }
            }

            //Extract the config properties and add them to the config.
            var cfgProps = request.Properties.Where(e => e.Name.Contains('.'));
            // The loop writes values in request order, so if the same key appears twice, the last
            // value is the one stored.
            foreach (var cfg in cfgProps)
                intercom.Config[cfg.Name] = cfg.Value.ToString();

            // Setting the whole entry to Modified makes the save write all columns, including
            // Config, which was only changed through its indexer.
            if (cfgProps.Count() > 0)
                db.Entry(intercom).State = EntityState.Modified;

            // Config is already changed at this point, but failing validation returns before
            // SaveChangesAsync, so nothing is persisted.
            if(cfgProps.Any(e => e.Name.ToLower() == "device.timezone"))
            {
                //Validate that the timezone being provided is valid
                var prop = cfgProps.Last(e => e.Name.ToLower() == "device.timezone");
                // The value must exactly match the Id of a time zone known to the host system; the
                // comparison is case-sensitive.
                if(!TimeZoneInfo.GetSystemTimeZones().Any(e => e.Id == prop.Value.ToString()))
                {
                    return await ReturnValidationError("Invalid timezone provided for Device.Timezone");
                }
            }

            // This range is enforced only for TDLFPS integrations; other integration types accept
            // any dial timeout. For example, "5" fails, "120" passes and "abc" fails to parse.
            if (cfgProps.Any(e => e.Name.ToLower() == "device.dialtimeout") && intercom.Integration.IntegrationType == IntercomIntegrationType.TDLFPS)
            {
                //Validate that the dialtimeout value is between 10-120 seconds
                var prop = cfgProps.Last(e => e.Name.ToLower() == "device.dialtimeout");
                if (!int.TryParse(prop.Value.ToString(), out int dialTimeout) || (dialTimeout < 10 || dialTimeout > 120))
                {
                    return await ReturnValidationError("Dial Timeout must be between 10-120 seconds.");
                }
            }

            // The talk timeout check is also TDLFPS-only and allows 10 to 300 inclusive, so 300
            // passes and 301 fails.
            if (cfgProps.Any(e => e.Name.ToLower() == "device.talktimeout") && intercom.Integration.IntegrationType == IntercomIntegrationType.TDLFPS)
            {
                //Validate that the talktimeout value is between 10-300 seconds
                var prop = cfgProps.Last(e => e.Name.ToLower() == "device.talktimeout");
                if (!int.TryParse(prop.Value.ToString(), out int talkTimeout) || (talkTimeout < 10 || talkTimeout > 300))
                {
                    return await ReturnValidationError("Talk Timeout must be between 10-300 seconds.");
                }
            }

            intercom.LastUpdated = DateTime.UtcNow;

            // Called with the same context before SaveChangesAsync, so its work is part of the
            // same save.
            _adminActivityFactory.Create(db, intercom, ActivityType.Modified);

            // changeCount counts the rows written in this save and is returned to the caller as
            // Changes.
            int changeCount = await db.SaveChangesAsync();

            // The ConfigId stays null when the recorder is offline. The update has already been
            // saved, so it still succeeds, just without a queued push.
            Guid? configId = null;

            //Queue this action to execute as soon as possible in the recording server
            var recordingSession = GetRecordingSession(session.TenantId, intercom.Integration.RecordingServerId);
            if (recordingSession != null)
            {
                //Some configuration has changes, queue up sending config to the recorder
                configId = Guid.NewGuid();

                // One Guid ties the token registered for the user to the queued config update. It
                // is also returned so the client can match the two.
                recordingSession.AddConfigToken(session.UserName, configId.Value);
                recordingSession.Config.Update(configId.Value, intercom);
            }

            return new OkObjectResult(new GenericLiveUpdateResponse()
            {
                Changes = changeCount,
                ConfigId = configId,
                Id = intercom.Id
            });
        }

        /// <summary>
        /// Add or update and existing Door Association
        /// </summary>
        /// <param name="id">Id of the Intercom</param>
        /// <param name="doorId">Id of the Door</param>
        /// <param name="request">The association settings</param>
        [HttpPut("/api/Intercoms/{id}/Doors/{doorId}")]
        [ProducesResponseType(typeof(ProtectorNet.WebAPI.Common.DTOs.BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> AddOrUpdateDoorAssociation([FromRoute] int id, [FromRoute] int doorId, [FromBody] DeviceAssociationConfig request)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // Doors is included so an existing association for this door can be found in memory
            // and updated rather than duplicated.
            var intercom = await db.Intercoms
                .Include(e => e.Doors)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Edit_Intercoms)
                .FirstOrDefaultAsync(x => x.Id == id);

            if (intercom == null)
                return ReturnNotFoundError("id", id);

            // The door needs View permission plus Add or Update permission. A door whose parent
            // panel is deleted counts as not found.
            var door = await db.AllDoors
                .FilterSoftDeleted()
                .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors, Permissions.Edit_Doors)
                .Where(e => e.Id == doorId && e.ParentPanel.DeletedOn == null)
                .FirstOrDefaultAsync();

            if (door == null)
                return ReturnNotFoundError("doorId", doorId);

            // Matching is by DoorId within this intercom's loaded associations, which makes the
            // call an upsert: the first call creates the link and later calls overwrite it.
            IntercomDoorAssociation existing = intercom.Doors.FirstOrDefault(e => e.DoorId == door.Id);

            if (existing == null)
            {
                existing = new IntercomDoorAssociation()
                {
                    DoorId = doorId,
                    UnlockDelay = request.UnlockDelay,
                    DTMFCode = request.Code
                };

                // Adding the new link to the tracked Doors collection is what makes
                // SaveChangesAsync insert it.
                intercom.Doors.Add(existing);
            }
            else
            { 
                existing.UnlockDelay = request.UnlockDelay;
                existing.DTMFCode = request.Code;
            }


            // The save runs inside the response initializer, so Changes reports the rows written:
            // normally one for an insert or update, and zero if the values were unchanged.
            return Ok(new GenericUpdateResponse()
            {
                Changes = await db.SaveChangesAsync(),
                Id = intercom.Id
            });
        }
    }
}

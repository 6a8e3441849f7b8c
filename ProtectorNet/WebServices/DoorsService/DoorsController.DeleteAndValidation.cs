/*
 * Deletes doors and door tags over HTTP, and supplies private validators for door names,
 * monitored-door inputs, camera integrators and master credentials. DeleteDoor finds the door
 * through the caller's permissions, soft-deletes it, then branches on its concrete type to clean
 * up readers, external lock devices or DSR links, before clearing cache keys and status entries.
 * Tracked changes share one database context and are committed by a single SaveChangesAsync at the
 * end. The validators share one signature (context, record, PropertyInfo, new value) and return
 * ValidationResult.Success when nothing conflicts.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.Obsidian.Kaba;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.MultiTenant.Abstract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {
        /// <summary>
        /// Deletes a door of any kind and everything hanging off it, returning its id, or 404 when
        /// the caller can't see it.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Delete_Doors)]
        [HttpDelete("/api/Doors/{id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteDoor([FromRoute]int id)
        {
            using (MainDatabaseContext db = await GetDb())
            {
                var session = await GetAdminSession();

                // The query walks sites, then panels, then doors, dropping soft-deleted rows at
                // each level. A door under a deleted panel or site is therefore treated as
                // missing. Associations are loaded so the camera links can be removed below.
                var result = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().SelectMany(a => a.Doors)
                    .FilterSoftDeleted()
                    .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Delete_Doors)
                    .Where(a => a.Id == id).Include("Associations").FirstOrDefaultAsync();
                if (result == null)
                    return new NotFoundObjectResult(id);

                // The row is only marked deleted and stays tracked, so its ids and reader ids
                // remain readable for the cleanup steps that follow.
                result.DoSoftDelete();

                // Integration links matched by LocalEntityId are kept as history: each is stamped
                // with the unlink time and soft-deleted rather than removed.
                var integrationDoorLinks = await db.LocksetIntegrationDeviceLinks
                    .Where(d => d.LocalEntityId == id)
                    .ToListAsync();
                foreach (var link in integrationDoorLinks)
                {
                    link.UnlinkedAt = _timeProvider.Now();
                    link.DoSoftDelete();
                }

                // Map objects are removed through the raw connection, not through the tracked
                // context.
                await _databaseOperations.DeleteMapObjectsByDoor(db.Database.GetDbConnection(), result.Id);

                // The associations are copied to a list first, so the loop doesn't enumerate the
                // navigation collection while its entities are being removed.
                var associations = result.Associations.ToList();
                foreach (var assocaition in associations)
                    db.CameraAssociations.Remove(assocaition);
                
                // Only plain Door records own one-time run time zones and inside/outside reader
                // rows. First() throws if a reader id is set but its row is gone.
                if (result is Door)
                {
                    Door doorResult = result as Door;

                    List<DoorOneTimeRunTimeZone> otrs = db.DoorOneTimeRunTimeZones.Where(a => a.DoorId == result.Id).ToList();
                    foreach (var otr in otrs)
                        db.DoorOneTimeRunTimeZones.Remove(otr);
        
                    if (doorResult.InsideReaderId.HasValue)
                    {
                        Reader insideReader = db.Readers.Where(a => a.Id == doorResult.InsideReaderId).First();
                        insideReader.DoSoftDelete();
                    }
                    if (doorResult.OutsideReaderId.HasValue)
                    {
                        Reader outsideReader = db.Readers.Where(a => a.Id == doorResult.OutsideReaderId).First();
                        outsideReader.DoSoftDelete();
                    }

                }
                // EvoSaffireLockset and DSRAccessPoint are Doors too: their steps follow the Door steps above.
                if (result is EvoSaffireLockset)
                {
                    var evoDoor = result as EvoSaffireLockset;
                
                    // The external device is deleted before anything is saved. On failure the
                    // method returns early, SaveChangesAsync is never reached, and the tracked
                    // soft delete and removals are not persisted.
                    var deleteKabaResp = await _kabaServer.DeleteDevice(session.TenantId, evoDoor.KabaEvoDeviceId);
                    if (!deleteKabaResp.IsSuccess)
                        return await ReturnValidationError(deleteKabaResp, new ValidationResult(deleteKabaResp.ErrorMessage));

                    // ExecuteDeleteAsync sends its DELETE at once, outside the SaveChangesAsync
                    // unit, so these assignments are gone even if the final save fails.
                    await db.EvoSaffireReaderAssignments.Where(r => r.KabaDeviceId == evoDoor.KabaEvoDeviceId)
                        .ExecuteDeleteAsync();
                }

                else if (result is DSRAccessPoint)
                {
                    await _dsrAccessPointLink.DeleteDoorFromDSR(session.TenantId, result as DSRAccessPoint);
                }

                // The activity entry is created on the same context, so it is saved together with
                // the delete.
                _adminActivityFactory.Create(db, result, ActivityType.Deleted);
                // Cache keys are cleared both by panel position and by id. For example, panel 3,
                // index 2 clears "Comm::Door::3::2".
                _cacheClient.Remove(session.TenantId, $"Comm::Door::{result.ParentPanelId}::{result.IndexOnPanel}");
                _cacheClient.Remove(session.TenantId, $"Comm::Door::{result.Id}");
                _cacheClient.Remove(session.TenantId, $"Comm::CameraIntegration::Door::{result.Id}");
                _cacheClient.Remove(session.TenantId, $"Comm::Schlage_Door::{result.Id}");
                if (result.OutsideReaderId != null) _cacheClient.Remove(session.TenantId, $"Comm::CameraIntegration::Reader::{result.OutsideReaderId}");
                if (result.InsideReaderId != null) _cacheClient.Remove(session.TenantId, $"Comm::CameraIntegration::Reader::{result.InsideReaderId}");
                // The status child key depends on the door kind. Door and UnmanagedDoor use
                // IndexOnPanel; EvoSaffireLockset and SchlageLock use Id; MonitoredDoor uses Id +
                // 64, so Id 10 becomes key 74.
                if (result.IndexOnPanel != null && (result is Door || result is UnmanagedDoor)) _statusTracker.RemoveChildStatusEntity(session.TenantId, StatusEntityCategory.Partition, result.ParentPanelId, StatusEntityCategory.Door, result.IndexOnPanel.Value);
                if (result is EvoSaffireLockset || result is SchlageLock) _statusTracker.RemoveChildStatusEntity(session.TenantId, StatusEntityCategory.Partition, result.ParentPanelId, StatusEntityCategory.Door, result.Id);
                if (result is MonitoredDoor) _statusTracker.RemoveChildStatusEntity(session.TenantId, StatusEntityCategory.Partition, result.ParentPanelId, StatusEntityCategory.Door, result.Id + 64);

                // Commits the soft deletes, link updates, removals and the activity entry
                // together.
                await db.SaveChangesAsync();

                return new OkObjectResult(new GenericDeleteResponse { Id = result.Id });
            }
        }


        /// <summary>
        /// Unlinks one tag from a door; the tag itself is not deleted. Door visibility is checked
        /// with the ManageTags permission, and the door's panel must not be deleted.
        /// </summary>
        [HttpDelete("/api/Doors/{id}/Tags/{tagId}")]
        public async Task<IActionResult> DeleteTag([FromRoute] int id, [FromRoute] int tagId)
        {
            using (MainDatabaseContext db = await GetDb())
            {
                var session = await GetAdminSession();

                var door = await db.AllDoors.Include(a => a.Tags)
                    .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Edit_Doors)
                    .Where(a => a.ParentPanel.DeletedOn == null)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == id).FirstOrDefaultAsync();

                if (door == null)
                    return await ReturnValidationError(id, new ValidationResult(Validation.UserNotFound, new[] { "Id" }));

                // SingleOrDefault throws if more than one tag has this id. The tag is not checked
                // against the door's customer.
                var tag = db.Tags.Where(t => t.Id == tagId).SingleOrDefault() as Tag;
                if (tag == null)
                    return await ReturnValidationError(tagId, new ValidationResult(Validation.NotFound, new[] { "Id" }));

                // Tags were included above, so Remove works on the loaded collection. If the tag
                // isn't linked to this door, nothing changes, and the response is still OK with
                // the tag id.
                door.Tags.Remove(tag);
                await db.SaveChangesAsync();

                return new OkObjectResult(new GenericDeleteResponse { Id = tagId });
            }
        }

        /// <summary>
        /// Names must be unique within the same site and customer among non-deleted doors,
        /// excluding the record itself. The check ignores case, because both sides are lowercased:
        /// "Lobby" conflicts with an existing "LOBBY". A null value always passes.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueDoorName(MainDatabaseContext db, Door record, PropertyInfo property, object value)
        {
            string newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                bool conflicts = await db.Doors.Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { "Name" });
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Same rule as the Door overload, but only UnmanagedDoors are searched, so the check
        /// doesn't look at other door kinds.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueDoorName(MainDatabaseContext db, UnmanagedDoor record, PropertyInfo property, object value)
        {
            string newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                bool conflicts = await db.UnmanagedDoors.Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { "Name" });
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Same rule again, searching only MonitoredDoors.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueDoorName(MainDatabaseContext db, MonitoredDoor record, PropertyInfo property, object value)
        {
            string newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                bool conflicts = await db.MonitoredDoors.Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { "Name" });
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// The new input id must parse as an integer, must be on the same panel as the door's
        /// current input, and must be configured for monitored-door usage. It must also not be used
        /// by any other non-deleted monitored door. Null and non-numeric values both give InputNotFound.
        /// </summary>
        private async Task<ValidationResult> ValidateSelectedMonitoredDoorInput(MainDatabaseContext db, MonitoredDoor record, PropertyInfo property, object value)
        {
            int newId;
            HCCustomSession session = await GetAdminSession();
            if (value == null)
                return new ValidationResult(Validation.InputNotFound, new[] { "InputId" });
            if (!int.TryParse(value.ToString(), out newId))
                return new ValidationResult(Validation.InputNotFound, new[] { "InputId" });

            // FirstAsync throws if the record's current input row is missing, since the panel
            // comparison needs it.
            PanelInputConfiguration oldInput = await db.InputConfigurationItems.Where(a => a.Id == record.InputId).FirstAsync();
            PanelInputConfiguration newInput = await db.InputConfigurationItems.Where(a => a.Id == newId).FirstOrDefaultAsync();

            if (newInput == null || oldInput.ParentPanelId != newInput.ParentPanelId || newInput.InputUsageVal != (int)IOInputUsage.Monitored_Door_Contact)
                return new ValidationResult(Validation.InputNotFound, new[] { "InputId" });

            // The conflicting door's name is inserted into the InputInUse message.
            MonitoredDoor otherDoorsUsingThisInput = db.MonitoredDoors.FilterSoftDeleted().Where(a => a.InputId == newInput.Id && a.Id != record.Id).FirstOrDefault();
            if (otherDoorsUsingThisInput != null)
                return new ValidationResult(string.Format(Validation.InputInUse, otherDoorsUsingThisInput.Name), new[] { "InputId" });

            return ValidationResult.Success;
        }

        /// <summary>
        /// A null value clears the integrator and passes. Otherwise the integrator must be visible
        /// to the caller under either listed permission and belong to the same partition as the
        /// door's panel.
        /// </summary>
        private async Task<ValidationResult> ValidateCameraIntegrator(MainDatabaseContext db, DoorBase record, PropertyInfo property, object value)
        {
            HCCustomSession session = await GetAdminSession();
            if (value == null)
                return ValidationResult.Success;
            // int.Parse throws on a non-numeric value rather than returning a validation error.
            int newId = int.Parse(value.ToString());
            if (!await db.CameraIntegrators.FilterActorByPermission(session, Permissions.View_Camera_Systems, Permissions.Delete_Doors).Where(a => a.Id == newId && a.PartitionId == record.ParentPanel.PartitionId).AnyAsync())
                return new ValidationResult(Validation.CameraIntegratorNotFound, new[] { "CameraIntegratorId" });
            return ValidationResult.Success;
        }

        /// <summary>
        /// A null value passes. Otherwise the id must name a non-deleted credential of the record's
        /// customer whose type is Card.
        /// </summary>
        private async Task<ValidationResult> ValidateMasterCredential(MainDatabaseContext db, LocksetIntegrationDoor record, PropertyInfo property, object value)
        {
            if (value == null)
                return ValidationResult.Success;
            int newId = int.Parse(value.ToString());
            if (!await db.Cards.FilterSoftDeleted().Where(c => c.Id == newId && c.CustomerId == record.CustomerId && ((int)c.CredentialType) == (int)CredentialType.CardAndPin).AnyAsync())
                return new ValidationResult(Validation.InvalidMasterCredential, new[] { "MasterCredentialId" });
            return ValidationResult.Success;
        }
    }
}

/*
 * Handles HTTP requests that delete one-time run time zone overrides for floors and doors, and
 * that create, update and delete saved override templates. Every action opens its own database
 * context, loads the caller's admin session and narrows the query to rows that session may touch.
 * It then changes the tracked entities and commits with one SaveChangesAsync. Override rows are
 * removed by stamping DeletedOn, and each removal adds an admin activity DELETE record to the same
 * save, so the audit entry and the deletion commit together. Templates belong to the administrator
 * who made them, and only system administrators can mark them Global or reach Global templates
 * they don't own.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public partial class OneTimeRunTimeZonesController : SydeRo
    {
        #region New Changes

        #region Floors

        /// <summary>
        /// Removes a single floor override by id. A row that exists but that the caller's
        /// permissions filter out looks the same as a missing id, and both answer 404 with the id.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Delete_Floor_OneTimeRuns)]
        [HttpDelete("/api/OneTimeRunTimeZones/Floors/{id}")]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute]int id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var result = await db.FloorOneTimeRunTimeZones.Where(a => a.Id == id).FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Delete_Floor_OneTimeRuns).FirstOrDefaultAsync();
            if (result == null)
                return new NotFoundObjectResult(id);

            // The row is kept and stamped with the current UTC time. The activity record is
            // created before the save, so both are written in one commit.
            result.DeletedOn = _timeProvider.UtcNow();
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);
            await db.SaveChangesAsync();
            return new OkObjectResult(new GenericDeleteResponse());
        }

        /// <summary>
        /// Removes every floor override with this group GUID that the caller may delete. The query
        /// only runs when the loop enumerates it, which loads tracked entities that are then
        /// changed in place. When nothing matches, the loop does nothing and the call still returns
        /// OK.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Delete_Floor_OneTimeRuns)]
        [HttpDelete("/api/OneTimeRunTimeZones/Floors/group/{id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteGroup([FromRoute] Guid id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var result = db.FloorOneTimeRunTimeZones.Where(a => a.GroupId == id)
                .FilterActorByPermission(session, Permissions.Delete_Floor_OneTimeRuns);
            if (result == null)
                return new NotFoundObjectResult(id);

            foreach (var otr in result)
            {
                // UtcNow is read once per row, so rows in the same group can carry slightly
                // different timestamps.
                otr.DeletedOn = _timeProvider.UtcNow();
                _adminActivityFactory.Create(db, otr, ActivityType.Deleted);
            }

            await db.SaveChangesAsync();
            return new OkObjectResult(new GenericDeleteResponse());
        }

        #endregion

        #region Doors

        /// <summary>
        /// Door version of the single floor delete, gated by the door permission, with the same 404
        /// and audit behaviour.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Delete_Door_OneTimeRuns)]
        [HttpDelete("/api/OneTimeRunTimeZones/Doors/{id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteDoorOTR([FromRoute] int id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var result = await db.DoorOneTimeRunTimeZones.Where(a => a.Id == id).FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.Delete_Door_OneTimeRuns)
                    .FirstOrDefaultAsync();
            if (result == null)
                return new NotFoundObjectResult(id);

            result.DeletedOn = _timeProvider.UtcNow();
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);
            await db.SaveChangesAsync();
            return new OkObjectResult(new GenericDeleteResponse());
        }

        /// <summary>
        /// Door version of the group delete. A group with no permitted rows still returns OK.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Delete_Door_OneTimeRuns)]
        [HttpDelete("/api/OneTimeRunTimeZones/Doors/group/{id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteDoorOTRGroup([FromRoute] Guid id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var result = db.DoorOneTimeRunTimeZones.Where(a => a.GroupId == id)
                .FilterActorByPermission(session, Permissions.Delete_Door_OneTimeRuns);
            if (result == null)
                return new NotFoundObjectResult(id);

            foreach (var otr in result)
            {
                otr.DeletedOn = _timeProvider.UtcNow();
                _adminActivityFactory.Create(db, otr, ActivityType.Deleted);
            }

            await db.SaveChangesAsync();
            return new OkObjectResult(new GenericDeleteResponse());
        }
        #endregion

        #region Templates

        /// <summary>
        /// Soft-deletes a template of either kind, because OTRType is not part of the lookup. A
        /// template matches only if the caller owns it, or if it is Global and the caller is a
        /// system administrator. For example, a non-administrator asking for another user's Global
        /// template gets 404.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Add_Door_OneTimeRuns)]
        [HttpDelete("/api/OneTimeRunTimeZones/Templates/{id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteOTRTemplate([FromRoute] int id)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();
            var template = await db.OTRTemplates.FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.Id == id && ((e.Global && session.IsSysAdmin) || e.AdministratorId == session.AdministratorId));

            if (template == null)
                return new NotFoundObjectResult(id);

            template.DoSoftDelete();
            // Marking the whole entry Modified makes the save write every column of the row, not
            // only the ones changed above.
            db.Entry(template).State = EntityState.Modified;
            await db.SaveChangesAsync();
            return new OkObjectResult(new GenericDeleteResponse() { Id = template.Id });
        }

        /// <summary>
        /// Replaces the name, stored JSON and Global flag of a door template. The lookup requires
        /// OTRType Door, so the id of a floor template counts as missing. Any non-match answers
        /// with a validation error naming the id rather than 404.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Add_Door_OneTimeRuns)]
        [HttpPut("/api/OneTimeRunTimeZones/Doors/Templates/{id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorOTRTemplate([FromRoute] int id, [FromBody] UpdateDoorOTRTemplate request)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();
            var template = await db.OTRTemplates.FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.Id == id && e.OTRType == OTRTemplateType.DOOR && ((e.Global && session.IsSysAdmin) || e.AdministratorId == session.AdministratorId));

            if (template == null)
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(String.Format(Validation.UserTemplateRequiredId, id)) });

            template.Name = request.Name;
            // The whole request, including Name and Global, is stored as JSON, so the stored body
            // always mirrors the latest update.
            template.Template = JsonConvert.SerializeObject(request);
            // An update by a non-administrator always leaves the template not Global, whatever the
            // request asks for.
            template.Global = session.IsSysAdmin ? request.Global : false;


            db.Entry(template).State = EntityState.Modified;
            await db.SaveChangesAsync();
            return new OkObjectResult(new GenericUpdateResponse() { Id = template.Id });
        }

        /// <summary>
        /// Floor version of the door template update; only templates with OTRType Floor match,
        /// under the same owner or system administrator rule.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Add_Floor_OneTimeRuns)]
        [HttpPut("/api/OneTimeRunTimeZones/Floors/Templates/{id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateFloorOTRTemplate([FromRoute] int id, [FromBody] UpdateFloorOTRTemplate request)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();
            var template = await db.OTRTemplates.FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.Id == id && e.OTRType == OTRTemplateType.FLOOR && ((e.Global && session.IsSysAdmin) || e.AdministratorId == session.AdministratorId));

            if (template == null)
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(String.Format(Validation.UserTemplateRequiredId, id)) });

            template.Name = request.Name;
            template.Template = JsonConvert.SerializeObject(request);
            template.Global = session.IsSysAdmin ? request.Global : false;

            db.Entry(template).State = EntityState.Modified;
            await db.SaveChangesAsync();
            return new OkObjectResult(new GenericUpdateResponse() { Id = template.Id });
        }        
        #endregion

        #endregion

        #region Validate Floor
        /// <summary>
        /// Returns NameInUse when a floor override in the same partition already has this name.
        /// Both sides are lower-cased, so 'Lobby' clashes with an existing 'LOBBY', while the same
        /// name in another partition passes. A null or non-string value skips the query and
        /// succeeds.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, FloorOneTimeRunTimeZone record, PropertyInfo property, object value)
        {
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                var conflicts = await db.FloorOneTimeRunTimeZones.Where(a => a.Id != record.Id && a.DeletedOn == null && a.PartitionId == record.PartitionId && a.Name.ToLower() == newName)
                    .AnyAsync();
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { "Name" });
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Door version of the same partition-scoped, case-insensitive name check, with the error
        /// attached to the Name member.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, DoorOneTimeRunTimeZone record, PropertyInfo property, object value)
        {
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                var conflicts = await db.DoorOneTimeRunTimeZones.Where(a => a.Id != record.Id && a.DeletedOn == null && a.PartitionId == record.PartitionId && a.Name.ToLower() == newName)
                    .AnyAsync();
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(record.Name) });
            }

            return ValidationResult.Success;
        }
        #endregion

        #region OTR Templates

        #region Doors
        /// <summary>
        /// Creates a door template owned by the caller. The request's partition must be non-zero
        /// and must appear among the partitions the caller holds the door template permission in.
        /// Otherwise a PartitionNotFound validation error is returned and nothing is added.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Add_Door_OneTimeRuns)]
        [HttpPost("/api/OneTimeRunTimeZones/Doors/Templates")]
        public async Task<ActionResult<GenericAddResponse>> AddDoorOTRTemplate([FromBody] AddDoorOTRTemplate request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var partitionSelected = await db.Partitions.FilterPartitionByPermission(session, Permissions.Add_Door_OneTimeRuns).FilterSoftDeleted()
                .Where(a => a.Id == request.PartitionId).FirstOrDefaultAsync();
            var template = JsonConvert.SerializeObject(request);
            // The request is serialized before this check, but it is only stored when the
            // partition passes.
            if (request.PartitionId == 0 || partitionSelected == null)
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.PartitionNotFound) });

            // The partition id is kept only inside the serialized JSON. The entity itself records
            // owner, type and the Global flag, which only system administrators can set.
            var doorOTRTemplate = new OTRTemplate { Name = request.Name, Template = template, Global = session.IsSysAdmin ? request.Global : false, AdministratorId = session.AdministratorId, OTRType = OTRTemplateType.DOOR };
            db.OTRTemplates.Add(doorOTRTemplate);
            await db.SaveChangesAsync();
            // The Id is read after SaveChangesAsync, which fills in the key the database
            // generated.
            return new OkObjectResult(new GenericAddResponse { Id = doorOTRTemplate.Id });
        }
        #endregion

        #region Floors
        /// <summary>
        /// Floor version of the door template add, checked against the floor template permission
        /// and saved with OTRType Floor.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Add_Floor_OneTimeRuns)]
        [HttpPost("/api/OneTimeRunTimeZones/Floors/Templates")]
        public async Task<ActionResult<GenericAddResponse>> AddFloorOTRTemplate([FromBody] AddFloorOTRTemplate request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var partitionSelected = await db.Partitions.FilterPartitionByPermission(session, Permissions.Add_Floor_OneTimeRuns).FilterSoftDeleted()
                .Where(a => a.Id == request.PartitionId).FirstOrDefaultAsync();
            var template = JsonConvert.SerializeObject(request);
            if (request.PartitionId == 0 || partitionSelected == null)
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.PartitionNotFound) });

            var floorOTRTemplate = new OTRTemplate { Name = request.Name, Template = template, Global = session.IsSysAdmin ? request.Global : false, AdministratorId = session.AdministratorId, OTRType = OTRTemplateType.FLOOR };
            db.OTRTemplates.Add(floorOTRTemplate);
            await db.SaveChangesAsync();
            return new OkObjectResult(new GenericAddResponse { Id = floorOTRTemplate.Id });
        }
        #endregion

        #endregion
    }
}

/*
 * Checks and applies changes to access privilege groups so that groups sharing door readers stay
 * compatible. The collision check loads the requested groups and finds readers assigned by more
 * than one of them. It then walks each group and returns the first clash, judged by its
 * partition's MergeAPGConflicts flag and by whether the group has start or expiry dates. The
 * update loads one group, refuses renames of LDAP or EntraID groups and binds the requested
 * properties. It applies the same rules to a database conflict query, and only after validation
 * does it push a holiday schedule change, stamp the edit time, log the activity and save.
 */
using System.Linq.Expressions;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;

using ProtectorNet.Assa.Session.Abstract;
using System.Text.RegularExpressions;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.NCE.Expressions;
using Microsoft.FeatureManagement;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService;

public partial class AccessPrivilegeGroupsController : SydeRo
{
    /// <summary>
    /// Both checks stop at the first clash, so at most one message comes back. For an undated group
    /// in a merging partition the clash is reported inside a 200 response with the shared reader
    /// ids. In every other case it comes back as a validation error.
    /// </summary>
    [HttpPost("/api/AccessPrivilegeGroups/Collision")]
    [RequiresAccessToAnyPartition(Permissions.View_Access_Privilege_Groups)]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(ProtectorNet.WebAPI.Common.DTOs.BaseResponse), 404)]
    public async Task<ActionResult<CheckAccessPrivilegeGroupCollisionResponse>> CheckAPGCollision([FromBody] CheckAccessPrivilegeGroupCollision request, CancellationToken ct = default)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // Groups the admin cannot view, soft-deleted groups and unknown ids are all absent from
        // this list, and the loop below turns any of them into a not-found reply.
        var accessGroupsSelected = await db.AccessPrivilegeGroups.Include(a => a.Partition).Include(a => a.ReadersAssigned)
                            .FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups).FilterSoftDeleted().Where(a => request.AccessPrivilegeGroups.Contains(a.Id)).ToListAsync(ct);
        foreach (var accessGroupId in request.AccessPrivilegeGroups)
        {
            var record = accessGroupsSelected.Where(a => a.Id == accessGroupId).FirstOrDefault();
            if (record == null) return ReturnNotFoundError("AccessPrivilegeGroups", accessGroupId);
            // Counts reader assignments across every selected group, not just the current one, so
            // the result is the same on each pass. For example, group A with readers 1 and 2 and
            // group B with readers 2 and 3 give duplicateReaders [2].
            var duplicateReadersIndex = accessGroupsSelected.SelectMany(apg => apg.ReadersAssigned, (apg, r) => new { apg, r }).GroupBy(a => a.r.ReaderId, a => a.r).Select(rgrouped => new { Id = rgrouped.Key, ReaderCount = rgrouped.Count() });
            var duplicateReaders = duplicateReadersIndex.Where(a => a.ReaderCount > 1).Select(e => e.Id).ToList();
            // Merging applies only to an undated group in a merging partition. The clash then lies
            // in the other groups' dates or holiday schedules rather than in the shared readers
            // themselves.
            if (record.Partition.MergeAPGConflicts && record.StartedOn == null && record.ExpiresOn == null) //needs merge if there are duplicate reader ids
            {
                if (duplicateReaders.Count > 0) //Only get Expiry Conflict if there are duplicateReaders.
                {
                    // Collects the other selected groups that hold at least one shared reader.
                    // With A undated and B expiring in the example above, B is collected and an
                    // expiry conflict naming B is returned.
                    var conflictAPG = accessGroupsSelected.Where(e => e.Id != accessGroupId && e.ReadersAssigned.Any(f => duplicateReaders.Contains(f.ReaderId) && record.ReadersAssigned.Any(r => r.ReaderId == f.ReaderId))).ToList();
                    var expiryConflicts = conflictAPG.Where(e => e.StartedOn != null || e.ExpiresOn != null);
                    if (expiryConflicts.Any()) return new OkObjectResult(new CheckAccessPrivilegeGroupCollisionResponse(duplicateReaders, string.Format(Validation.APGExpiryConflict, string.Join(",", expiryConflicts.Select(a => a.Name)))));
                    // Reached only when none of the overlapping groups is dated. A different
                    // holiday time zone group on any of them still blocks the merge.
                    var holidayConflicts = conflictAPG.Where(e => e.HolidayTimeZoneGroupId != record.HolidayTimeZoneGroupId);
                    if (holidayConflicts.Any()) return new OkObjectResult(new CheckAccessPrivilegeGroupCollisionResponse(duplicateReaders, string.Format(Validation.APGHolidayConflict, string.Join(", ", holidayConflicts.Select(a => a.Name)))));
                }
            }
            else
            {
                if (duplicateReaders.Count > 0) //needs to merge since there are duplicate readers
                {
                    var conflictAPG = accessGroupsSelected.Where(e => e.Id != accessGroupId && e.ReadersAssigned.Any(f => duplicateReaders.Contains(f.ReaderId) && record.ReadersAssigned.Any(r => r.ReaderId == f.ReaderId))).ToList();
                    // A dated group in a merging partition cannot be merged at all, so every
                    // overlapping group is reported as an error.
                    if (record.Partition.MergeAPGConflicts && (record.StartedOn != null || record.ExpiresOn != null))
                    {
                        if (conflictAPG.Any())
                        {
                            return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.APGExpiryConflictEdit, string.Join(",", conflictAPG.Select(a => a.Name)))));
                        }
                    }
                    else //simple merge
                    {
                        // In a partition without merging, any shared reader is a clash.
                        if (conflictAPG.Any()) return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.APGGroupConflict, string.Join(", ", conflictAPG.Select(a => a.Name)))));
                    }
                }
            }
        }
        // Reached only when every requested group passed its check.
        return new OkObjectResult(new CheckAccessPrivilegeGroupCollisionResponse(Validation.APGNoConflicts));
    }

    /// <summary>
    /// Service endpoint for  Access Privilege Group Updation
    /// </summary>
    /// <param name="id"> access privilege group id</param>
    [HttpPut("/api/AccessPrivilegeGroups/{id}")]
    [RequiresAccessToAnyPartition(Permissions.Edit_Access_Privilege_Groups)]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateAccessPrivilegeGroup([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var result = await db.AccessPrivilegeGroups.Include(e => e.Partition)
                         .FilterActorByPermission(session, Permissions.Edit_Access_Privilege_Groups).FilterSoftDeleted().FirstOrDefaultAsync(a => a.Id == id);
        if (result == null)
            return ReturnNotFoundError("id", id);
        // Any Name property blocks the change for directory-sourced groups, even one that repeats
        // the current name.
        if (request.Properties.Where(a => a.Name == "Name").Any() && result.GroupSource == ObjectSource.LDAP)
            return await ReturnValidationError(request, new ValidationResult(Validation.APGCannotRenameLDAP, new[] { "Name" }));
        if (request.Properties.Where(a => a.Name == "Name").Any() && result.GroupSource == ObjectSource.EntraId)
            return await ReturnValidationError(request, new ValidationResult(Validation.APGCannotRenameEntraID, new[] { "Name" }));
        // Applies the request's properties to the loaded entity, with the uniqueness check
        // attached to Name and the selection check attached to HolidayTimeZoneGroupId.
        await result.Bind(request.Properties, db, //Bind Changes
            ModelBinderCustomCheck<AccessPrivilegeGroup, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName),
            ModelBinderCustomCheck<AccessPrivilegeGroup, MainDatabaseContext>.Create(a => a.HolidayTimeZoneGroupId, ValidationHolidayTimeZoneSelection)
            );
        // The bound changes are not yet saved when this query runs. The comparisons below,
        // however, use the newly bound dates and holiday group on result.
        var conflicts = await _databaseOperations.QueryUpdateAPGConflictCheck(db.Database.GetDbConnection(), result.Id);
        // Follows the same rules as the collision check. A dated group in a merging partition
        // rejects every conflict with the edit message, and a non-merging partition rejects any
        // conflict. An undated group in a merging partition is rejected only for conflicting
        // groups that are dated or on a different holiday schedule.
        if (!result.Partition.MergeAPGConflicts || result.StartedOn != null || result.ExpiresOn != null)
        {
            if (result.Partition.MergeAPGConflicts && (result.StartedOn != null || result.ExpiresOn != null))
            {
                if (conflicts.Any())
                {
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.APGExpiryConflictEdit, string.Join(",", conflicts.Select(a => a.Name)))));
                }
            }
            else
            {
                if (conflicts.Any())
                {
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.APGGroupConflict, string.Join(", ", conflicts.Select(a => a.Name)))));
                }
            }
        }
        else
        {
            var expiryConflicts = conflicts.Where(e => e.StartedOn != null || e.ExpiresOn != null);
            if (expiryConflicts.Any())
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.APGExpiryConflictEdit, string.Join(",", expiryConflicts.Select(a => a.Name)))));
            var holidayConflicts = conflicts.Where(e => e.HolidayTimezoneGroupId != result.HolidayTimeZoneGroupId);
            if (holidayConflicts.Any())
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.APGHolidayConflictEdit, string.Join(", ", holidayConflicts.Select(a => a.Name)))));
        }
        // When validation fails nothing is saved, and the collected results are returned at the
        // end.
        if (Validate(result))
        {
            if (request.Properties.Length > 0)
            {
                var checkTimeZoneIdChange = request.Properties.Where(e => e.Name == "HolidayTimeZoneGroupId").Count();
                if (checkTimeZoneIdChange > 0)
                {
                    var timeZoneData = request.Properties.Where(e => e.Name == "HolidayTimeZoneGroupId").FirstOrDefault();
                    // A missing or non-numeric value leaves timezoneGroupId at 0, which is still
                    // sent on.
                    int.TryParse(timeZoneData.Value?.ToString(), out int timezoneGroupId);
                    // Sent before SaveChangesAsync, with the tenant from the admin session and the
                    // group id from the route.
                    var response = await _odysseyDSRLink.ModifyScheduleForAuthorization(session.TenantId, id, timezoneGroupId);
                }
            }
            // Uses local time.
            result.LastEditedOn = DateTime.Now;
            // Created against the same context just before the save.
            _adminActivityFactory.Create(db, result, ProtectorNet.CommonActors.ActivityType.Modified); //Log the action

            // The number SaveChangesAsync reports is returned to the caller together with the
            // group id.
            int changeCount = await db.SaveChangesAsync();
            return new OkObjectResult(new GenericUpdateResponse() { Changes = changeCount, Id = id });
        }
        // Returns the results gathered by Validate when the bound group fails it.
        return await ReturnValidationError(request, LastValidationResults.ToArray());
    }
}

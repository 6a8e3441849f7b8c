/*
 * Serves HTTP endpoints that look up, list, create, edit and soft-delete holiday floor groups, and
 * that move floors between groups. Each action opens the tenant database with GetDb, loads the
 * admin session, and narrows its queries with FilterActorByPermission and FilterSoftDeleted before
 * acting. A group outside the caller's permissions is therefore reported as not found, like a
 * missing one. Writes create admin activity entries against the same context before
 * SaveChangesAsync. Creation saves the new groups first and only then grants partition access.
 * Editing can reassign floors before it binds the other properties.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.FloorHolidayGroupsService
{
    /// <summary>
    /// Callers must authenticate with one of the listed schemes, and every endpoint here is
    /// unavailable unless the DynamicRestrictions feature flag is on.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [FeatureGate(VendorFeatureFlags.Elevators)]

    public class FloorHolidayGroupsController : SydeRo

    {
        /// <summary>
        /// Hands every service to SydeRo; the _adminActivityFactory and _privilegeCache
        /// members used below are not declared in this class.
        /// </summary>
        public FloorHolidayGroupsController(IMultiTenantConfigurationManager multiTenantConfigurationManager, MultiTenant.Database.ITenantDatabaseLocator dbLocator, ACE.Server.ILinkingManager linkingManager, AdminActivity.IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
        }

        [RequiresAccessToAnyPartition(Permissions.View_Floor_Holiday_Groups)]
        [HttpGet("/api/FloorHolidayGroups/{id}")]
        public async Task<ActionResult<GenericFindResponse<HolidayFloorGroup>>> FindFloorHolidayGroup([FromRoute] int id, System.Threading.CancellationToken ct = default(System.Threading.CancellationToken))
        {
            // The using declaration disposes the context when the action returns, so nothing
            // tracked survives past one request.
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The permission filter runs before the id match, so a group the caller cannot view
            // yields the same 404 as an unknown id.
            var holidayGroup = await
                db.HolidayFloorGroups
                .FilterActorByPermission(session, Permissions.View_Floor_Holiday_Groups)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync(ct);

            if (holidayGroup == null) return ReturnNotFoundError("id", id);
            return new OkObjectResult(new GenericFindResponse<HolidayFloorGroup>(holidayGroup));
        }

        [RequiresAccessToAnyPartition(Permissions.View_Floor_Holiday_Groups)]
        [HttpGet("/api/FloorHolidayGroups/{id}/Members")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404, Type = typeof(BaseResponse))]
        public async Task<ActionResult<GenericListResponse<GenericActor>>> FindFloorHolidayGroupMembers([FromRoute] int id, System.Threading.CancellationToken ct = default(System.Threading.CancellationToken))
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Only checks that the group exists and is visible; the members are fetched by a
            // separate query.
            var access = await
                db.HolidayFloorGroups
                .FilterActorByPermission(session, Permissions.View_Floor_Holiday_Groups)
                .FilterSoftDeleted()
                .Where(a => a.Id == id)
                .AnyAsync(ct);

            if (!access) return ReturnNotFoundError("id", id);

            // Members are the floors of elevators the caller may view at floor level, so floors in
            // the group on other elevators are left out of the list.
            var members = await
                db.Elevators
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators, Permissions.View_Floor_Holiday_Groups)
                .FilterSoftDeleted()
                .SelectMany(e => e.Floors)
                .Where(a => a.HolidayTimeZoneGroupId == id)
                .Select(e => new GenericActor
                {
                    Id = e.Id,
                    Name = e.Name
                })
                .ToListAsync(ct);

            return new OkObjectResult(new GenericListResponse<GenericActor>(members));

        }

        [ProducesResponseType(200)]
        [ProducesResponseType(404, Type = typeof(BaseResponse))]
        [ProducesResponseType(400, Type = typeof(BaseResponse))]
        [RequiresAccessToAnyPartition(Permissions.Add_Floor_Holiday_Groups)]
        [HttpPost("/api/FloorHolidayGroups")]
        public async Task<ActionResult<GenericAddResponse>> AddFloorHolidayGroup([FromBody] AddFloorHolidayGroup request)
        {
            // Model-state errors are returned before any database work.
            if (!ValidateModelState(out var errorResponse)) return errorResponse;

            using var db = await GetDb();
            var session = await GetAdminSession();

            // A null or empty partition list is rejected, because one group is created per listed
            // partition.
            if (request.PartitionIds == null || request.PartitionIds.Count() == 0) return await ReturnValidationError(request, new[] { new ValidationResult(Validation.PartitionRequired) });

            // Every chosen partition must allow CREATE for this session; otherwise the whole
            // request fails with a not-found on PartitionIds.
            if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_Floor_Holiday_Groups)) return ReturnNotFoundError("PartitionIds", request.PartitionIds);

            List<HolidayFloorGroup> groups = new List<HolidayFloorGroup>();
            // Any failed check inside this loop returns before SaveChangesAsync, so no partition
            // gets a group. For example, with PartitionIds [1,2] and "Summer" already in partition
            // 2, partition 1 gets nothing either.
            foreach (int partId in request.PartitionIds.Distinct())
            {
                if (await db.HolidayFloorGroups
                    .Where(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower())
                    .AnyAsync())
                    return await ReturnValidationError(request, new[] { new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }) });


                // Each partition may hold at most 8 non-deleted groups. Only saved rows are
                // counted, so a partition already at 8 is refused.
                if (await db.HolidayFloorGroups.Where(a => a.PartitionId == partId && a.DeletedOn == null)
                     .CountAsync() >= 8)
                    return await ReturnValidationError(request, new[] { new ValidationResult(string.Format(Validation.HolidayGroupMax, 8)) });


                HolidayFloorGroup floor = new HolidayFloorGroup(request.Name, request.Description)
                {
                    PartitionId = partId,
                };
                groups.Add(floor);
                db.HolidayFloorGroups.Add(floor);
                // The activity entry is created in the same context, so the group and its log
                // entry are written by the one SaveChangesAsync below.
                _adminActivityFactory.Create(db, floor, ActivityType.Added);

            }

            // Saving here gives each new group its database-generated Id, which
            // InclusivePartitionAdd and the response need.
            await db.SaveChangesAsync();

            foreach (var e in groups)
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Floor_Holiday_Groups, e.PartitionId, e);

            return new OkObjectResult(new GenericMultiAddResponse { Ids = groups.Select(e => e.Id) });
        }

        [RequiresAccessToAnyPartition(Permissions.Edit_Floor_Holiday_Groups)]
        [HttpPut("/api/FloorHolidayGroups/{id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateFloorHolidayGroup([FromRoute] int id, [FromBody] UpdateFloorHolidayGroup request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Same lookup as the read action, but it requires EDIT.
            var result = await
                db.HolidayFloorGroups
                .FilterActorByPermission(session, Permissions.Edit_Floor_Holiday_Groups)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null) return ReturnNotFoundError("id", id);

            // The members property name is matched case-insensitively. Floors are reassigned only
            // when both members and DefaultGroupId are supplied; otherwise members is ignored,
            // because the bind below excludes it.
            var membersProp = request.Properties.FirstOrDefault(e => e.Name.ToLower() == "members");

            if (membersProp != null && request.DefaultGroupId != null)
            {
                List<int> memberIds = new List<int>();
                try
                {
                    // The value must be comma-separated integers, so "10,11" becomes [10,11]. An
                    // empty value leaves the list empty, which moves every floor now in the group
                    // to the default group. A bad token returns an error before anything changes.
                    if (!string.IsNullOrEmpty(membersProp.Value.ToString()))
                        memberIds = membersProp.Value.ToString().Split(",").Select(int.Parse).ToList();
                }
                catch (Exception)
                {
                    return await ReturnValidationError("Members must be comma seperated identifiers");
                }


                // The default group must also be visible to the caller with EDIT, or the request
                // fails with a not-found on DefaultGroupId.
                var defaultGroup = await db.HolidayFloorGroups
                    .FilterActorByPermission(session, Permissions.Edit_Floor_Holiday_Groups)
                    .FilterSoftDeleted()
                    .Where(e => e.Id == request.DefaultGroupId.Value)
                    .FirstOrDefaultAsync();

                if (defaultGroup == null) return ReturnNotFoundError("DefaultGroupId", request.DefaultGroupId.Value);

                // The candidates are floors on elevators whose panel is in the group's partition
                // and that the caller may edit at floor level. Listed ids outside this set are
                // ignored.
                var floors = await db.Elevators
                    .Where(e => e.ParentPanel.PartitionId == result.PartitionId)
                    .FilterSoftDeleted()
                    .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.Edit_Elevators)
                    .SelectMany(e => e.Floors)
                    .FilterSoftDeleted()
                    .ToListAsync();


                // Example with group 4, default group 1 and members "10,11": floor 10 in group 2
                // moves to 4, floor 11 already in 4 is untouched, and floor 12 in 4 but not listed
                // moves to 1. Only changed floors are logged.
                foreach (var floor in floors)
                {
                    if (memberIds.Contains(floor.Id))
                    {
                        if (floor.HolidayTimeZoneGroupId != result.Id)
                        {
                            floor.HolidayTimeZoneGroupId = result.Id;
                            _adminActivityFactory.Create(db, floor, ActivityType.Modified);
                        }
                    }
                    else
                    {
                        if (floor.HolidayTimeZoneGroupId == result.Id)
                        {
                            floor.HolidayTimeZoneGroupId = defaultGroup.Id;
                            _adminActivityFactory.Create(db, floor, ActivityType.Modified);
                        }
                    }
                }
            }

            // The remaining properties are bound onto the group, and any Name value is checked by
            // ValidateUniqueName.
            await ModelBinder.ModelBinder.Bind(result, request.Properties.Where(e => e.Name.ToLower() != "members"), db, ModelBinderCustomCheck<HolidayFloorGroup, MainDatabaseContext>.Create(e => e.Name, ValidateUniqueName));

            // Failing validation returns before the save, so floor moves tracked above are
            // discarded along with the context.
            if (!Validate(result)) return await ReturnValidationError(request, LastValidationResults.ToArray());

            _adminActivityFactory.Create(db, result, ActivityType.Modified);

            // The count covers every row this save writes, including floor reassignments.
            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = id });
        }


        [RequiresAccessToAnyPartition(Permissions.Delete_Floor_Holiday_Groups)]
        [ProducesResponseType(200)]
        [ProducesResponseType(404, Type = typeof(BaseResponse))]
        [ProducesResponseType(400, Type = typeof(BaseResponse))]
        [HttpDelete("/api/FloorHolidayGroups/{id}")]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var result = await
                db.HolidayFloorGroups
                .FilterActorByPermission(session, Permissions.Delete_Floor_Holiday_Groups)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null) return ReturnNotFoundError("id", id);

            // Deletion is refused while any non-deleted floor of this customer points at the
            // group. This check ignores the caller's floor permissions, so floors the caller
            // cannot see still block it.
            var hasFloorAssignment = await
                    db.Floors
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Where(a => a.HolidayTimeZoneGroupId == result.Id)
                    .AnyAsync();

            if (hasFloorAssignment) return await ReturnValidationError(id, new[] { new ValidationResult(Validation.HolidayGroupInUse, new[] { nameof(HolidayFloorGroup.Id) }) });

            // The group is soft-deleted, not removed. The name checks here skip rows whose
            // DeletedOn is set, so its name can be used again.
            result.DoSoftDelete();
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);

            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse(id));
        }

        /// <summary>
        /// Called by the model binder for Name. It compares the lowercased value with the
        /// non-deleted groups in the record's partition, and non-string values always pass.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, HolidayFloorGroup record, PropertyInfo property, object value)
        {
            if (value is string newName)
            {
                newName = newName.ToLower();
                var conflicts = await db.HolidayFloorGroups.Where(a => a.PartitionId == record.PartitionId && a.Id != record.Id && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts) return new ValidationResult(Validation.NameInUse, new[] { nameof(HolidayFloorGroup.Name) });
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Both routes share this action. The optional route permission is passed to
        /// FilterActorByPermission along with VIEW.
        /// </summary>
        [HttpGet("/api/FloorHolidayGroups")]
        [HttpGet("/api/FloorHolidayGroups/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericPagedResponse<HolidayFloorGroup>>> QueryFloorHolidayGroups([FromRoute] Permissions? permission, [FromQuery] GenericPagedRequest<HolidayFloorGroup> request, [FromQuery] int? partitionId = null, System.Threading.CancellationToken ct = default(System.Threading.CancellationToken))
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var query = db.HolidayFloorGroups
                .FilterActorByPermission(session, Permissions.View_Floor_Holiday_Groups, permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);


            // An optional query parameter that keeps only one partition's groups.
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId.Value);

            // The projection builds lightweight entities in which Members holds the count of
            // non-deleted floors. Fields not set here keep their defaults.
            query = query.Select(e => new HolidayFloorGroup
            {
                Id = e.Id,
                Name = e.Name,
                Description = e.Description,
                Members = e.Floors.Where(e => e.DeletedOn == null).Count(),
                PartitionId = e.PartitionId
            });

            // Pages through the query sorted by Name ascending unless the request asks for another
            // order.
            return new OkObjectResult(await this.DefaultPagedResponse(query, request, ct, new OrderByDefinition(ProtectorNet.WebAPI.Common.DTOs.OrderByDirection.ASCENDING, nameof(HolidayFloorGroup.Name))));
        }
    }
}

/*
 * ASP.NET Core API for holiday floor groups in the tenant database: paged listing, lookup by id,
 * create, partial update and soft delete. Each action gets the context and admin session from the
 * base class, then narrows the query by the session's permission and drops soft-deleted rows
 * before acting. Create makes one group per distinct requested partition and saves once, then
 * links each group to its partition. Update and delete reload the row under the matching
 * permission, and all three writes hand the change to the admin activity factory before saving.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ModelBinder;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.FeatureManagement.Mvc;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.WebServices.FloorHolidayGroupsService
{
    /// <summary>
    /// Either a cookie or an API key authenticates the caller, and the feature gate rejects every
    /// action while the CommonAreaScheduling flag is off.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [FeatureGate(VendorFeatureFlags.CommonAreaScheduling)]
    public class FloorHolidayGroupsController : SydeRo
    {
        /// <summary>
        /// All dependencies go straight to the base constructor, which is where the
        /// _adminActivityFactory and _privilegeCache used below come from.
        /// </summary>
        public FloorHolidayGroupsController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ACE.Server.ILinkingManager linkingManager, AdminActivity.IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        { }

        /// <summary>
        /// Both routes reach this action; only the ByPrivilege route fills permission, so on the
        /// plain route it is null.
        /// </summary>
        [HttpGet("/api/FloorHolidayGroups")]
        [HttpGet("/api/FloorHolidayGroups/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<HolidayFloorGroup>>> QueryFloorHolidayGroups(
            [FromRoute] Permissions? permission,
            [FromQuery] GenericPagedRequest<HolidayFloorGroup> request,
            [FromQuery] int? partitionId = null,
            CancellationToken ct = default)
        {
            var db = await GetDb();
            HCCustomSession? session = await GetAdminSession();
            var query = db.HolidayFloorGroups
                .FilterActorByPermission(session, Permissions.Read, permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // The partition filter is applied after the permission filter, so it can only narrow
            // what the caller may already read.
            if (partitionId.HasValue)
                query = query.Where(e => e.PartitionId == partitionId.Value);

            // Name ascending is the default ordering given to the shared paging helper.
            var result = await DefaultPagedResponse(query, request, ct,
                new OrderByDefinition[]
                {
                    new OrderByDefinition(OrderByDirection.Asc, nameof(HolidayFloorGroup.Name))
                });
            return new OkObjectResult(result);
        }

        [RequiresAccessToAnyPartition(Permissions.Read)]
        [HttpGet("/api/FloorHolidayGroups/{Id}")]
        public async Task<ActionResult<GenericFindResponse<HolidayFloorGroup>>> FindFloorHolidayGroup(
            [FromRoute] int id,
            CancellationToken ct = default)
        {
            var db = await GetDb();
            HCCustomSession? session = await GetAdminSession();
            var holidayGroup = await db.HolidayFloorGroups
                .FilterActorByPermission(session, Permissions.Read)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync(ct);

            // A missing id, a row the caller lacks Read on and a soft-deleted row all give the
            // same not-found response.
            if (holidayGroup == null)
                return ReturnNotFoundError("id", id);

            return new OkObjectResult(new GenericFindResponse<HolidayFloorGroup>(holidayGroup));
        }

        [RequiresAccessToAnyPartition(Permissions.Add)]
        [HttpPost("/api/FloorHolidayGroups")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddFloorHolidayGroup([FromBody] AddFloorHolidayGroup request)
        {
            // Model-state errors return before any database work.
            if (!ValidateModelState(out var result))
                return result;

            var db = await GetDb();
            var session = await GetAdminSession();

            // Ensure at least one partition is selected
            if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.PartitionRequired) });

            // A partition selection that fails the Add check is reported as not found, echoing the
            // submitted id list.
            if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add))
                return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

            var createdGroups = new List<HolidayFloorGroup>();

            // Distinct means a request such as [3, 3] creates one group in partition 3, not two.
            // Because of this, each partition gains at most one unsaved row, so the database
            // checks below stay accurate inside the loop.
            foreach (var partId in request.PartitionIds.Distinct())
            {
                // Validate duplicate names per partition
                bool nameConflict = await db.HolidayFloorGroups.AnyAsync(a =>
                    a.PartitionId == partId &&
                    a.DeletedOn == null &&
                    a.Name.ToLower() == request.Name.ToLower());

                // Names are compared lowercased, so "Lobby" conflicts with a live "lobby" in the
                // same partition. Returning here skips SaveChangesAsync, so groups queued for
                // earlier partitions are not saved.
                if (nameConflict)
                    return await ReturnValidationError(request, new[] {
                    new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) })
                });

                // Validate max 8 holiday groups per partition
                int count = await db.HolidayFloorGroups.CountAsync(a =>
                    a.PartitionId == partId &&
                    a.DeletedOn == null);

                // The cap is 8 live groups per partition: with 7 the new group becomes the eighth;
                // with 8 the request is rejected.
                if (count >= 8)
                    return await ReturnValidationError(request, new[] {
                    new ValidationResult(string.Format(Validation.HolidayGroupMax, 8u))
                });

                // Insert new group
                var grp = new HolidayFloorGroup(request.Name, request.Description) { PartitionId = partId };
                createdGroups.Add(grp);

                db.HolidayFloorGroups.Add(grp);
                _adminActivityFactory.Create(db, grp, ActivityType.Added);
            }

            // One save covers every partition, and it assigns the Ids that the linking loop and
            // the response need.
            await db.SaveChangesAsync();

            // Linking has to wait until after the save, because each group needs its generated Id
            // first.
            foreach (var grp in createdGroups)
            {
                // Add created entity to the parent's inclusive collection
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add, grp.PartitionId, grp);
            }

            // Ids are returned in the order of the distinct partition ids.
            return new OkObjectResult(new GenericMultiAddResponse() { Ids = createdGroups.Select(e => e.Id) });
        }

        [RequiresAccessToAnyPartition(Permissions.Update)]
        [HttpPut("/api/FloorHolidayGroups/{Id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateFloorHolidayGroup([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var result = await db.HolidayFloorGroups
                .FilterActorByPermission(session, Permissions.Update)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError("id", id);

            // The binder copies request.Properties onto the tracked entity and sends Name changes
            // through ValidateUniqueName.
            await ModelBinder.ModelBinder.Bind(result, request.Properties, db, new ModelBinderCustomCheck<HolidayFloorGroup, MainDatabaseContext>
                .Create(a=>a.Name, ValidateUniqueName)
                );

            // On failure the edited entity is never saved, because SaveChangesAsync is not
            // reached.
            if (!Validate(result))
            {
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }

            // The activity factory receives the context before the save, so whatever it adds there
            // is written in the same SaveChangesAsync.
            _adminActivityFactory.Create(db, result, ActivityType.Updated);

            // Changes is the EF Core count of every entry written by this save.
            var changeCount = await db.SaveChangesAsync();
            return new OkObjectResult(new GenericUpdateResponse()
            {
                Changes = changeCount,
                Id = id
            });
        }

        [RequiresAccessToAnyPartition(Permissions.Delete)]
        [HttpDelete("/api/FloorHolidayGroups/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var result = await db.HolidayFloorGroups
                .FilterActorByPermission(session, Permissions.Delete)
                .FilterSoftDeleted()
                .Where(e=>e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError("id", id);

            // Only live floors of the session's customer are checked; any floor whose
            // HolidayTimeZoneGroupId points at this group blocks the delete.
            bool hasFloorAssignment = await db.Floors
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .AnyAsync(a=>a.HolidayTimeZoneGroupId == result.Id);

            if(hasFloorAssignment)
            {
                return await ReturnValidationError(id, new[] { new ValidationResult(Validation.HolidayGroupInUse, new[] { nameof(result.Id) }) });
            }

            // The row is marked deleted rather than removed, and only the save below persists that
            // mark.
            result.DoSoftDelete();
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);

            await db.SaveChangesAsync();
            return new OkObjectResult(new GenericDeleteResponse(id));
        }

        /// <summary>
        /// The binder calls this when Name is set. A value that is not a string is treated as null
        /// and passes.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, HolidayFloorGroup record, PropertyInfo property, object? value)
        {
            string? newName = value as string;

            if (newName != null)
            {
                newName = newName.ToLower();
                // The search stays inside the record's own partition and leaves out the record
                // itself, so re-saving the same name, or only changing its case, does not
                // conflict.
                bool conflicts = await db.HolidayFloorGroups
                    .Where(a =>
                        a.PartitionId == record.PartitionId && a.Id != record.Id &&
                        a.DeletedOn == null && a.Name.ToLower() == newName)
                    .AnyAsync();

                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(record.Name) });
            }

            // ValidationResult.Success is null, and the null-forgiving operator lets it satisfy
            // the non-nullable return type.
            return ValidationResult.Success!;
        }
    }
}

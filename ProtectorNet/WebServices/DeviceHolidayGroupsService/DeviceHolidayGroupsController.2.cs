/*
 * Serves the REST endpoints that list, fetch, create, rename and soft-delete holiday device groups
 * for the current tenant's admin session. Each action first gets the tenant database and the admin
 * session, then narrows the group set with FilterActorByPermission under the permission that fits
 * the action, and with FilterSoftDeleted. Creation fans one request out into a group per chosen
 * partition and checks name clashes and the per-partition cap before a single save. Renames route
 * the Name property through ValidateUniqueName during model binding. Deletion is refused while
 * input or relay configuration items still point at the group.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ModelBinder;
using System.Reflection;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{

    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class DeviceHolidayGroupsController : SydeRo
    {
        public DeviceHolidayGroupsController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
        }

        /// <summary>
        /// The first route passes no Permission value, so permission stays null there; the second
        /// takes it from the path.
        /// </summary>
        [HttpGet("/api/DeviceHolidayGroups")]
        [HttpGet("/api/DeviceHolidayGroups/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<HolidayIOGroup>>> QueryDeviceHolidayGroups([FromRoute] Permissions? permission, [FromQuery]GenericPagedRequest<HolidayIOGroup> request, [FromQuery]int? partitionId = null, CancellationToken ct = default)
        {
            var db = await GetDb();

            var session = await GetAdminSession();

            // Groups are filtered by the session under View_Holidays and the optional route
            // permission, then soft-deleted rows are dropped, then the request's own filter is
            // applied.
            IQueryable<HolidayIOGroup> query = db.HolidayDeviceGroups.FilterActorByPermission(session, Permissions.View_Holidays, permission).FilterSoftDeleted().OptionalFilter(request.Filter);
            if (partitionId.HasValue)
                query = query.Where(e => e.PartitionId == partitionId.Value);

            // Pages the query, with ascending Name given as the default ordering.
            var response = await DefaultPagedResponse<HolidayIOGroup>(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
            return new OkObjectResult(response);
        }

        [RequiresAccessToAnyPartition(Permissions.View_Holidays)]
        [HttpGet("/api/DeviceHolidayGroups/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<HolidayIOGroup>>> FindDeviceHolidayGroup([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();

            var session = await GetAdminSession();

            // Applies the same permission and soft-delete filters as the listing, so a group the
            // session cannot view gives the same 404 as a missing one.
            var holidayGroup = await db.HolidayDeviceGroups.FilterActorByPermission(session, Permissions.View_Holidays).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync(ct);
            if (holidayGroup == null)
                return ReturnNotFoundError("id", id);


            return new OkObjectResult(new GenericFindResponse<HolidayIOGroup>(holidayGroup));
        }

        [RequiresAccessToAnyPartition(Permissions.Add_Holidays)]
        [HttpPost("/api/DeviceHolidayGroups")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddDeviceHolidayGroup([FromBody] AddDeviceHolidayGroup request)
        {
            ActionResult? ar;
            if (!ValidateModelState(out ar))
                return ar!;

            var db = await GetDb();
            var session = await GetAdminSession();
            // An absent or empty partition list is a validation error, since each group is created
            // for exactly one partition.
            if(request.PartitionIds == null || request.PartitionIds.Count() == 0)
            {
                var arR = await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));
                return arR;
            }
            // A failed partition check is reported as not found for PartitionIds, not as a
            // validation error.
            var partitionValidResult = await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_Holidays);
            if (!partitionValidResult)
            {
                return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);
            }

            var created = new List<HolidayIOGroup>();

            foreach (var partId in request.PartitionIds)
            {
                var grp = db.HolidayDeviceGroups;

                // Names are compared in lower case, so "Easter" clashes with "easter" among live
                // groups of the same partition. A partition listed twice in the request also fails
                // here on its second pass, because a group for it is already in created.
                if (created.Any(c => c.PartitionId == partId) || await grp.Where(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()).AnyAsync())
                {
                    var arl = await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));
                    return arl;
                }

                // Only saved, non-deleted rows are counted, because groups queued by this request
                // are not saved until after the loop. With 8 live groups in a partition, the
                // request fails before a ninth is queued.
                var grpCount = await grp.Where(a => a.PartitionId == partId && a.DeletedOn == null).CountAsync();
                if (grpCount >= 8)
                {
                    var arl = await ReturnValidationError(request, new ValidationResult(string.Format(Validation.HolidayGroupMax, 8)));
                    return arl;
                }

                var toAdd = new HolidayIOGroup(request.Name, request.Description)
                {
                    PartitionId = partId
                };

                // Groups and their activity records are only queued here. An early return on a
                // later partition comes before SaveChangesAsync, so this request stores none of
                // them.
                created.Add(toAdd);
                db.HolidayDeviceGroups.Add(toAdd);
                _adminActivityFactory.Create(db, toAdd, ActivityType.Added);
            }            

            // One save writes every group and activity record queued for all partitions.
            await db.SaveChangesAsync();

            // Runs per created group only after the save, once the rows exist in the database.
            foreach (var e in created)
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.View_Holidays, e.PartitionId, e);

            // The Ids are read from the saved entities, one per requested partition, in request
            // order.
            return new OkObjectResult(new GenericMultiAddResponse { Ids = created.Select(e => e.Id) });
        }

        [RequiresAccessToAnyPartition(Permissions.Edit_Holidays)]
        [HttpPut("/api/DeviceHolidayGroups/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]



        public async Task<ActionResult<GenericUpdateResponse>> UpdateDeviceHolidayGroup([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Looks the group up under Edit_Holidays, so a group the session can view but not edit
            // is reported as not found.
            var result = await db.HolidayDeviceGroups.FilterActorByPermission(session, Permissions.Edit_Holidays).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
            if (result == null)
                return ReturnNotFoundError("id", id);

            // Applies only the properties named in the request; a new Name is checked by
            // ValidateUniqueName while binding.
            await ModelBinder.ModelBinder.Bind(result, request.Properties, db, ModelBinderCustomCheck<HolidayIOGroup, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));

            // On failure, the errors are read from LastValidationResults, which is not read
            // anywhere else in this class.
            if (!Validate(result))
            {
                var lvr = await ReturnValidationError(request, LastValidationResults.ToArray());
                return lvr;
            }

            _adminActivityFactory.Create(db, result, ActivityType.Modified);

            // The response reports how many rows the save changed.
            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = id });
        }

        [RequiresAccessToAnyPartition(Permissions.Delete_Holidays)]
        [HttpDelete("/api/DeviceHolidayGroups/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteDeviceHolidayGroup([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var holidayGroup = await db.HolidayDeviceGroups.FilterActorByPermission(session, Permissions.Delete_Holidays).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
            if (holidayGroup == null)
                return ReturnNotFoundError("id", id);

            // A group counts as in use only through configuration items whose parent panel is not
            // deleted, looked up under the session's customer.
            var hasInputAssignment = await db.IOInputConfigurationItems.BindCustomer(session.CustomerId).Where(e => e.HolidayGroupId == holidayGroup.Id && e.ParentPanel.DeletedOn == null).AnyAsync();
            var hasOutputAssignment = await db.IORelayConfigurationItems.BindCustomer(session.CustomerId).Where(e => e.HolidayGroupId == holidayGroup.Id && e.ParentPanel.DeletedOn == null).AnyAsync();

            if (hasInputAssignment || hasOutputAssignment)
            {
                var lvr = await ReturnValidationError(id, new ValidationResult(Validation.HolidayGroupInUse,new[] { "Id" }));
                return lvr;
            }


            // The row is kept and only marked deleted, so the lookups above and FilterSoftDeleted
            // skip it from now on.
            holidayGroup.DoSoftDelete();
            _adminActivityFactory.Create(db, holidayGroup, ActivityType.Deleted);
            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse(id));
        }

        /// <summary>
        /// Name check plugged into model binding for updates; it returns ValidationResult.Success
        /// when there is no clash.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, HolidayIOGroup record, PropertyInfo property, object? value)
        {

            // A null or non-string value skips the check and passes.
            string? newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();

                var grp = db.HolidayDeviceGroups;

                // Excludes the record's own Id, so changing only the letter case of a group's
                // current name passes. Groups in other partitions may share the name.
                bool conflicts = await grp.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(property.Name) });
            }
            return ValidationResult.Success!;
        }
    }
}

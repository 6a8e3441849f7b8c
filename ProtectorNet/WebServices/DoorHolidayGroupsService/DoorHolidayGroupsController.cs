/*
 * Provides HTTP endpoints to look up, list the doors of, update, add, soft-delete and page through
 * door holiday groups. Each action opens a tenant database context with GetDb, loads the admin
 * session, and filters queries by that session's permissions and by soft-deletion before acting. A
 * filtered lookup that finds nothing returns not-found, so a group the admin may not see looks the
 * same as one that does not exist. Writes create activity entries through _adminActivityFactory
 * before SaveChangesAsync, so they are saved together with the change. Update can also move doors
 * between groups, and delete notifies _dsrAccessPointLink once the soft delete is saved.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Server;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ModelBinder;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace ProtectorNet.WebServices.DoorHolidayGroupsService
{
    /// <summary>
    /// A request is accepted if any one of the three listed authentication schemes signs it in.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class DoorHolidayGroupsController: SydeRo
    {
        /// <summary>
        /// Only DeleteDoorHolidayGroup uses this, to report a group's removal after the database
        /// save.
        /// </summary>
        readonly IDSRAccessPointLink _dsrAccessPointLink;
        public DoorHolidayGroupsController(IMultiTenantConfigurationManager multiTenantConfigurationManager,
           ITenantDatabaseLocator dbLocator,
           ILinkingManager linkingManager,
           IAdminActivityFactory adminActivityFactory,
           ProtectorNet.Auth.Abstract.IPrivilegeCache privilegeCache,
           IDSRAccessPointLink dsrAccessPointLink)
           : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _dsrAccessPointLink = dsrAccessPointLink;
        }

        /// <summary>
        /// Returns the door holiday group with the specified id
        /// </summary>
        [RequiresAccessToAnyPartition((Permissions.View_Door_Holiday_Groups))]
        [HttpGet("/api/DoorHolidayGroups/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404, Type = typeof(BaseResponse))]
        public async Task<ActionResult<GenericFindResponse<HolidayDoorGroup>>> FindDoorHolidayGroup([FromRoute] int id, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The permission filter runs before the id match, so a group outside the admin's view
            // permission yields 404 rather than a forbidden response.
            var holidayGroup = await db.HolidayDoorGroups
               .FilterActorByPermission(session, Permissions.View_Door_Holiday_Groups)
               .FilterSoftDeleted()
               .FirstOrDefaultAsync(a => a.Id == id, ct);
            
            if (holidayGroup == null)
                return ReturnNotFoundError(nameof(id), id);
            
            return new OkObjectResult(
                new GenericFindResponse<HolidayDoorGroup>(holidayGroup)
               );
        }

        /// <summary>
        /// Returns the doors assigned to the door holiday group with the specified id
        /// </summary>
        [RequiresAccessToAnyPartition((Permissions.View_Door_Holiday_Groups))]
        [HttpGet("/api/DoorHolidayGroups/{id}/Members")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404, Type = typeof(BaseResponse))]
        public async Task<ActionResult<GenericListResponse<GenericActor>>> FindDoorHolidayGroupMembers([FromRoute] int id, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // AnyAsync only checks that the group is visible under view permission without loading
            // it, so a hidden group gives 404 even when doors point at it.
            if(!await db.HolidayDoorGroups
                 .FilterActorByPermission(session, Permissions.View_Door_Holiday_Groups)
                 .FilterSoftDeleted()
                 .AnyAsync(a => a.Id == id, ct))
                return ReturnNotFoundError(nameof(id), id);

            // Doors are filtered separately by ViewDoors, with ViewDoorHolidayGroups as the device
            // filter permission, so the list can hold fewer doors than the group really has. The
            // projection reads only Id and Name, and a group with no visible doors gives an empty
            // list.
            var members = await db.Doors
               .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors, substitutePermission: Permissions.View_Door_Holiday_Groups)
               .OfType<Door>()
               .FilterSoftDeleted()
               .Where(a => a.HolidayTimeZoneGroupId == id)
               .Select(e => new GenericActor()
               { 
                   Id = e.Id,
                   Name= e.Name
               })
               .ToListAsync(ct);

            return new OkObjectResult(
                new GenericListResponse<GenericActor>(members)
                );
        }


        /// <summary>
        /// Updates the door holiday group with the specified id
        /// </summary>
        [RequiresAccessToAnyPartition((Permissions.Edit_Door_Holiday_Groups))]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [HttpPut("/api/DoorHolidayGroups/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400, Type = typeof(BaseResponse))]
        [ProducesResponseType(404, Type = typeof(BaseResponse))]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorHolidayGroup([FromRoute] int id, [FromBody] UpdateDoorHolidayGroup request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Editing needs the group to be visible under EditDoorHolidayGroups, so a group the
            // admin can only view returns 404.
            var result = await db.HolidayDoorGroups
                   .FilterActorByPermission(session, Permissions.Edit_Door_Holiday_Groups)
                   .FilterSoftDeleted()
                   .FirstOrDefaultAsync(e => e.Id == id);

            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // Membership comes in as a property named "members", matched without regard to case.
            // It is applied only when DefaultGroupId is also given; otherwise it is ignored, and
            // it is also excluded from binding further down.
            var membersProp = request.Properties.FirstOrDefault(e => e.Name.ToLower() == "members");
            if(membersProp != null && request.DefaultGroupId.HasValue)
            {
                var memberIds = new List<int>();
                try
                {
                    // For example "3,7,12" becomes [3, 7, 12]. An empty value leaves the list
                    // empty, so every current member is moved to the default group. A non-numeric
                    // entry throws and becomes the validation error below.
                    if(!string.IsNullOrEmpty(membersProp.Value.ToString()))
                        memberIds = membersProp.Value.ToString().Split(",").Select(int.Parse).ToList();
                }
                catch (Exception)
                {
                    return await ReturnValidationError("Members must be comma seperated identifiers");
                }
                
                // The default group must also be visible and editable under the admin's
                // permissions, or the request ends with 404 before any door is changed.
                var defaultGroup = await db.HolidayDoorGroups
                       .FilterActorByPermission(session, Permissions.Edit_Door_Holiday_Groups)
                       .FilterSoftDeleted()
                       .FirstOrDefaultAsync(e => e.Id == request.DefaultGroupId.Value);
                if (defaultGroup == null)
                    return ReturnNotFoundError(nameof(request.DefaultGroupId), request.DefaultGroupId.Value);

                // Only live doors on panels in this group's partition that the admin may edit are
                // loaded. Listed ids that match none of them are ignored without an error.
                var doors = await db.Doors.FilterSoftDeleted()
                    .Where(e => e.ParentPanel.PartitionId == result.PartitionId)
                    .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Edit_Doors)
                    .OfType<Door>()
                    .ToListAsync();
                // Example: group 5 with members "3,7". Door 3, now in group 2, moves to 5. Door 9,
                // now in 5 but not listed, moves to the default group. Door 7, already in 5, is
                // left alone and gets no activity entry.
                foreach(var door in doors)
                {
                    if (memberIds.Contains(door.Id)&&door.HolidayTimeZoneGroupId!=result.Id)
                    {
                        
                        door.HolidayTimeZoneGroupId = result.Id;
                        _adminActivityFactory.Create(db, door, ActivityType.Modified);
                    }
                    else if (!memberIds.Contains(door.Id)&&door.HolidayTimeZoneGroupId==result.Id)
                    {
                        door.HolidayTimeZoneGroupId=defaultGroup.Id;
                        _adminActivityFactory.Create(db, door, ActivityType.Modified);
                    }
                       

                }
            }

            // Every property except "members" is copied onto the group. A Name change first passes
            // ValidateUniqueName, which limits names to one per partition.
            await result.Bind(
                request.Properties.Where(e => e.Name.ToLower() != "members"),
                db,
                ModelBinderCustomCheck<HolidayDoorGroup, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));

            // On failure the method returns before SaveChangesAsync, so any door reassignments
            // tracked above are dropped when the context is disposed.
            if (!Validate(result))
                return await BaseController.ReturnValidationError(request, LastValidationResults.ToArray());

            // The group's edit is logged even if only door memberships changed. The count returned
            // covers every row the save writes, door updates included.
            _adminActivityFactory.Create(db, result, ActivityType.Modified);
            
            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(
                new GenericUpdateResponse() { Changes = changeCount, Id = id }
                );
        }

        /// <summary>
        /// Adds a door holiday group to each of the specified partitions
        /// </summary>
        [RequiresAccessToAnyPartition((Permissions.Add_Door_Holiday_Groups))]
        [HttpPost("/api/DoorHolidayGroups")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404, Type = typeof(BaseResponse))]
        [ProducesResponseType(400, Type = typeof(BaseResponse))]
        public async Task<ActionResult<GenericAddResponse>> AddDoorHolidayGroup([FromBody] AddDoorHolidayGroup request)
        {
            // Model-state errors are rejected before a database context is opened.
            if (!this.ValidateModelState(out var badStateAction))
                return badStateAction;

            using var db = await GetDb();
            var session = await GetAdminSession();

            // A group must be created in at least one partition, so a null or empty list is a
            // validation error.
            if (request.PartitionIds is null || request.PartitionIds.Count() == 0)
                return await BaseController.ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.PartitionRequired) });            

            // Every listed partition must allow AddDoorHolidayGroups; if any fails, the whole
            // request returns not-found naming PartitionIds.
            if (!await ValidatePartitionSelection(request, session, request.PartitionIds , Permissions.Add_Door_Holiday_Groups))
                return BaseController.ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

            var entities = new List<HolidayDoorGroup>();
            foreach (var partId in request.PartitionIds)
            {
                // Names are compared without regard to case within the partition, and soft-deleted
                // groups are ignored. A clash in any partition rejects the whole request; nothing
                // is written, because the groups added so far are only tracked, not saved.
                if (await db.HolidayDoorGroups.AnyAsync(a =>a.PartitionId==partId&&a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                    return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));

                var entry = new HolidayDoorGroup(request.Name, request.Description)
                {
                    PartitionId = partId
                };
                entities.Add(entry);
                // The new group is only tracked here, and its Id stays unset until the save below.
                db.HolidayDoorGroups.Add(entry);
                _adminActivityFactory.Create(db, entry, ActivityType.Added);
            }

            // One save writes all the groups and their activity entries, so they succeed or fail
            // as a set.
            await db.SaveChangesAsync();

            foreach (var entity in entities)
            {
                // This runs after the save, once each entity carries its generated Id.
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Door_Holiday_Groups, entity.PartitionId, entity);
            }

            // Ids come back in the same order as PartitionIds in the request.
            return new OkObjectResult(
                new GenericMultiAddResponse() { Ids = entities.Select(e => e.Id) }
                );
        }

        /// <summary>
        /// Deletes the door holiday group with the specified id
        /// </summary>
        [RequiresAccessToAnyPartition((Permissions.Delete_Door_Holiday_Groups))]
        [HttpDelete("/api/DoorHolidayGroups/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404, Type = typeof(BaseResponse))]
        [ProducesResponseType(400, Type = typeof(BaseResponse))]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteDoorHolidayGroup([FromRoute] int id)
        {            
            HolidayDoorGroup holidayGroup;
            using var db = await GetDb();
            // Both are declared outside the block so that the later checks and the link
            // notification can use them.
            HCCustomSession session;
            {
                session = await GetAdminSession();
                
                // The lookup uses DeleteDoorHolidayGroups, so only groups the admin may delete are
                // found.
                holidayGroup = await db.HolidayDoorGroups
                    .FilterActorByPermission(session, Permissions.Delete_Door_Holiday_Groups)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);
            }
            
            if (holidayGroup == null)
                return ReturnNotFoundError(nameof(id), id);

            // Doors are scoped only by customer, not by the admin's permissions, so a live door
            // the admin cannot see still blocks deletion. Doors on soft-deleted panels are
            // ignored.
            var hasDoorAssignment = await db.Doors.BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .AnyAsync(e => e.HolidayTimeZoneGroupId == holidayGroup.Id && e.ParentPanel.DeletedOn == null);

            if (hasDoorAssignment)
                return await BaseController.ReturnValidationError(id, new ValidationResult(Validation.HolidayGroupInUse,new string []{ "Id" }));

            // The row stays in the database and is only marked deleted, which is why other queries
            // need FilterSoftDeleted.
            holidayGroup.DoSoftDelete();           
            _adminActivityFactory.Create(db, holidayGroup, ActivityType.Deleted);

            await db.SaveChangesAsync();

            // The access-point link is told only after the save has succeeded, using the partition
            // and id from the loaded group.
            _dsrAccessPointLink.DeleteHolidayGroup(session.TenantId, holidayGroup.PartitionId, holidayGroup.Id, DSRSourceType.DoorHolidayGroup);

            return new OkObjectResult(
                new GenericDeleteResponse(id)
                );
        }

        /// <summary>
        /// Returns a paged set of door holiday groups
        /// </summary>
        /// <remarks>
        /// 
        /// Example request body (note the "props" field is optional, specifying an empty array or omitting it will return all public properties of the object):
        /// 
        /// GET api/DoorHolidayGroups             
        /// {
        ///     "filter":[{
        ///         "property":"Name",
        ///             "comparator":0,
        ///             "value":"Partition"
        ///     }],
        ///     "page":1,
        ///     "perPage":1,
        ///     "props":["Id"]
        /// }
        /// 
        /// Queryable members:
        ///
        ///     - Name
        ///
        /// Queryable Sub-Entities:
        ///
        ///     - N/A
        ///     
        /// Filter Comparator Form:
        /// 
        ///     Equals = 0,
        ///     NotEquals = 1,
        ///     LessThan = 2,
        ///     LessThanOrEquals = 3,
        ///     GreaterThan = 4,
        ///     GreaterThanOrEquals = 5,
        ///     In = 6
        ///
        /// </remarks>
        [HttpGet("/api/DoorHolidayGroups")]
        [HttpGet("/api/DoorHolidayGroups/ByPrivilege/{permission}")]
        public async Task<ActionResult<IPagedResultSet<HolidayDoorGroup>>> QueryDoorHolidayGroups(
            [FromRoute] Permissions? permission, 
            [FromQuery] GenericPagedRequest<HolidayDoorGroup> request,
            [FromQuery] int? partitionId = null,
            CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // The optional permission route value is passed to the permission filter along with
            // ViewDoorHolidayGroups. The caller's filter is applied to the same query.
            var result = db.HolidayDoorGroups
                .FilterActorByPermission(session, Permissions.View_Door_Holiday_Groups, permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // With no partitionId, groups from every partition the admin can see are returned.
            if(partitionId.HasValue)
                result = result.Where(e => e.PartitionId == partitionId.Value);
            
            // The projection runs in the database; Members becomes the count of the group's
            // non-deleted doors, and properties not listed here keep their default values.
            result = result.Select(e=>new HolidayDoorGroup() {
                Id = e.Id,
                Name = e.Name,
                Description = e.Description,
                Members = e.Doors.Count(e => e.DeletedOn == null),
                PartitionId = e.PartitionId
            });
            // Results are paged and sorted by Name ascending unless the request says otherwise.
            return new OkObjectResult(
               await DefaultPagedResponse(
                   result,
                   request, ct, new OrderByDefinition(WebAPI.Common.DTOs.OrderByDirection.Ascending, nameof(HolidayDoorGroup.Name)))
               );
        }

        /// <summary>
        /// Called by the model binder when a Name value is bound during an update. Any value that
        /// is not a string passes unchecked.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, HolidayDoorGroup record, PropertyInfo property, object value)
        {

            if (value is string newName)
            {
                newName = newName.ToLower();
                
                // The lower-cased name is matched against live groups in the record's own
                // partition, so the same name may exist in other partitions.
                var conflicts = await db.HolidayDoorGroups
                    .Where(a => a.Id != record.Id && a.PartitionId==record.PartitionId&& a.DeletedOn == null && a.Name.ToLower() == newName)
                    .AnyAsync();
                
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(HolidayDoorGroup.Name) });

            }
            // Returned when the value is not a string or no live group in the partition has the
            // same name.
            return ValidationResult.Success;

        }
    }
}

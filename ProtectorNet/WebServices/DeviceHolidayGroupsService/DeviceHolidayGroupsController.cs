/*
 * Serves the create, list, read, member-list, update and soft-delete endpoints for holiday groups
 * of panel inputs and outputs. Each action opens its own database context through GetDb and reads
 * the admin session through GetAdminSession. Every lookup goes through FilterActorByPermission
 * with the permission for that action, and through FilterSoftDeleted. Changes are made on tracked
 * entities, logged with _adminActivityFactory against the same context, and written with a single
 * SaveChangesAsync at the end. Updates move inputs and outputs in and out of a group by changing
 * their HolidayGroupId; a delete is refused while any input or output on a live panel still refers
 * to the group.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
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
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{
    /// <summary>
    /// A caller authenticated by any one of the three listed schemes reaches these actions; the
    /// per-action attributes and session filters then check permissions.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class DeviceHolidayGroupsController : SydeRo
    {

        #region constructor

        public DeviceHolidayGroupsController(CommonActors.IMultiTenantConfigurationManager multiTenantConfigurationManager, MultiTenant.Database.ITenantDatabaseLocator dbLocator, ACE.Server.ILinkingManager linkingManager, AdminActivity.IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
        }

        #endregion

        #region Operations


        [HttpPost("/api/DeviceHolidayGroups")]
        [RequiresAccessToAnyPartition(Db.Permissions.Add_Device_Holiday_Groups)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddDeviceHolidayGroup([FromBody] AddDeviceHolidayGroup request)
        {
            if (!ValidateModelState(out ActionResult validationResponse)) return validationResponse;
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // A missing or empty PartitionIds is rejected before the partition check and before
            // any database work.
            if ((request.PartitionIds == null) || (request.PartitionIds.Count() == 0))
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));
            }
            // Every requested partition must pass ValidatePartitionSelection with the add
            // permission, or the request fails as not found and no partition gets a group.
            if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Db.Permissions.Add_Device_Holiday_Groups))return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);
            List<HolidayIOGroup> outputList = new List<HolidayIOGroup>();
            // One group is built per partition, all with the same name and description. Returning
            // early inside this loop skips SaveChangesAsync, so no group from this request is
            // stored.
            foreach (var partId in request.PartitionIds)
            {
                // Names are compared case-insensitively among non-deleted groups of the same
                // partition, so "Summer" clashes with an existing "summer".
                if (outputList.Any(g => g.PartitionId == partId) || await db.HolidayDeviceGroups.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new string[] { nameof(request.Name) }));
                }
                    // Each partition holds at most 8 live groups: with 8 already present the count
                    // is 8, 8 >= 8 holds, and the ninth is refused.
                    if (await db.HolidayDeviceGroups.CountAsync(a => a.PartitionId == partId && a.DeletedOn == null) >= 8)
                {

                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.HolidayGroupMax, 8)));
                }

                HolidayIOGroup group = new HolidayIOGroup(request.Name, request.Description) { PartitionId = partId };
                outputList.Add(group);
                db.HolidayDeviceGroups.Add(group);
                _adminActivityFactory.Create(db, group, CommonActors.ActivityType.Added);
            }
            // Saving before the loop below means each group already has its database Id when
            // InclusivePartitionAdd runs and when the response reads the ids.
            await db.SaveChangesAsync();
            foreach (var group in outputList)
            {
                await db.InclusivePartitionAdd(session,_privilegeCache, Db.Permissions.Add_Device_Holiday_Groups, group.PartitionId, group);

            }
            // The response lists one Id per requested partition, in the order PartitionIds gave
            // them.
            return new OkObjectResult(new GenericMultiAddResponse { Ids = outputList.Select(e => e.Id) });
        }

        /// <summary>
        /// Query device holiday groups
        /// </summary>
        /// <param name="permission">The permission the user must have to view items</param>
        /// <param name="request">The paged request object. Includes paging request and filter options</param>
        /// <returns>
        /// Paginated device holidayGroup
        /// </returns>
        [HttpGet("/api/DeviceHolidayGroups")]
        [HttpGet("/api/DeviceHolidayGroups/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericPagedResponse<HolidayIOGroup>>> QueryDeviceHolidayGroups([FromRoute] Db.Permissions? permission, [FromQuery] GenericPagedRequest<HolidayIOGroup> request, [FromQuery] int? partitionId = null, CancellationToken ct = default(CancellationToken))
        {

            using var db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // The chain applies the permission filter, using the optional route permission, then
            // hides soft-deleted groups and applies any filter from the request.
            var query = ServiceExtensionHelpers.OptionalFilter(
                    ServiceExtensionHelpers.FilterSoftDeleted(db.HolidayDeviceGroups.FilterActorByPermission(session, Db.Permissions.View_Device_Holiday_Groups, permission))
                        .Include(e => e.Inputs)
                        .Include(e => e.Relays),
                    request.Filter
                    );
            // With no partitionId in the query string, groups from every partition the caller may
            // see are returned.
            if (partitionId != null)
            {
                query = query.Where(e => e.PartitionId == partitionId.Value);
            }

            // The projection keeps only list fields. Members counts inputs plus relays whose
            // parent panel is not soft-deleted; for example, 3 inputs and 2 relays, one relay on a
            // deleted panel, gives 4.
            query = query.Select(e => new Db.HolidayIOGroup
            {
                Id = e.Id,
                Name = e.Name,
                Description = e.Description,
                Members = e.Inputs.Where(e => e.ParentPanel.DeletedOn == null).Count() + e.Relays.Where(e => e.ParentPanel.DeletedOn == null).Count(),
                PartitionId = e.PartitionId

            });

            // Paging and ordering are applied to the projected query, and results are sorted by
            // Name ascending by default.
            return new OkObjectResult(await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.ASC, nameof(HolidayIOGroup.Name))));
        }


        [HttpGet("/api/DeviceHolidayGroups/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [RequiresAccessToAnyPartition(Db.Permissions.View_Device_Holiday_Groups)]
        public async Task<ActionResult<GenericFindResponse<Db.HolidayIOGroup>>> FindDeviceHolidayGroup([FromRoute] int id, CancellationToken ct = default(CancellationToken))
        {
            using (MainDatabaseContext db = await GetDb())
            {
                HCCustomSession session = await GetAdminSession();

                // A group that is soft-deleted, or hidden from this caller by permission, gives
                // the same not-found reply as a missing id.
                HolidayIOGroup? holidayGroup = await db.HolidayDeviceGroups.FilterActorByPermission(session, Db.Permissions.View_Device_Holiday_Groups).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id, ct);

                if (holidayGroup == null) return ReturnNotFoundError(nameof(id), id);

                //response
                return new OkObjectResult(new GenericFindResponse<Db.HolidayIOGroup>(holidayGroup));
            }
        }

        [HttpGet("/api/DeviceHolidayGroups/{id}/Members")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [RequiresAccessToAnyPartition(Permissions.View_Device_Holiday_Groups)]
        public async Task<ActionResult<GenericListResponse<DeviceHolidayGroupMember>>> FindDeviceHolidayGroupMembers([FromRoute] int id, CancellationToken ct = default(CancellationToken))
        {
            using (MainDatabaseContext db = await GetDb())
            {
                HCCustomSession session = await GetAdminSession();
                // Only existence is checked here; the members are read from panels in the two
                // queries below.
                if (!await db.HolidayDeviceGroups.FilterActorByPermission(session, Db.Permissions.View_Device_Holiday_Groups).FilterSoftDeleted().AnyAsync(a => a.Id == id, ct)) return ReturnNotFoundError(nameof(id), id);


                // Only inputs on non-deleted panels that the caller can see with these permissions
                // are listed, so members on hidden panels are left out.
                List<DeviceHolidayGroupMember> inputs = await db.Panels.FilterActorByPermission(session, Permissions.View_Panels, Permissions.View_Device_Holiday_Groups).FilterSoftDeleted()
                  .SelectMany(e => e.InputConfigurationItems)
                  .Where(e => e.HolidayGroupId == id)
                  .Select(e => new DeviceHolidayGroupMember { Id = e.Id, Name = e.Name, Type = "Input", Parent = e.ParentPanel.Name, ParentId = e.ParentPanel.Id }).ToListAsync(ct);

                // Only relay items of type IORelayConfiguration are listed.
                // DeviceHolidayGroupMember does not override Equals, so the Union that follows
                // compares by reference and keeps every input and output row.
                List<DeviceHolidayGroupMember> outputs = await db.Panels.FilterActorByPermission(session, Permissions.View_Panels, Permissions.View_Device_Holiday_Groups).FilterSoftDeleted().SelectMany(e => e.RelayConfigurationItems).OfType<IORelayConfiguration>()
                   .Where(e => e.HolidayGroupId == id)
                  .Select(e => new DeviceHolidayGroupMember { Id = e.Id, Name = e.Name, Type = "Output", Parent = e.ParentPanel.Name, ParentId = e.ParentPanel.Id }).ToListAsync(ct);


                //response
                return new OkObjectResult(new GenericListResponse<DeviceHolidayGroupMember>(inputs.Union(outputs)));
            }
        }






        [HttpPut("/api/DeviceHolidayGroups/{id}")]
        [RequiresAccessToAnyPartition(Db.Permissions.Edit_Device_Holiday_Groups)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDeviceHolidayGroup([FromRoute] int id, [FromBody] UpdateDeviceHolidayGroup request)
        {
            using (MainDatabaseContext db = await GetDb())
            {
                HCCustomSession session = await GetAdminSession();
                // The group must be visible to the caller with the update permission and not
                // soft-deleted.
                HolidayIOGroup? result = await db.HolidayDeviceGroups.FilterActorByPermission(session, Db.Permissions.Edit_Device_Holiday_Groups).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id);
                if (result == null) return ReturnNotFoundError(nameof(id), id);

                HolidayIOGroup? defaultGroup = null;
                // DefaultGroupId names a device holiday group that receives inputs and outputs
                // removed from this group. If it is absent, removed members get a null
                // HolidayGroupId.
                if (request.DefaultGroupId != null)
                {
                    defaultGroup = await db.HolidayDeviceGroups.FilterActorByPermission(session, Db.Permissions.Edit_Device_Holiday_Groups).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == request.DefaultGroupId.Value);
                    if (defaultGroup == null) return ReturnNotFoundError(nameof(request.DefaultGroupId), request.DefaultGroupId.Value);
                }

                // The property name is matched case-insensitively. Without an "inputs" property,
                // input membership is left unchanged.
                PatchPropertyUpdate? inputsProp = request.Properties.FirstOrDefault(e => e.Name.ToLower() == "inputs");
                if (inputsProp != null)
                {
                    var inputId = new List<int>();
                    try
                    {
                        // The value lists the complete new set of input ids: "3, 7" gives [3, 7],
                        // since int.Parse allows spaces around digits. An empty value gives an
                        // empty list, which removes every current input from the group.
                        if (!string.IsNullOrEmpty(inputsProp.Value.ToString()))
                            inputId = inputsProp.Value.ToString().Split(",").Select(int.Parse).ToList();
                    }
                    catch (Exception)
                    {
                        return await ReturnValidationError("Inputs must be comma seperated identifiers");
                    }
                    // Only inputs on non-deleted panels in the group's own partition, visible with
                    // the panel update permission, are considered. Listed ids outside that set are
                    // ignored.
                    List<PanelInputConfiguration> inputs = await db.Panels.FilterActorByPermission(session, Db.Permissions.Manage_Panel_IO).FilterSoftDeleted().Where(e => e.PartitionId == result.PartitionId)
                        .SelectMany(e => e.InputConfigurationItems).ToListAsync();

                    foreach (var input in inputs)
                    {

                        // Example for group 5 with the list "3,7": input 3 in group 2 moves to 5,
                        // and input 7 already in 5 is untouched and not logged. Input 9, currently
                        // in 5 but not listed, moves to the default group or to null.
                        if (inputId.Contains(input.Id) && input.HolidayGroupId != result.Id)
                        {
                            input.HolidayGroupId = result.Id;
                            _adminActivityFactory.Create(db, input, CommonActors.ActivityType.Modified);
                        }
                        else if (!inputId.Contains(input.Id) && input.HolidayGroupId == result.Id)
                        {
                            input.HolidayGroupId = defaultGroup?.Id ?? null;
                            _adminActivityFactory.Create(db, input, CommonActors.ActivityType.Modified);

                        }
                    }
                }

                // Outputs follow the same complete-list rules as inputs, applied to relay
                // configurations.
                PatchPropertyUpdate? outputsProp = request.Properties.FirstOrDefault(e => e.Name.ToLower() == "outputs");
                if (outputsProp != null)
                {
                    var outputIds = new List<int>();
                    try
                    {
                        if (!string.IsNullOrEmpty(outputsProp.Value.ToString()))
                            outputIds = outputsProp.Value.ToString().Split(",").Select(int.Parse).ToList();
                    }
                    catch (Exception)
                    {
                        return await ReturnValidationError("Inputs must be comma seperated identifiers");
                    }
                    // As with inputs, only relays of type IORelayConfiguration on updatable,
                    // non-deleted panels in the group's partition can be added or removed.
                    List<IORelayConfiguration> outputs = await db.Panels.FilterActorByPermission(session, Db.Permissions.Manage_Panel_IO).FilterSoftDeleted().Where(e => e.PartitionId == result.PartitionId)
                        .SelectMany(e => e.RelayConfigurationItems).OfType<IORelayConfiguration>().ToListAsync();

                    foreach (var output in outputs)
                    {

                        if (outputIds.Contains(output.Id) && output.HolidayGroupId != result.Id)
                        {
                            output.HolidayGroupId = result.Id;
                            _adminActivityFactory.Create(db, output, CommonActors.ActivityType.Modified);
                        }
                        else if (!outputIds.Contains(output.Id) && output.HolidayGroupId == result.Id)
                        {
                            output.HolidayGroupId = defaultGroup?.Id ?? null;
                            _adminActivityFactory.Create(db, output, CommonActors.ActivityType.Modified);

                        }
                    }
                }

                // Remaining properties are bound onto the group; the inputs and outputs entries
                // are excluded because they were handled above. A Name change runs
                // ValidateUniqueName.
                await ModelBinder.ModelBinder.Bind(result, request.Properties.Where(e => e.Name.ToLower() != "inputs" && e.Name.ToLower() != "outputs"), db, new ModelBinderCustomCheck<HolidayIOGroup, MainDatabaseContext>[] {
                    ModelBinderCustomCheck<HolidayIOGroup, MainDatabaseContext>.Create(
                        e => e.Name,
                        ValidateUniqueName
                    )
                    });

                // Validation runs after all changes are staged but before SaveChangesAsync, so a
                // failure returns with nothing written.
                if (!Validate(result))
                {
                    return await ReturnValidationError(request, LastValidationResults.ToArray());
                }
                // changeCount counts every row written by this save, including reassigned inputs
                // and outputs, not only the group row.
                _adminActivityFactory.Create(db, result, CommonActors.ActivityType.Modified);
                //save changes
                int changeCount = await db.SaveChangesAsync();

                return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = id });
            }

        }

        [HttpDelete("/api/DeviceHolidayGroups/{id}")]
        [RequiresAccessToAnyPartition(Db.Permissions.Delete_Device_Holiday_Groups)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteDeviceHolidayGroup([FromRoute] int id)
        {
            using (MainDatabaseContext db = await GetDb())
            {
                HCCustomSession session = await GetAdminSession();
                HolidayIOGroup? holidayGroup = await db.HolidayDeviceGroups.FilterActorByPermission(session, Db.Permissions.Delete_Device_Holiday_Groups).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id);

                if (holidayGroup == null) return ReturnNotFoundError(nameof(id), id);

                // Both checks are passed the session's customer id and ignore items whose parent
                // panel is soft-deleted, so references left on deleted panels do not block the
                // delete.
                var hasInputAssignment = await db.IOInputConfigurationItems.BindCustomer(session.CustomerId).Where(e => e.HolidayGroupId == holidayGroup.Id && e.ParentPanel.DeletedOn == null).AnyAsync();
                var hasOutputAssignment = await db.IORelayConfigurationItems.BindCustomer(session.CustomerId).Where(e => e.HolidayGroupId == holidayGroup.Id && e.ParentPanel.DeletedOn == null).AnyAsync();
                // A group still referenced by a live input or output is refused as in use, and
                // nothing is changed.
                if (hasInputAssignment || hasOutputAssignment) return await ReturnValidationError(id, new ValidationResult(Lang.Validation.HolidayGroupInUse, new string[] { nameof(holidayGroup.Id) }));

                // The row is marked deleted rather than removed, so FilterSoftDeleted and the
                // DeletedOn == null checks exclude it from now on.
                holidayGroup.DoSoftDelete();
                _adminActivityFactory.Create(db, holidayGroup, CommonActors.ActivityType.Deleted);
                //save changes
                await db.SaveChangesAsync();

                return new OkObjectResult(new GenericDeleteResponse(id));
            }
        }

        /// <summary>
        /// Used by the model binder as the Name check during an update. It returns a
        /// ValidationResult tied to Name on a clash and Success otherwise.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, HolidayIOGroup record, PropertyInfo property, object value)
        {
            // A null or non-string value skips the check and counts as success.
            string? newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();

                // The new name is checked case-insensitively against the other non-deleted groups
                // in the record's own partition.
                bool conflicts = await db.HolidayDeviceGroups.AnyAsync(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName);

                if (conflicts) return new ValidationResult(Validation.NameInUse, new string[] { nameof(Db.HolidayIOGroup.Name) });
            }

            return ValidationResult.Success;
        }



        #endregion
    }
}

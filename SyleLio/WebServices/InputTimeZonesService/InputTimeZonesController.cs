/*
 * Exposes REST endpoints under /api/InputTimeZones to list, fetch, create, edit, replace the time
 * spans of, and soft-delete input time zones, each with a name, a description, a partition and a
 * set of weekly time spans. Every endpoint first gets the tenant database context and the admin
 * session, then filters its query by the session's permission and drops soft-deleted rows.
 * Creation writes one copy of the time zone per requested partition in a single save, then links
 * each copy to its partition. Names must be unique per partition without regard to case, both on
 * add and, through ValidateUniqueName, on update.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Expressions;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.STID.Server;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.Notifications.MessageGenerator;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.InputTimeZonesService
{
    /// <summary>
    /// Either cookie or apikey authentication is accepted; each action adds its own partition-level
    /// permission requirement on top.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class InputTimeZonesController : SydeRo
    {
        public InputTimeZonesController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            
        }

        #region Endpoints

        /// <summary>
        /// Two routes share this handler: on the plain route permission stays null, and on the
        /// ByPrivilege route the segment is bound to it and passed to the actor filter along with
        /// the view permission.
        /// </summary>
        [HttpGet("/api/InputTimeZones")]
        [HttpGet("/api/InputTimeZones/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<InputTimeZone>>> QueryInputTimeZones(
            [FromRoute] Permissions? permission,
            [FromQuery] GenericPagedRequest<InputTimeZone> request,
            [FromQuery] int? partitionId = null,
            CancellationToken ct = default)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // The order is permission filter, then soft-delete filter, then the caller's optional
            // filter from the query string, so a caller filter can only narrow rows already
            // allowed.
            IQueryable<InputTimeZone> query = db.InputTimeZones
                .FilterActorByPermission(session, Permissions.Editable_View_System__Configuration, permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // Without partitionId the results cover every partition the permission filter lets
            // through.
            if (partitionId.HasValue) query = query.Where(e => e.PartitionId == partitionId.Value);

            // Name ascending is passed as the default ordering for the paged result.
            GenericPagedResponse<InputTimeZone> response = await DefaultPagedResponse(query, request,
                ct,
                new OrderByDefinition(OrderByDirection.Ascending, nameof(InputTimeZone.Name)));

            return Ok(response);
        }

        [RequiresAccessToAnyPartition(Permissions.Editable_View_System__Configuration)]
        [HttpGet("/api/InputTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<InputTimeZone>>> FindInputTimeZone(
            [FromRoute] int id,
            CancellationToken ct = default)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // TimeSpans are included so the single-record response carries its spans; the list
            // endpoint does not load them.
            InputTimeZone? timeZone = await db.InputTimeZones
                .Include(e => e.TimeSpans)
                .FilterActorByPermission(session, Permissions.Editable_View_System__Configuration)
                .FilterSoftDeleted()
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync(ct);

            // A missing id, a soft-deleted record and one outside the caller's permission all
            // produce the same not-found answer.
            if (timeZone == null)
                return ReturnNotFoundError(nameof(id), id);

            return Ok(new GenericFindResponse<InputTimeZone>(timeZone));
        }

        [RequiresAccessToAnyPartition(Permissions.Editable_Create_System__Configuration)]
        [HttpPost("/api/InputTimeZones")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddInputTimeZone([FromBody] AddInputTimeZone request)
        {
            // Model-state validation runs before any database access.
            if (!ValidateModelState(out ActionResult? validationErrorResult)) return validationErrorResult!;

            // Fetch DB & Session
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // A null or empty partition list is rejected with PartitionRequired before partition
            // access is checked.
            if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
            {
                ActionResult emptyPartition = await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));
                return emptyPartition;
            }

            // Check  Selected Partition Access
            bool validPartitionIds = await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Editable_Create_System__Configuration);
            // A failed partition check is reported as not found, naming the submitted partition
            // ids.
            if (!validPartitionIds)
                return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

            List<InputTimeZone> newInputTZ = new List<InputTimeZone>();
            // One record is built per partition: PartitionIds [3, 7] with Name "Lobby" gives two
            // InputTimeZone rows, each with its own copies of the requested spans.
            foreach (int partId in request.PartitionIds!)
            {
                // Validate Unique Name            
                bool nameInUse = await db.InputTimeZones
          .AnyAsync(a => a.PartitionId == partId
             && a.DeletedOn == null
             && a.Name.ToLower() == request.Name.ToLower());

                // A name clash in any partition returns before SaveChangesAsync, so records
                // already added in earlier iterations are never written.
                if (nameInUse)
                    return await ReturnValidationError(request,
                        new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));
                // Create InputTimeZone ----                
                InputTimeZone NewTZ = new InputTimeZone(request.Name, request.Description)
                {
                    PartitionId = partId
                };

                // New InputTimeSpan objects are created per partition, so copies in different
                // partitions never share span entities.
                foreach (InputTimeSpanRequest tempTs in request.TimeSpans)
                {
                    NewTZ.TimeSpans.Add(new InputTimeSpan(
                        tempTs.DayOfWeek,
                        tempTs.StartTime,
                        tempTs.StopTime,
                        tempTs.Mode
                    ));
                }

                // Save  ----
                db.InputTimeZones.Add(NewTZ);

                // Kept so the ids and partitions of the created records can be used after the
                // save.
                newInputTZ.Add(NewTZ);
                // Create Audit
                _adminActivityFactory.Create(db, NewTZ, ActivityType.Added);
            }
            // Save Changes
            await db.SaveChangesAsync();

            // Partition linking runs only after SaveChangesAsync, once every new record has been
            // persisted.
            foreach (InputTimeZone tempPanel in newInputTZ)
            {
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Editable_Create_System__Configuration, tempPanel.PartitionId, tempPanel);
            }
            // Create Response
            return Ok(new GenericMultiAddResponse { Ids = newInputTZ.Select(e => e.Id) });
        }

        /// <summary>
        /// Partial update: only the properties named in request.Properties are changed, and time
        /// spans are not loaded here; they are replaced through the TimeSpans endpoint.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Editable_Modify_System__Configuration)]
        [HttpPut("/api/InputTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // Check if id for update exists ----            
            InputTimeZone? result = await db.InputTimeZones
              .FilterActorByPermission(session, Permissions.Editable_Modify_System__Configuration)
              .FilterSoftDeleted()
              .Where(e => e.Id == id)
              .FirstOrDefaultAsync();

            // The permission used here is Modify, so a record the caller can view but not modify
            // answers as not found.
            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // Bind & Validate ----            
            await ModelBinder.ModelBinder.Bind(result, request.Properties, db,
                ModelBinderCustomCheck<InputTimeZone, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));

            // Validation runs on the entity after binding, and a failure returns before
            // SaveChangesAsync, so the bound values are not saved.
            if (!Validate(result))
            {
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }

            // Create Audit
            _adminActivityFactory.Create(db, result, ActivityType.Updated);

            // Save Changes ----
            int changeCount = await db.SaveChangesAsync();

            // Create Response ----
            return Ok(new GenericUpdateResponse
            {
                Changes = changeCount,
                Id = id
            });
        }

        /// <summary>
        /// Replaces the whole span set: every existing span is deleted and the request's spans are
        /// inserted, so an empty request list leaves the time zone with no spans.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Editable_Modify_System__Configuration)]
        [HttpPut("/api/InputTimeZones/{Id}/TimeSpans")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateInputTimeSpans([FromRoute] int id, [FromBody] UpdateInputTimeSpans request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            InputTimeZone? result = await db.InputTimeZones
                .Include(e => e.TimeSpans)
                .FilterActorByPermission(session, Permissions.Editable_Modify_System__Configuration)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // ToList takes a copy first so removing spans does not change the collection being
            // enumerated.
            foreach (InputTimeSpan existingTs in result.TimeSpans.ToList())
                db.InputTimeSpans.Remove(existingTs);

            // Clearing the navigation collection keeps the removed spans from staying attached to
            // the entity before the new ones are added.
            result.TimeSpans.Clear();

            foreach (InputTimeSpanRequest tempTs in request.TimeSpans)
            {
                // Each new span points back at the loaded record, so it is saved under this time
                // zone.
                result.TimeSpans.Add(new InputTimeSpan(
                    tempTs.DayOfWeek,
                    tempTs.StartTime,
                    tempTs.StopTime,
                    tempTs.Mode
                )
                {
                    TimeZone = result
                });
            }

            // Validate ----            
            if (!Validate(result))
            {
                // Returning here skips SaveChangesAsync, so neither the removals nor the new spans
                // are saved.
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }

            // Create Audit
            _adminActivityFactory.Create(db, result, ActivityType.Updated);

            // Save Changes ----
            int changeCount = await db.SaveChangesAsync();

            // Create Response ----
            return Ok(new GenericUpdateResponse
            {
                Changes = changeCount,
                Id = id
            });
        }

        /// <summary>
        /// Delete is a soft delete, guarded by a check that no live input configuration refers to
        /// the time zone.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Editable_Remove_System__Configuration)]
        [HttpDelete("/api/InputTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteInputTimeZone([FromRoute] int id)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // Check for Existing Item with Permission
            InputTimeZone? result = await db.InputTimeZones
                .FilterActorByPermission(session, Permissions.Editable_Remove_System__Configuration)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // Only items of the session's customer whose TimeZoneId matches are counted, and items
            // on soft-deleted panels do not block the delete.
            bool isInUse = await db.IOInputConfigurationItems.BindCustomer(session.CustomerId)
                .AnyAsync(a => a.TimeZoneId == result.Id
                    && a.ParentPanel.DeletedOn == null);

            if (isInUse)
            {
                // The error is keyed on "Id" and carries the route id as the request value.
                return await ReturnValidationError(id,
                    new ValidationResult(Validation.TimeZoneInUse, new[] { "Id" }));
            }

            // The row stays in the table; FilterSoftDeleted excludes it from every query in this
            // controller from then on.
            result.DoSoftDelete();

            // The audit entry is created before the save so it is stored in the same
            // SaveChangesAsync call as the delete.
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);

            // Save Changes ----
            await db.SaveChangesAsync();

            // Create Response ----
            return Ok(new GenericDeleteResponse(id));
        }

        #endregion

        #region Utility

        /// <summary>
        /// Custom check used by the model binder for Name in Put: the new value is lowercased and
        /// compared with other non-deleted records in the same partition.
        /// </summary>
        async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, InputTimeZone record, PropertyInfo property, object? value)
        {
            string newName = value as string;

            // A null or non-string value yields Success here, leaving such values to the later
            // Validate call.
            if (newName != null)
            {
                newName = newName.ToLower();
                // Excluding record.Id lets a record keep its own name, so renaming "Lobby" to
                // "LOBBY" passes while another live "lobby" in the partition fails.
                bool conflicts = await db.InputTimeZones
                  .AnyAsync(a =>
                    a.PartitionId == record.PartitionId
                    && a.Id != record.Id
                    && a.DeletedOn == null
                    && a.Name.ToLower() == newName);

                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(InputTimeZone.Name) });
            }

            return ValidationResult.Success;
        }

        #endregion
    }
}

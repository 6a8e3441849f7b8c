/*
 * Serves the access privilege group endpoints: listing a group's assigned users, listing users in
 * its partition who are not assigned, finding one group, checking selected groups for shared
 * readers, and updating a group. Every action first gets a database context and the admin session.
 * It then narrows each query by that session's permissions and drops soft-deleted rows before
 * reading or writing. The two user lists pass their query to DefaultPagedResponse with FirstName
 * then LastName ascending as the ordering. An update binds the request properties onto the tracked
 * entity, validates it, records an admin activity, and saves once.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Db;
using ProtectorNet.HCCore;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Linq.Expressions;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
 

    public partial class AccessPrivilegeGroupsController : SydeRo
    {


        ///<summary>
        ///Query users assigned to an access privilege group
        ///</summary>
        ///<param name="id">Access Privilege Group's Id</param>
        ///<param name="request">User query FilterInput</param>
        ///<param name="ct">Cancellation token</param>
        [HttpGet("/api/AccessPrivilegeGroups/{Id}/Users")]
        public async Task<ActionResult<GenericPagedResponse<User>>> QueryAssignedUsers([FromRoute]int id, [FromQuery] GenericPagedRequest<User> request, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            
            // The group is checked for Query permission first. Each membership is then checked
            // against the group's PartitionId and the member's UserId, requiring Access and Query.
            // Distinct keeps a user linked more than once to a single row.
            var query = db.AccessPrivilegeGroups
                    .FilterActorByPermission(session, Db.Permissions.Query)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == id)
                    .SelectMany(a=> a.Users)
                    .FilterActorByPermission(session, (u => u.AccessPrivilegeGroup.PartitionId), (u=>u.UserId), Permissions.Access, Permissions.Query)
                    .Select(a => a.User)
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter)
                    .Distinct();

            // The query stays unexecuted until here, so paging and ordering are applied on the
            // database side together with all the filters above.
            GenericPagedResponse<User> response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(User.FirstName)), new OrderByDefinition(OrderByDirection.Ascending, nameof(User.LastName)));
                

            return Ok(response);
        }

        
        ///<summary>
        ///Query users of the access privilege group's partition that are not assigned to it
        ///</summary>
        ///<param name="id">Access Privilege Group's Id</param>
        ///<param name="request">User query FilterInput</param>
        ///<param name="ct">Cancellation token</param>
        [HttpGet("/api/AccessPrivilegeGroups/{Id}/Users/Unassigned")]
        public async Task<ActionResult<GenericPagedResponse<User>>> QueryUnassignedUsers([FromRoute] int id, [FromQuery] GenericPagedRequest<User> request, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // This query is not run on its own. Both subqueries below build on it, so both are
            // limited to the same permitted, non-deleted group.
            var apg = db.AccessPrivilegeGroups
                    .FilterActorByPermission(session, Db.Permissions.Query)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == id);

            // This is the set subtracted from the partition's users, filtered by the same request
            // filter. For example, partition users {A, B, C} with group members {B} leave {A, C}.
            var assignedUsers = apg.SelectMany(a => a.Users).Select(a => a.User).OptionalFilter(request.Filter).Distinct();

            // Candidates come from the group's partition rather than from the group. The user
            // permission check here keys on the membership's own PartitionId.
            var query = apg
                .Select(e => e.Partition)
                .SelectMany(e => e.Users)
                .FilterActorByPermission(session, (u=>u.PartitionId), (u=>u.UserId), Permissions.Access, Permissions.Query)
                .Select(a => a.User)
                .OptionalFilter(request.Filter)
                .FilterSoftDeleted()
                .Except(assignedUsers)
                .Distinct();

            
            GenericPagedResponse<User> response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(User.FirstName)), new OrderByDefinition(OrderByDirection.Ascending, nameof(User.LastName)));

            return Ok(response);
        }

        /// <summary>
        /// Find an Access Privilege Group
        /// </summary>
        /// <param name="id">Access Privilege Group's id</param>
        /// <param name="ct">Cancellation token</param>
        [HttpGet("/api/AccessPrivilegeGroups/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<AccessPrivilegeGroup>>> FindAccessPrivilegeGroup([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            
            // Unlike the user lists, finding a group requires Read permission.
            var record = await  db.AccessPrivilegeGroups
                .FilterActorByPermission(session, Db.Permissions.Read)                
                .FilterSoftDeleted()
                .Where(a=>a.Id == id)
                .FirstOrDefaultAsync(ct);
            
            // A missing id, a soft-deleted group and a group the session may not read all produce
            // the same not-found result.
            if (record == null) return ReturnNotFoundError(nameof(id), id);

            return Ok(new GenericFindResponse<AccessPrivilegeGroup>(record));
        }


        ///<summary>
        /// Check collision of selected access privilege groups in scheduled reader assignments
        ///</summary>
        ///<param name="request">Access privilege group selected</param>
        ///<param name="ct">Cancellation token</param>
        [HttpPost("/api/AccessPrivilegeGroups/Collision")]
        [RequiresAccessToAnyPartition(Permissions.Query)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<CheckAccessPrivilegeGroupCollisionResponse>> CheckAPGCollision([FromBody] CheckAccessPrivilegeGroupCollision request, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // All requested groups are loaded in one query, with their partition and reader
            // assignments included, so the loop below runs in memory.
            List<AccessPrivilegeGroup> accessGroupsSelected = await db.AccessPrivilegeGroups
                .Include(a => a.Partition)
                .Include(a=>a.ReadersAssigned)
                .FilterActorByPermission(session, Db.Permissions.Query)
                .FilterSoftDeleted()
                .Where(a => request.AccessPrivilegeGroups.Contains(a.Id))
                .ToListAsync(ct);

            // Each requested id must be among the loaded groups. The first one absent, in request
            // order, produces a not-found error.
            foreach (var accessGroupId in request.AccessPrivilegeGroups)
            {
                var record = accessGroupsSelected.Where(a=>a.Id == accessGroupId).FirstOrDefault();
                if (record == null) return ReturnNotFoundError(nameof(request.AccessPrivilegeGroups), accessGroupId);
                         
                // Counts assignments per ReaderId across all loaded groups, whatever accessGroupId
                // is. For example, group 1 with readers {5, 7} and group 2 with readers {7, 9}
                // give reader 7 a count of 2. A reader listed twice under one group also counts.
                // Because the result is the same on every pass, a conflict is returned during the
                // first pass, before later ids are checked.
                IEnumerable <(int Id, int ReaderCount)> duplicateReadersIndex = accessGroupsSelected.SelectMany(apg => apg.ReadersAssigned, (apg, r) => new { apg, r }).GroupBy(a => a.r.ReaderId, a => a.r).Select(rgrouped => (rgrouped.Key, rgrouped.Count()));
                List<int> duplicateReaders = duplicateReadersIndex.Where(a => a.ReaderCount > 1).Select(e => e.Id).ToList();
                // The message is formatted with the number of conflicting readers, so the example
                // above gives 1 and the list [7].
                if (duplicateReaders.Count > 0) return Ok(new CheckAccessPrivilegeGroupCollisionResponse(duplicateReaders, string.Format(Lang.Validation.APGReaderConflictCount, duplicateReaders.Count)));                
            }

            // Reached when every id was found and no reader appears more than once, including when
            // the request lists no ids.
            return Ok(new CheckAccessPrivilegeGroupCollisionResponse(Lang.Validation.APGNoConflicts));

        }


        ///<summary>
        ///Update an access privilege group
        ///</summary>
        ///<param name="id">Access privilege group's Id</param>
        ///<param name="request">Access privilege group's update parameters</param>
        [HttpPut("/api/AccessPrivilegeGroups/{id}")]
        [RequiresAccessToAnyPartition(Permissions.Edit)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateAccessPrivilegeGroup([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Editing requires Edit permission on the group. This lookup and the save below run
            // without a cancellation token.
            AccessPrivilegeGroup? result = await db.AccessPrivilegeGroups
                .FilterActorByPermission(session, Db.Permissions.Edit)
                .FilterSoftDeleted()
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync();

            if (result == null) return ReturnNotFoundError(nameof(id), id);


            // Only the presence of a Name property is checked, so sending any Name for an
            // LDAP-sourced group is rejected, even the current one. This runs before binding, so
            // nothing has been changed yet.
            if (request.Properties.Where(a => a.Name == nameof(AccessPrivilegeGroup.Name)).Any() && result.GroupSource == ObjectSource.LDAP) return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Lang.Validation.APGCannotRenameLDAP, new[] { nameof(AccessPrivilegeGroup.Name) }));


            // Applies the request properties to the tracked entity. The extra checks are tied to
            // Name and HolidayTimeZoneGroupId.
            await ModelBinder.ModelBinder.Bind(result, request.Properties, db, 
                (ModelBinderCustomCheck<AccessPrivilegeGroup, MainDatabaseContext>.Create(a=>a.Name, ValidateUniqueName)), 
                (ModelBinderCustomCheck<AccessPrivilegeGroup, MainDatabaseContext>.Create(a => a.HolidayTimeZoneGroupId, ValidationHolidayTimeZoneSelection)));


            // If validation fails, the entity stays modified in memory but is never saved, and
            // LastValidationResults are returned below.
            if (this.Validate(result))
            {
                // Uses local server time, not UTC.
                result.LastEditedOn = DateTime.Now;

                // The activity is created before the save, so it is written in the same
                // SaveChangesAsync call as the group.
                _adminActivityFactory.Create<AccessPrivilegeGroup>(db, result, ActivityType.Modified);

                // Changes reports the number of entries this save wrote, covering everything the
                // context tracks at that point.
                int changeCount = await db.SaveChangesAsync();
                return Ok(new GenericUpdateResponse() { Changes = changeCount, Id = id});
            }
                        

            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }
        
    }
}

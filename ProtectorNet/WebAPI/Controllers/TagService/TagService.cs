/*
 * Serves HTTP endpoints that list, fetch, create, rename and delete tag records. Each action opens
 * its own tenant database context through GetDb and reads the admin session before doing any work.
 * The read and create actions map the tag's category to a required permission value with the same
 * switch, and they reject the request when the session lacks it. Edit and delete instead narrow
 * the tag lookup with FilterGlobalByPermission. Every change records admin activity through the
 * inherited activity factory, and each context is disposed when its action ends.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.AdminActivity;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Controllers.TagService
{
    /// <summary>
    /// A caller authenticated by cookie or by either key scheme reaches these actions; the finer
    /// permission checks happen inside each action.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class TagService : SydeRo
    {
        /// <summary>
        /// All dependencies go straight to the base class; the activity factory is later reached
        /// through the inherited _adminActivityFactory field.
        /// </summary>
        public TagService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) { }

        // GET: api/Tags
        [HttpGet("/api/Tags")]
        public async Task<ActionResult> QueryTag([FromQuery] TagCategory type, [FromQuery] GenericPagedRequest<Tag> request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // NotSet is rejected first because the permission switch below has no arm for it.
            if (type == TagCategory.NotSet)
                return await ReturnValidationError("Tag category must be specified");

            // A category value without an arm here makes the switch expression throw at runtime
            // rather than yield a default permission.
            var perm = type switch
            {
                TagCategory.Doors => Permissions.View_Doors,
                TagCategory.Users => Permissions.View_Users,
                TagCategory.APG => Permissions.View_Access_Privilege_Groups
            };
            if (!session.HasPermission(perm))
                return Unauthorized();

            // OptionalFilter applies the caller's filter, and the category condition is added on
            // top, so one response never mixes tag categories.
            var query = db.Tags
                .OptionalFilter(request.Filter);

            if (type != TagCategory.NotSet)
                query = query.Where(t => t.Category == type);

            // Paging is delegated to DefaultPagedResponse with ascending Id passed as the default
            // ordering, so tags 12, 3 and 7 come back as 3, 7, 12.
            return new OkObjectResult(await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, "Id")));
        }

        [HttpGet("/api/Tags/{id}")]
        public async Task<ActionResult> FindTag([FromRoute] int id, [FromQuery] bool includeMembers = false)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The tag is loaded before the permission check because its stored category decides
            // which permission applies; a missing id returns 404 with the id as the body.
            Tag tag = await db.Tags.Where(e => e.Id == id).FirstOrDefaultAsync();
            if (tag == null)
                return new NotFoundObjectResult(id);

            var perm = tag.Category switch
            {
                TagCategory.Doors => Permissions.View_Doors,
                TagCategory.Users => Permissions.View_Users,
                TagCategory.APG => Permissions.View_Access_Privilege_Groups
            };
            if (!session.HasPermission(perm))
                return Unauthorized();

            // Members load only when requested, and each category fills only its own collection,
            // limited to rows that are not soft-deleted and are visible to this session.
            if (includeMembers)
                switch (tag.Category)
                {
                    case TagCategory.Doors:
                        // Explicit collection loading runs the filtered query and attaches the
                        // matching doors to tag.Doors.
                        await db.Entry(tag).Collection(t => t.Doors).Query().FilterSoftDeleted().FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors).LoadAsync();
                        break;
                    case TagCategory.Users:
                        // Users are reached through the customer's partitions, so a user visible
                        // in several partitions appears once after Distinct; the list keeps only
                        // users holding this tag and replaces tag.Users directly.
                        tag.Users = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted().SelectMany(a => a.Users).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users).Select(a => a.User).FilterSoftDeleted().Distinct().Where(u => u.Tags.Any(t => t.Id == tag.Id)).ToListAsync();
                        break;
                    case TagCategory.APG:
                        // APGs are filtered by partition permission and attached to tag.Apgs the
                        // same way doors are.
                        await db.Entry(tag).Collection(t => t.Apgs).Query().FilterSoftDeleted().FilterActorByPermission(session, e => e.PartitionId, e => e.Id, Permissions.View_Access_Privilege_Groups).LoadAsync();
                        break;
                }

            return new OkObjectResult(new GenericFindResponse<Tag>(tag));
        }

        // POST: api/Tags
        [HttpPost("/api/Tags")]
        public async Task<IActionResult> AddTag([FromBody] AddTag request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Model validation runs before the permission switch, so a malformed body gets a
            // validation error rather than 401.
            if (!ValidateModelState(out var retVal))
                return retVal;

            var perm = request.Type switch
            {
                TagCategory.Doors => Permissions.View_Doors,
                TagCategory.Users => Permissions.View_Users,
                TagCategory.APG => Permissions.View_Access_Privilege_Groups
            };
            if (!session.HasPermission(perm))
                return Unauthorized();

            // Matching lowers both sides and stays within one category, so "Lobby" clashes with an
            // existing "lobby" door tag but not with a "lobby" user tag.
            Tag existing = await db.Tags.Where(a => a.Name.ToLower() == request.Name.ToLower() && a.Category == request.Type).FirstOrDefaultAsync();
            if (existing != null)
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NameInUse, new[] { "Name" }));

            var tag = new Tag { Category = request.Type, Name = request.Name };
            db.Tags.Add(tag);
            // No SaveChangesAsync call appears here, so persisting the new tag rests on
            // SaveLinked.
            await _adminActivityFactory.SaveLinked(db, tag, ActivityType.Added);

            return new OkObjectResult(tag);
        }

        // PUT: api/Tags/5
        [HttpPut("/api/Tags/{id}")]
        public async Task<IActionResult> EditTag([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // A tag that FilterGlobalByPermission hides from this session yields null and is
            // reported as not found, just like a missing id.
            var result = await db.Tags.Where(a => a.Id == id).FilterGlobalByPermission(session, Permissions.Edit_Users).FirstOrDefaultAsync();
            if (result == null)
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NotFound));

            string newName = result.Name;
            // Only a property named Name is read; SingleOrDefault throws if Name is listed twice,
            // and without it the current name is kept.
            var p = request.Properties.Where(a => a.Name == nameof(Tag.Name)).SingleOrDefault();
            if (p != null)
                newName = p.Value.ToString();

            if (db.Tags.Any(a => a.Id != id && a.Name == newName && a.Category == result.Category))
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NameInUse, new[] { nameof(Tag.Name) }));

            result.Name = newName;

            var perm = result.Category switch
            {
                TagCategory.Doors => Permissions.View_Doors,
                TagCategory.Users => Permissions.View_Users,
                TagCategory.APG => Permissions.View_Access_Privilege_Groups
            };
            if (!session.HasPermission(perm))
                return Unauthorized();

            _adminActivityFactory.Create(db, result, ActivityType.Modified);

            // When Validate fails it fills LastValidationResults, and those results become the
            // error response.
            if (Validate(result) == true)
            {
                // Changes reports how many rows SaveChangesAsync wrote for the rename and any
                // activity entries.
                var changeCount = await db.SaveChangesAsync();
                return new OkObjectResult(new GenericUpdateResponse() { Changes = changeCount, Id = id });
            }
            else
                return await ReturnValidationError(request, LastValidationResults.ToArray());
        }

        // DELETE: api/Tags/5
        [HttpDelete("/api/Tags/{id}")]
        public async Task<IActionResult> DeleteTag([FromRoute] int id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // The same permission-narrowed lookup as EditTag decides whether the tag counts as
            // found.
            var result = await db.Tags.Where(a => a.Id == id).FilterGlobalByPermission(session, Permissions.Edit_Users).FirstOrDefaultAsync();
            if (result == null)
                return await ReturnValidationError(null, new ValidationResult(Lang.Validation.NotFound));

            // Remove only marks the tracked tag, and the row is deleted by the SaveChangesAsync
            // that follows, which also writes the activity entry; the response carries just the id.
            db.Tags.Remove(result);
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);
            var changeCount = await db.SaveChangesAsync();
            return new OkObjectResult(new GenericDeleteResponse() { Id = id });
        }
    }
}

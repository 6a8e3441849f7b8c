/*
 * Web API endpoints for listing, reading, creating, updating and soft-deleting rule groups, and
 * for adding or removing single members. Every endpoint gets the tenant database and the admin
 * session first. Each lookup is then limited to the session's customer, to non-deleted partitions
 * the session has rights on, and to non-deleted rule groups. Reads accept viewer or administration
 * rights on the partition, while every write needs the sysadmin attribute and partition management
 * rights. Members are links between a group and administrators of the same customer, and ids
 * naming other customers' or deleted administrators are dropped or rejected.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.RuleGroupsService;

[ServiceDescription("Rule Group Service", "Manage Rule Groups and Enrollment")]
[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public class RuleGroupsService : SydeRo
{
    public RuleGroupsService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
    }

    [HttpGet("/api/RuleGroups")]
    public async Task<ActionResult<GenericPagedResponse<RuleGroupQueryRecord>>> QueryRuleGroups([FromQuery] QueryRuleGroups request)
    {
        // The session's CustomerId and AdministratorId limit every query in this method, so a
        // caller only sees groups of its own customer.
        var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        // Rule groups are reached through partitions, so a deleted partition or a partition the
        // caller has no rights on also hides its groups.
        var query = db.Partitions.BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.PartitionViewer | Permissions.PartitionAdministration)
            .SelectMany(e => e.RuleGroups)
            .FilterSoftDeleted() // Rule Groups can be deleted as well
            .OptionalFilter(request.Filter);

        // This is applied after the shared filters, so a partition id the caller cannot view
        // yields an empty page rather than an error.
        if (request.PartitionId.HasValue)
            query = query.Where(e => e.PartitionId == request.PartitionId.Value);

        // The projection runs in the query. Members counts the links, and Joined tests whether the
        // caller's own administrator id is among them. Name ascending is passed as the default
        // ordering for paging.
        var result = await DefaultPagedResponse(query.Select(e => new RuleGroupQueryRecord()
        {
            Id = e.Id,
            Name = e.Name,
            Description = e.Description,
            PartitionId = e.PartitionId,
            Members = e.Administrators.Count,
            Joined = e.Administrators.Any(f => f.AdministratorId == session.AdministratorId),
        }), request, new OrderByDefinition(OrderByDirection.Ascending, "Name") );

        return result;
    }

    /// <summary>
    /// This uses the same read limits as the list, so a deleted group, or one in a partition the
    /// caller can't view, returns RecordNotFound just like an unknown id.
    /// </summary>
    [HttpGet("/api/RuleGroups/{Id}")]
    public async Task<ActionResult<GenericFindResponse<RuleGroupRecord>>> FindRuleGroup([FromRoute] int id)
    {
        var db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        // Administrators is loaded eagerly because the Members array below is built from the
        // loaded links.
        var ruleGroup = await db.Partitions.BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.PartitionViewer | Permissions.PartitionAdministration)
            .SelectMany(e => e.RuleGroups)
            .FilterSoftDeleted() // Rule Groups can be deleted as well
            .Include("Administrators")
            .FirstOrDefaultAsync(e => e.Id == id);

        if (ruleGroup == null)
            return await ReturnValidationError(id, new ValidationResult(Validation.RecordNotFound));

        return new GenericFindResponse<RuleGroupRecord>(new RuleGroupRecord()
        {
            Id = ruleGroup.Id,
            Name = ruleGroup.Name,
            Description = ruleGroup.Description,
            PartitionId = ruleGroup.PartitionId,
            Members = ruleGroup.Administrators.Select(e => e.AdministratorId).ToArray()
        });
    }

    /// <summary>
    /// Creates a group in a partition the caller may manage; the partition check needs
    /// PartitionManagement, not the viewer rights the reads accept.
    /// </summary>
    [RequiresSysAdmin]
    [HttpPost("/api/RuleGroups")]
    public async Task<ActionResult<GenericAddResponse>> AddRuleGroup([FromBody] AddRuleGroup request)
    {
        var db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        var partition = await db.Partitions.BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.PartitionManagement)
            .FirstOrDefaultAsync(e => e.Id == request.PartitionId);

        // This also covers a partition that exists but belongs to another customer, is deleted or
        // lacks the needed permission.
        if (partition == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));

        // Requested ids are matched against this customer's non-deleted administrators, so unknown
        // ids are dropped silently and duplicates collapse: Members [4, 4, 99] with no
        // administrator 99 links only administrator 4.
        List<Db.Administrator> admins = db.Administrators.BindCustomer(session.CustomerId)
            .FilterSoftDeleted() // Administrators can be deleted as well
            .Where(e => request.Members.Contains(e.Id))
            .ToList();

        Db.RuleGroup adminGroup = new Db.RuleGroup()
        {
            Name = request.Name,
            Description = request.Description,
            CustomerId = session.CustomerId,
            PartitionId = request.PartitionId,
            Administrators = admins.Select(e => new RuleGroupAdministrator()
            {
                AdministratorId = e.Id
            }).ToList(),
        };

        // The group and its links are inserted by one SaveChangesAsync, after which adminGroup.Id
        // holds the generated key.
        db.RuleGroups.Add(adminGroup);
        await db.SaveChangesAsync();
        return new GenericAddResponse() { Id = adminGroup.Id };
    }

    /// <summary>
    /// Partial update: request.Properties names the fields to change, and Members is read as a
    /// comma-separated id list that replaces the current membership.
    /// </summary>
    [RequiresSysAdmin]
    [HttpPut("/api/RuleGroups/{Id}")]
    public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute] int id, [FromBody] UpdateRuleGroup request)
    {
        var db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        // This needs management rights rather than viewer rights, so a caller who can only view
        // the partition gets RecordNotFound.
        var adminGroup = await db.Partitions.BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.PartitionManagement)
            .SelectMany(e => e.RuleGroups)
            .FilterSoftDeleted() // Rule Groups can be deleted as well
            .Include("Administrators")
            .FirstOrDefaultAsync(e => e.Id == id);

        if (adminGroup == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));

        // Members is left out of the generic binding because the membership diff below handles it.
        await ModelBinder.ModelBinder.Bind<Db.RuleGroup, MainDatabaseContext>(adminGroup, request.Properties.Where(e => e.Name != "Members"));
        if (request.Properties.Any(e => e.Name == "Members"))
        {
            // Entries that are empty or not integers are skipped, so "3,,x,5" gives 3 and 5. An
            // empty string gives no ids, which removes every current member.
            IEnumerable<int> members = request.Properties.FirstOrDefault(e => e.Name == "Members")!
                .Value.ToString()!.Split(',')
                .Where(e => !string.IsNullOrEmpty(e) && int.TryParse(e, out _))
                .Select(e => int.Parse(e));

            // These are ids not yet linked to the group, made distinct so "5,5" adds administrator
            // 5 only once.
            IEnumerable<int> toAdd = members
                .Where(e => !adminGroup.Administrators.Any(f => f.AdministratorId == e)).Distinct();

            // This is copied into a list so the removal loop below does not change the collection
            // it is iterating.
            List<RuleGroupAdministrator> toRemove = adminGroup.Administrators
                .Where(e => !members.Any(f => e.AdministratorId == f))
                .ToList();

            List<int> candidates = toAdd.ToList();
            // Only candidates that are non-deleted administrators of this customer get inserted;
            // other ids are ignored without an error.
            List<int> customerAdmins = await db.Administrators.BindCustomer(session.CustomerId)
                .FilterSoftDeleted() // Administrators can be deleted as well
                .Where(e => candidates.Contains(e.Id))
                .Select(e => e.Id)
                .ToListAsync();

            // These inserts run at once as raw SQL, outside the change tracker, so they are not
            // counted in the changeCount returned below.
            foreach (int adminId in candidates.Where(e => customerAdmins.Contains(e)))
                await db.Database.ExecuteSqlInterpolatedAsync($"INSERT INTO RuleGroupAdministrators (RuleGroup_Id, Administrator_Id) VALUES({adminGroup.Id}, {adminId})");

            // Removals go through the tracked collection and are written by the SaveChangesAsync
            // call that follows.
            foreach (var admin in toRemove)
                adminGroup.Administrators.Remove(admin);
        }

        // This counts tracked changes only: bound property edits and member removals.
        int changeCount = await db.SaveChangesAsync();
        return new GenericUpdateResponse()
        {
            Changes = changeCount
        };
    }

    /// <summary>
    /// The group is soft-deleted rather than removed, so every query here that uses
    /// FilterSoftDeleted stops returning it; this method leaves its member links as they are.
    /// </summary>
    [RequiresSysAdmin]
    [HttpDelete("/api/RuleGroups/{Id}")]
    public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
    {
        var db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        var adminGroup = await db.Partitions.BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.PartitionManagement)
            .SelectMany(e => e.RuleGroups)
            .FilterSoftDeleted() // Rule Groups can be deleted as well
            .FirstOrDefaultAsync(e => e.Id == id);

        if (adminGroup == null)
            return await ReturnValidationError(id, new ValidationResult(Validation.RecordNotFound));

        adminGroup.DoSoftDelete();

        await db.SaveChangesAsync();
        return new GenericDeleteResponse()
        {
            Id = adminGroup.Id
        };
    }

    /// <summary>
    /// Adds one administrator to a group. A repeated call for an existing member adds no second
    /// link.
    /// </summary>
    [RequiresSysAdmin]
    [HttpPut("/api/RuleGroups/{Id}/Member")]
    public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute] int id, AddRuleGroupMember request)
    {
        var db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        var adminGroup = await db.Partitions.BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.PartitionManagement)
            .SelectMany(e => e.RuleGroups)
            .FilterSoftDeleted() // Rule Groups can be deleted as well
            .Include("Administrators")
            .FirstOrDefaultAsync(e => e.Id == id);

        if (adminGroup == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));

        // The administrator must belong to the session's customer and not be deleted, otherwise
        // AdminNotFound is returned.
        Db.Administrator? admin = db.Administrators.BindCustomer(session.CustomerId).FilterSoftDeleted().FirstOrDefault(e => e.Id == request.AdministratorId);
        if (admin == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound));

        // The link points at the loaded administrator through its navigation, and adding it to the
        // group's collection ties it to this group when saved.
        if (!adminGroup.Administrators.Any(e => e.AdministratorId == admin.Id))
            adminGroup.Administrators.Add(new RuleGroupAdministrator()
            {
                Administrator = admin
            });

        int changeCount = await db.SaveChangesAsync();
        return new GenericUpdateResponse()
        {
            Id = id,
            Changes = changeCount
        };
    }

    /// <summary>
    /// Removes one administrator from a group; an id that is not a member is not an error and
    /// simply saves nothing.
    /// </summary>
    [RequiresSysAdmin]
    [HttpDelete("/api/RuleGroups/{Id}/Member")]
    public async Task<ActionResult<GenericUpdateResponse>> Delete([FromRoute] int id, DeleteRuleGroupMember request)
    {
        var db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        var adminGroup = await db.Partitions.BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.PartitionManagement)
            .SelectMany(e => e.RuleGroups)
            .FilterSoftDeleted() // Rule Groups can be deleted as well
            .Include("Administrators")
            .FirstOrDefaultAsync(e => e.Id == id);

        if (adminGroup == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));

        // This is looked up in the loaded links only, so the administrator record itself is not
        // checked.
        RuleGroupAdministrator? admin = adminGroup.Administrators.FirstOrDefault(e => e.AdministratorId == request.AdministratorId);
        if (admin != null)
            adminGroup.Administrators.Remove(admin);

        int changeCount = await db.SaveChangesAsync();
        return new GenericUpdateResponse()
        {
            Id = id,
            Changes = changeCount
        };
    }
}

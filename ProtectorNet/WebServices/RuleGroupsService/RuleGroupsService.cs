/*
 * Serves the rule-group endpoints: paged listing, single lookup, creation, full update, soft
 * delete, and adding or removing one member. Every action opens its own tenant database through
 * GetDb and reads the caller's admin session. It then reaches rule groups only through Partitions
 * that belong to the session's customer, are not soft-deleted and pass
 * FilterPartitionByPermission, so a group in a partition the caller can't see is treated as
 * absent. Reads need READ on the partition; every write action also carries RequiresSysAdmin and
 * needs WRITE, CREATE and READ together. No state is kept between requests, and each write commits
 * with one SaveChangesAsync.
 */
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
using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.RuleGroupsService;

/// <summary>
/// Any one of the three listed schemes can authenticate a caller, and the attribute covers every
/// action in the class.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class RuleGroupsService : SydeRo
{
    public RuleGroupsService(
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ITenantDatabaseLocator dbLocator,
        ILinkingManager linkingManager,
        IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    { }

    /// <summary>
    /// Builds a filtered query and hands it to DefaultPagedResponse for paging and sorting, passing
    /// Name ascending as the default order.
    /// </summary>
    [HttpGet("/api/RuleGroups")]
    public virtual async Task<ActionResult<GenericPagedResponse<RuleGroupQueryRecord>>> QueryRuleGroups([FromQuery]QueryRuleGroups request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
            
        // The partition filters come before SelectMany, so each rule group inherits its
        // partition's customer, deletion and READ checks. The second FilterSoftDeleted then drops
        // deleted groups inside live partitions, and request.Filter is applied last.
        var query = db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.Manage_Rule_Groups)
            .SelectMany(e => e.RuleGroups)
            .FilterSoftDeleted()
            .OptionalFilter(request.Filter);

        // A null PartitionId searches all readable partitions. A partition the caller can't read
        // yields an empty page, not an error.
        if (request.PartitionId is not null)
            query = query.Where(e => e.PartitionId == request.PartitionId.Value);

        // The projection runs in the database: Members counts membership rows and Joined is true
        // when the calling administrator is among them, so no administrator rows are loaded.
        var response = await this.DefaultPagedResponse(query.Select(e => new RuleGroupQueryRecord
        {
            Id = e.Id,
            Name = e.Name,
            Description = e.Description,
            PartitionId = e.PartitionId,
            Members = e.Administrators.Count,
            Joined = e.Administrators.Any(f => f.AdministratorId == session.AdministratorId)
        }), request,
            new OrderByDefinition(OrderByDirection.ASC, $"{nameof(RuleGroupQueryRecord.Name)}"));

        return response;
    }

    [HttpGet("/api/RuleGroups/{id}")]
    public virtual async Task<ActionResult<GenericFindResponse<RuleGroupRecord>>> FindRuleGroup([FromRoute]int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Include loads the membership rows so Members can be returned as administrator ids. A
        // group that is missing, deleted, in another customer or in an unreadable partition all
        // produce the same RecordNotFound.
        var ruleGroup = await db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.Manage_Rule_Groups)
            .SelectMany(e => e.RuleGroups)
            .FilterSoftDeleted()
            .Include(nameof(RuleGroup.Administrators))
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

    [RequiresSysAdmin]
    [HttpPost("/api/RuleGroups")]
    public virtual async Task<ActionResult<GenericAddResponse>> AddRuleGroup([FromBody]AddRuleGroup request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
            
        // The target partition must be live, belong to the customer and grant WRITE, CREATE and
        // READ; otherwise PartitionNotFound is returned and nothing is written.
        var partition = await db.Partitions.BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.Manage_Rule_Groups)
            .FirstOrDefaultAsync(e => e.Id == request.PartitionId);
        if (partition == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));

        /* ADMINS */
        var admins = db.Administrators.BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .Where(e => request.Members.Contains(e.Id)).ToList();

        // Ids in request.Members that match no live administrator of this customer were dropped by
        // the admins query without error, and duplicates collapse because each administrator row
        // comes back once. Example: Members [3, 3, 99] with 99 unknown gives a single membership
        // for 3.
        var adminGroup = new RuleGroup()
        {
            Name = request.Name,
            Description = request.Description,
            CustomerId = session.CustomerId,
            PartitionId = request.PartitionId,
            Administrators = admins.Select(e => new RuleGroupAdministrator
            {
                AdministratorId = e.Id
            }).ToList()
        };
        db.RuleGroups.Add(adminGroup);
        // The group's id is generated on save, so the response reads it from adminGroup only after
        // SaveChangesAsync.
        await db.SaveChangesAsync();

        return new GenericAddResponse()
        {
            Id = adminGroup.Id
        };
    }

    [RequiresSysAdmin]
    [HttpPut("/api/RuleGroups/{id}")]
    public virtual async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute]int id, [FromBody] UpdateRuleGroup request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Partial update: request.Properties lists named values. Every entry except Members goes
        // to ModelBinder.Bind, and Members, when present, replaces the whole membership set.
        var adminGroup = await db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.Manage_Rule_Groups)
            .SelectMany(e => e.RuleGroups)
            .FilterSoftDeleted()
            .Include(nameof(RuleGroup.Administrators))
            .FirstOrDefaultAsync(e => e.Id == id);

        if (adminGroup == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));

        // Members is excluded here because it is a comma-separated id list handled below, not a
        // scalar property of RuleGroup.
        await ModelBinder.ModelBinder.Bind<RuleGroup, MainDatabaseContext>(adminGroup, request.Properties.Where(e => e.Name != "Members"), null);

        if (request.Properties.Any(e => e.Name == "Members"))
        {
            // The value is turned into text and split on commas, and blank or non-integer pieces
            // are skipped. Example: "4,x,,7" yields 4 and 7.
            var members = request.Properties.FirstOrDefault(e => e.Name == "Members").Value.ToString()
                .Split(',').Where(e => !string.IsNullOrEmpty(e) && int.TryParse(e, out var _)).Select(e => int.Parse(e));

            // toAdd starts as the listed ids that are not yet members and is then cut to ids of
            // administrators belonging to this customer.
            var toAdd = members.Where(e => !adminGroup.Administrators.Any(f => f.AdministratorId == e)).Distinct().ToList();

            var customerAdminIds = await db.Administrators.BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .Where(e => toAdd.Contains(e.Id))
                .Select(e => e.Id)
                .ToListAsync();
            toAdd = toAdd.Where(e => customerAdminIds.Contains(e)).ToList();

            // toRemove holds current memberships whose administrator is absent from the list, so
            // an empty Members value removes everyone. Example: members {1,2} and list "2,3" with
            // 3 valid: 3 is added, 1 removed, 2 kept.
            var toRemove = adminGroup.Administrators.Where(e => !members.Any(f => e.AdministratorId == f)).ToList();

            // New links are written by direct parameterised INSERTs that run immediately, outside
            // the change tracker, so they are not counted in changeCount. Removals are tracked and
            // applied by the SaveChangesAsync below.
            foreach (var adminId in toAdd)
                await db.Database.ExecuteSqlInterpolatedAsync($"INSERT INTO RuleGroupAdministrators (RuleGroup_Id, Administrator_Id) VALUES({adminGroup.Id}, {adminId})");

            foreach (var admin in toRemove)
                adminGroup.Administrators.Remove(admin);
        }

        var changeCount = await db.SaveChangesAsync();

        return new GenericUpdateResponse()
        {
            Changes = changeCount
        };
    }

    [RequiresSysAdmin]
    [HttpDelete("/api/RuleGroups/{id}")]
    public virtual async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute]int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // The same visibility and write-permission checks as the update apply. DoSoftDelete marks
        // the group, and the later FilterSoftDeleted calls hide it from every endpoint.
        var adminGroup = await db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.Manage_Rule_Groups)
            .SelectMany(e => e.RuleGroups)
            .FilterSoftDeleted()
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

    [RequiresSysAdmin]
    [HttpPut("/api/RuleGroups/{id}/Member")]
    public virtual async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute]int id, AddRuleGroupMember request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Adds one member: the group must be visible with write rights and the administrator must
        // be a live one of the same customer; otherwise RecordNotFound or AdminNotFound is
        // returned.
        var adminGroup = await db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.Manage_Rule_Groups)
            .SelectMany(e => e.RuleGroups)
            .FilterSoftDeleted()
            .Include(nameof(RuleGroup.Administrators))
            .FirstOrDefaultAsync(e => e.Id == id);
        if (adminGroup == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));

        var admin = db.Administrators.BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FirstOrDefault(e => e.Id == request.AdministratorId);
        if (admin == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound));

        // An administrator who is already a member adds nothing, so SaveChangesAsync reports zero
        // changes. The new row is linked through the navigation property and its keys are filled
        // in on save.
        if (!adminGroup.Administrators.Any(e => e.AdministratorId == admin.Id))
            adminGroup.Administrators.Add(new RuleGroupAdministrator { Administrator = admin });

        var changeCount = await db.SaveChangesAsync();

        return new GenericUpdateResponse()
        {
            Id = id,
            Changes = changeCount
        };
    }

    [RequiresSysAdmin]
    [HttpDelete("/api/RuleGroups/{id}/Member")]
    public virtual async Task<ActionResult<GenericUpdateResponse>> Delete([FromRoute]int id,DeleteRuleGroupMember request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var adminGroup = await db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.Manage_Rule_Groups)
            .SelectMany(e => e.RuleGroups)
            .FilterSoftDeleted()
            .Include(nameof(RuleGroup.Administrators))
            .FirstOrDefaultAsync(e => e.Id == id);
        if (adminGroup == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));

        // Only the loaded membership rows are searched, so an id that isn't a member is not an
        // error and simply yields Changes of zero.
        var admin = adminGroup.Administrators.FirstOrDefault(e => e.AdministratorId == request.AdministratorId);
        if (admin != null)
            adminGroup.Administrators.Remove(admin);

        var changeCount = await db.SaveChangesAsync();

        return new GenericUpdateResponse()
        {
            Id = id,
            Changes = changeCount
        };
    }
}


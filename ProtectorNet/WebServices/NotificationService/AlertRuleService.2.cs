/*
 * Exposes tenant-scoped HTTP endpoints for listing, finding, adding, updating, soft-deleting and
 * reordering alert rules, and for listing administrators who may acknowledge alerts. Every rule
 * lookup starts from the partitions the session's administrator holds the relevant permission on,
 * so a rule in any other partition behaves as if it did not exist. Each write changes the database
 * through the context from GetDb and then mirrors the result into the per-tenant rule set held by
 * _alertRuleManager. That rule set is keyed by the rule id as a string. Priorities are integers
 * within a partition, and a new rule always takes a value below the current lowest.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Alerts.Alerts;
using ProtectorNet.NCE.Alerts;
using ProtectorNet.NCE.Constants;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Auth.Abstract;
using System.Linq.Expressions;

namespace ProtectorNet.WebServices.NotificationService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Alert Rules Service",
    "Notifications are processed through Alert Rules to determine whether they require acknowledgement")]
    public class AlertRuleService : SydeRo
    {
        /// <summary>
        /// Holds the alert rules per tenant, keyed by TenantId; the add, update, delete and
        /// priority endpoints keep it in step with the database after they change a rule.
        /// </summary>
        readonly IAlertRuleManager _alertRuleManager;
        /// <summary>
        /// Passes the shared dependencies to the SydeRo base and keeps only the alert rule manager
        /// for itself.
        /// </summary>
        public AlertRuleService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ProtectorNet.ACE.Server.ILinkingManager linkingManager, IAlertRuleManager alertRuleManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _alertRuleManager = alertRuleManager;
        }

        /// <summary>
        /// Get all notification rules from the system
        /// </summary>
        /// <param name="request">filter values</param>
        /// <returns>list of notification rules</returns>
        [HttpGet("/api/AlertRules")]
        [HttpGet("/api/Partitions/{PartitionId}/AlertRules")]
        [RequiresAccessToAnyPartition((Permissions.ViewAlertRules))]
        public async Task<ActionResult<GenericPagedResponse<AlertRule>>> QueryAlertRules([FromRoute] int? partitionId, [FromQuery] QueryAlertRules request)
        {
            // The session gives the customer, the tenant and the permissions that drive every
            // partition filter below.
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // Includes Requirements so that each paged rule is returned with its acknowledgement
            // requirements.
            IQueryable<AlertRule> rules = db.AlertRules
                .Include(e => e.Requirements).FilterSoftDeleted().OptionalFilter(request.Filter);

            if (partitionId.HasValue)
            {
                // A partition that exists but is not viewable by this session gives the same
                // PartitionNotFound error as a missing one.
                Partition? partition = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, (Permissions.ViewAlertRules)).FirstOrDefaultAsync(e => e.Id == partitionId.Value);
                if (partition == null)
                    return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.PartitionNotFound) });
                rules = rules.Where(e => e.PartitionId == partition.Id);
            }
            else
            {
                // Loads the ids of the viewable partitions into memory so that Contains can be
                // translated into an IN list in the rule query; with no viewable partitions the
                // page is empty.
                List<int> partitions = db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, (Permissions.ViewAlertRules)).Select(e => e.Id).ToList();
                rules = rules.Where(e => partitions.Contains(e.PartitionId));
            }
            // Sorts by Priority from highest to lowest by default, so a newly added rule, which
            // gets the lowest value, appears last.
            return await DefaultPagedResponse(rules, request, new OrderByDefinition(OrderByDirection.Descending, "Priority"));

        }

        /// <summary>
        /// Find a notification rule in the system
        /// </summary>
        /// <param name="id">id of notification rule</param>
        /// <returns>matching notification</returns>
        [HttpGet("/api/AlertRules/{Id}")]
        [RequiresAccessToAnyPartition((Permissions.ViewAlertRules))]
        public async Task<ActionResult<GenericFindResponse<AlertRule>>> FindAlertRule([FromRoute] int id)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // Searching through the permitted partitions' rules means that an id from a partition
            // the session cannot view ends in RecordNotFound.
            AlertRule? rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, (Permissions.ViewAlertRules)).SelectMany(e => e.AlertRules)
                .Include("Requirements").FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.Id == id);

            return rule == null ? await ReturnValidationError(id, new ValidationResult[] { new ValidationResult(Validation.RecordNotFound) }) : new GenericFindResponse<AlertRule>(rule);
        }

        /// <summary>
        /// Add Alert Rule
        /// </summary>
        /// <param name="request">alert rule values</param>
        /// <returns>information about added alert rule</returns>
        [HttpPost("/api/AlertRules")]
        [RequiresAccessToAnyPartition((Permissions.EditAlertRules))]
        public async Task<ActionResult<GenericAddResponse>> AddRule([FromBody] AddAlertRule request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // The target partition must be editable by this session, not just viewable.
            Partition? partition = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, (Permissions.EditAlertRules)).FirstOrDefaultAsync(e => e.Id == request.PartitionId);

            if (partition == null)
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.PartitionNotFound) });

            // A literal "*" is rejected in the same way as an empty list, so a rule must name at
            // least one notification type explicitly.
            if (string.IsNullOrEmpty(request.NotificationTypesCSV) || request.NotificationTypesCSV == "*")
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.NotificationTypeRequired) });

            if (request.Requirements == null || request.Requirements.Count == 0)
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.AlertAckRequired) });

            // When adding, every requirement must carry a Permission, even if it also names an
            // administrator or rule group.
            if (request.Requirements.Any(e => string.IsNullOrEmpty(e.Permission)))
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.AlertAckNoReq) });

            // Requirements without an AdministratorId are left out of the duplicate check, so any
            // number of group- or permission-only requirements may be present.
            IEnumerable<AddAlertRuleRequirement> adminRequirements = request.Requirements.Where(e => e.AdministratorId.HasValue);
            // Grouping by administrator id yields one group for each distinct id, so any id used
            // twice makes the group count smaller than the entry count; for example, ids 5, 5 and
            // 7 give 2 groups against 3 entries and fail.
            if (adminRequirements.GroupBy(e => e.AdministratorId.Value).Distinct().Count() != adminRequirements.Count())
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.AlertAckMultipleReqsOneAdmin) });

            // Ascending order makes this the rule with the lowest Priority in the partition; the
            // new rule is placed one below it, so a lowest value of 3 gives the new rule 2, and an
            // empty partition starts at 1.
            AlertRule? alertRuleLast = db.AlertRules.OrderBy(e => e.Priority).FirstOrDefault(e => e.PartitionId == request.PartitionId);

            AlertRule rule = new AlertRule()
            {
                PartitionId = request.PartitionId,
                CustomerId = session.CustomerId,
                DayOfWeek = request.DayOfWeek,
                StartTime = request.StartTime.HasValue ? DateTime.SpecifyKind(request.StartTime.Value, DateTimeKind.Utc).ToUniversalTime() : request.StartTime,
                EndTime = request.EndTime.HasValue ? DateTime.SpecifyKind(request.EndTime.Value, DateTimeKind.Utc).ToUniversalTime() : request.EndTime,

                NotificationTypesCSV = request.NotificationTypesCSV,
                NotificationValuesCSV = request.NotificationValuesCSV,
                Message = request.Message,
                AlertPriority = request.AlertPriority,
                EmailRecipients = request.EmailRecipients,
                ExpiryTime = request.ExpiryTime,
                Priority = (alertRuleLast == null ? 1 : alertRuleLast.Priority - 1),
                PanelId = request.PanelId,
                DoorId = request.DoorId,
                ReaderId = request.ReaderId,
                ElevatorId = request.ElevatorId,
                AreaId = request.AreaId,
                InputId = request.InputId,
                OutputId = request.OutputId,
                UserId = request.UserId,
                ActionPlanId = request.ActionPlanId,
                Requirements = request.Requirements.Select(e => new AlertRuleRequirement()
                {
                    AdministratorId = e.AdministratorId,
                    RuleGroupId = e.RuleGroupId,
                    Permission = e.Permission,
                }).ToList()
            };

            // The rule is added to the database, the Added activity goes through SaveLinked, and
            // only then is the rule put into the tenant's in-memory rule set; the response Id is
            // read after these calls.
            db.AlertRules.Add(rule);
            await _adminActivityFactory.SaveLinked(db, rule, ProtectorNet.CommonActors.ActivityType.Added);
            _alertRuleManager.AddRule(session.TenantId, new PartitionedAlertRule(rule));

            return new GenericAddResponse()
            {
                Id = rule.Id
            };
        }

        /// <summary>
        /// Update alert rule
        /// </summary>
        /// <param name="id">alert rule id</param>
        /// <param name="request">modifications to the alert rle</param>
        /// <returns>information about the alert rule updated</returns>
        [HttpPut("/api/AlertRules/{Id}")]
        [RequiresAccessToAnyPartition((Permissions.EditAlertRules))]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateRule([FromRoute] int id, [FromBody] UpdateAlertRule request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // Loads the rule with its Requirements from a partition the session may edit, because
            // the requirement merge below works on that loaded collection.
            AlertRule? rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, (Permissions.EditAlertRules)).SelectMany(e => e.AlertRules).Include(e => e.Requirements).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id);

            if (rule == null)
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.RecordNotFound) });

            // The original partition and customer are captured before binding, because Bind may
            // overwrite them from request.Properties.
            int originalPartitionId = rule.PartitionId;
            var originalCustomerId = rule.CustomerId;

            // Bind copies the named request properties onto the tracked rule; nothing is saved
            // until SaveChangesAsync further down.
            await ModelBinder.ModelBinder.Bind<AlertRule, MainDatabaseContext>(rule, request.Properties, null);

            // A bind that changes the customer is answered as RecordNotFound rather than moving
            // the rule to another customer.
            if (!Equals(rule.CustomerId, originalCustomerId))
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.RecordNotFound) });

            // Moving the rule to another partition requires edit permission on the target
            // partition too, not just on the source.
            if (rule.PartitionId != originalPartitionId)
            {
                int targetPartitionId = rule.PartitionId;
                bool targetPartitionAllowed = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, (Permissions.EditAlertRules)).AnyAsync(e => e.Id == targetPartitionId);
                if (!targetPartitionAllowed)
                    return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.PartitionNotFound) });
            }

            // With a null or empty requirement list the existing requirements are left untouched;
            // otherwise the list is merged by Id in three passes: add, update, remove.
            if (request.Requirements != null && request.Requirements.Count > 0)
            {
                // Entries without an Id are new and are attached to the rule with Id 0 until the
                // database assigns one.
                foreach (UpdateAlertRuleRequirement requirement in request.Requirements.Where(e => !e.Id.HasValue))
                    rule.Requirements.Add(new AlertRuleRequirement()
                    {
                        AlertRuleId = rule.Id,
                        AdministratorId = requirement.AdministratorId,
                        RuleGroupId = requirement.RuleGroupId,
                        Permission = requirement.Permission
                    });

                // The filter guarantees a matching request entry, so updatedRequirement below is
                // never null.
                foreach (AlertRuleRequirement requirement in rule.Requirements.Where(e => request.Requirements.Any(f => f.Id == e.Id)))
                {
                    UpdateAlertRuleRequirement updatedRequirement = request.Requirements.FirstOrDefault(e => e.Id == requirement.Id);
                    requirement.RuleGroupId = updatedRequirement.RuleGroupId;
                    requirement.AdministratorId = updatedRequirement.AdministratorId;
                    requirement.Permission = updatedRequirement.Permission;
                }

                // The Id check keeps the requirements just added from being removed, since their
                // Id 0 never equals a null request Id; for example, existing 4 and 9 with a
                // request of {Id 4} and {no Id} update 4, add the new one and remove 9.
                List<AlertRuleRequirement> requirementsToBeRemoved = rule.Requirements.Where(e => e.Id != default(int) && !request.Requirements.Any(f => f.Id == e.Id)).ToList();
                foreach (AlertRuleRequirement requirement in requirementsToBeRemoved)
                {
                    // Removing the requirement from both the DbSet and the collection deletes its
                    // row rather than only detaching it from the rule.
                    db.AlertRuleRequirements.Remove(requirement);
                    rule.Requirements.Remove(requirement);
                }
            }
            // These checks run on the merged rule after binding, so they see the final state;
            // returning an error here skips SaveChangesAsync, and nothing in this method writes
            // the changes.
            if (string.IsNullOrEmpty(rule.NotificationTypesCSV) || rule.NotificationTypesCSV == "*")
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.NotificationTypeRequired) });

            if (rule.Requirements.Count == 0)
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.AlertAckNoReq) });

            // On update a requirement passes if it names a rule group, an administrator or a
            // permission, which is looser than the add rule where Permission is always needed.
            if (rule.Requirements.Any(e => !e.RuleGroupId.HasValue && !e.AdministratorId.HasValue && string.IsNullOrEmpty(e.Permission)))
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.AlertAckNoReq) });

            // Times are relabelled as UTC only when the request actually set them, so values that
            // were already stored are not touched.
            if (request.Properties.Any(e => e.Name == "StartTime") && rule.StartTime.HasValue)
                rule.StartTime = DateTime.SpecifyKind(rule.StartTime.Value, DateTimeKind.Utc).ToUniversalTime();

            if (request.Properties.Any(e => e.Name == "EndTime") && rule.EndTime.HasValue)
                rule.EndTime = DateTime.SpecifyKind(rule.EndTime.Value, DateTimeKind.Utc).ToUniversalTime();
            // The cached entry is keyed by the rule id as a string. Removing and re-adding
            // replaces it with the updated rule, and this happens after the changes are saved.
            _adminActivityFactory.Create(db, rule, ActivityType.Updated);
            // The change count from SaveChangesAsync is returned to the caller as Changes.
            int changes = await db.SaveChangesAsync();
            _alertRuleManager.RemoveRule(session.TenantId, rule.Id.ToString());
            _alertRuleManager.AddRule(session.TenantId, new PartitionedAlertRule(rule));

            return new GenericUpdateResponse()
            {
                Changes = changes,
                Id = rule.Id
            };
        }

        /// <summary>
        /// Delete alert rule
        /// </summary>
        /// <param name="id">id of alert rule</param>
        /// <returns>information about the deleted alert rule</returns>
        [HttpDelete("/api/AlertRules/{Id}")]
        [RequiresAccessToAnyPartition((Permissions.EditAlertRules))]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteRule([FromRoute] int id)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // No Requirements include is needed because the rule is only marked deleted, not
            // deleted outright.
            AlertRule? rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, (Permissions.EditAlertRules))
                .SelectMany(e => e.AlertRules).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id);

            if (rule == null)
                return await ReturnValidationError(id, new ValidationResult[] { new ValidationResult(Validation.RecordNotFound) });
            // Soft deletion keeps the row, and the FilterSoftDeleted calls elsewhere then hide it
            // from every endpoint here.
            rule.DoSoftDelete();
            _adminActivityFactory.Create(db, rule, ActivityType.Removed);
            await db.SaveChangesAsync();
            // The rule is removed from the in-memory set only after the save succeeds.
            _alertRuleManager.RemoveRule(session.TenantId, rule.Id.ToString());

            return new GenericDeleteResponse()
            {
                Id = rule.Id
            };
        }

        /// <summary>
        /// Update priority of alert rule
        /// </summary>
        /// <param name="id">alert rule id</param>
        /// <param name="request">priority order value</param>
        /// <returns>information about the alert rule updated</returns>
        [HttpPut("/api/AlertRules/{Id}/Priority")]
        [RequiresAccessToAnyPartition((Permissions.EditAlertRules))]
        public async Task<ActionResult<GenericUpdateResponse>> UpdatePriority([FromRoute] int id, [FromBody] UpdateAlertRulePriority request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            AlertRule? reorderedRule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, (Permissions.EditAlertRules)).SelectMany(e => e.AlertRules)
                .FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id);

            if (reorderedRule == null)
                return await ReturnValidationError(id, new ValidationResult[] { new ValidationResult(Validation.RecordNotFound) });

            // The reordered rule's Priority is changed in memory before the range query; the query
            // filters on the stored values, so the rule is still found at its old position.
            int originalPriority = reorderedRule.Priority;
            reorderedRule.Priority = request.Priority;
            // True when the rule moves to a smaller number, which means the rules between them
            // must each go up by one to make room.
            bool upDirection = originalPriority > request.Priority;
            int minSort = Math.Min(originalPriority, request.Priority);
            int maxSort = Math.Max(originalPriority, request.Priority);
            // Takes every rule of the same partition whose stored Priority lies between the old
            // and new positions, inclusive, leaving out int.MaxValue; the tracked reordered rule
            // comes back as the same instance.
            List<AlertRule> rules = db.AlertRules.Where(e => e.PartitionId == reorderedRule.PartitionId && e.Priority >= minSort && e.Priority <= maxSort && e.Priority != int.MaxValue).OrderBy(e => e.Priority).ToList();
            // The tenant's in-memory rules are fetched once so that their priorities can be
            // updated in place inside the loop.
            IEnumerable<IAlertRule> ruleList = await _alertRuleManager.GetRules(session.TenantId);
            foreach (AlertRule rule in rules)
            {
                // The comparison is by reference, which works because the tracked query returns
                // the same reorderedRule object.
                if (rule != reorderedRule)
                {
                    // Moving from 5 to 2 makes the rules at 2, 3 and 4 go to 3, 4 and 5, and
                    // moving from 2 to 5 makes the rules at 3, 4 and 5 go to 2, 3 and 4; a rule
                    // exactly at the target moves one step opposite to the moved rule.
                    if (request.Priority == rule.Priority)
                        rule.Priority += (upDirection ? 1 : -1);
                    else if (request.Priority < rule.Priority)
                        rule.Priority += 1;
                    else
                        rule.Priority -= 1;
                }
                // Cached rules are matched by the string form of the id, the same key that the
                // update and delete endpoints use.
                IAlertRule existingRule = ruleList.FirstOrDefault(e => e.RuleId == rule.Id.ToString());
                // Only PartitionedAlertRule entries expose a settable Priority, and other
                // IAlertRule types in the set are left as they are.
                if (existingRule != null && existingRule is PartitionedAlertRule dynamicRule)
                    dynamicRule.Priority = rule.Priority;
            }

            await db.SaveChangesAsync();
            // Changes is reported as 1 whatever number of rules were shifted.
            return new GenericUpdateResponse()
            {
                Id = reorderedRule.Id,
                Changes = 1
            };
        }

        /// <summary>
        /// Retrieve all administrators
        /// </summary>
        /// <param name="partitionId">optional partition id to filter alert admins by</param>
        /// <param name="request">faceted search, pagination, and sorting options</param>
        /// <returns>query result object</returns>
        [HttpGet("/api/Partitions/{PartitionId}/AlertAdmins")]
        [HttpGet("/api/AlertRules/Admins")]
        public async Task<ActionResult<GenericPagedResponse<AlertAdmin>>> QueryAdmins([FromRoute] int? partitionId, [FromQuery] QueryAlertAdmins request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // A missing or unparsable permission falls back to EditAlertRules.
            if (!Enum.TryParse(request.Permission, out Permissions permission))
                permission = Permissions.EditAlertRules;

            // Only EditAlertRules and ManageSystemAdmins are accepted as the partition scope for
            // the search.
            if (permission != Permissions.EditAlertRules && permission != Permissions.ManageSystemAdmins)
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.InvalidPermissionSpecified) });

            IQueryable<Partition> pquery = db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, permission);

            if (partitionId.HasValue)
                pquery = pquery.Where(e => e.Id == partitionId);

            // The partition list is the session's partitions for the chosen permission, narrowed
            // to the route partition if one is given; an empty result, such as a route partition
            // without that permission, ends in RecordNotFound.
            List<int> partitions = await pquery.Select(e => e.Id).ToListAsync();
            if (partitions.Count == 0)
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.RecordNotFound) });

            // An administrator qualifies by being a system admin, or by an allowed
            // View_Administrators or View_SecurityGroups grant, either direct or through a
            // security group that is not deleted, whose partition is null (all partitions) or one
            // of the listed ones.
            IQueryable<Administrator> administrators = db.Administrators.FilterSoftDeleted().Where(e => e.SystemAdmin || e.Permissions.Any(e => e.Allow && (e.PartitionId == null || partitions.Contains(e.PartitionId.Value)) && (e.PermissionId == Permissions.View_Administrators.ToString() || e.PermissionId == Permissions.View_SecurityGroups.ToString())) ||
            e.SecurityGroups.Any(e => e.SecurityGroup.DeletedOn == null && e.SecurityGroup.Privileges.Any(e => e.Allow && (e.PartitionId == null || partitions.Contains(e.PartitionId.Value)) && (e.PermissionId == Permissions.View_Administrators.ToString() || e.PermissionId == Permissions.View_SecurityGroups.ToString()))));

            // AckAlert applies the same test limited to View_Administrators, and AckSupervisor
            // limits it to View_SecurityGroups; system admins get both.
            IQueryable<AlertAdmin> projection = administrators.Select(e => new AlertAdmin()
            {
                Id = e.Id,
                Name = e.FirstName + " " + e.LastName,
                AckAlert = e.SystemAdmin || e.Permissions.Any(e => e.Allow && (e.PartitionId == null || partitions.Contains(e.PartitionId.Value)) && e.PermissionId == Permissions.View_Administrators.ToString()) ||
            e.SecurityGroups.Any(e => e.SecurityGroup.DeletedOn == null && e.SecurityGroup.Privileges.Any(e => e.Allow && (e.PartitionId == null || partitions.Contains(e.PartitionId.Value)) && e.PermissionId == Permissions.View_Administrators.ToString())),
                AckSupervisor = e.SystemAdmin || e.Permissions.Any(e => e.Allow && (e.PartitionId == null || partitions.Contains(e.PartitionId.Value)) && e.PermissionId == Permissions.View_SecurityGroups.ToString()) ||
            e.SecurityGroups.Any(e => e.SecurityGroup.DeletedOn == null && e.SecurityGroup.Privileges.Any(e => e.Allow && (e.PartitionId == null || partitions.Contains(e.PartitionId.Value)) && e.PermissionId == Permissions.View_SecurityGroups.ToString())),
            }).OptionalFilter(request.Filter);

            // Sorts by Name, descending, unless the request asks for another order.
            return await DefaultPagedResponse(projection, request, new OrderByDefinition(OrderByDirection.Descending, "Name"));
        }
    }
}

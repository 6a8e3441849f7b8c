/*
 * Serves HTTP endpoints that list, read, create, edit, reorder and soft-delete alert rules, plus a
 * lookup of administrators able to acknowledge alerts. Each call opens a tenant database and the
 * caller's admin session from the base class. Rules are reached only through partitions on which
 * the session holds the needed permission, so a rule in any other partition reads as not found.
 * Every write also updates the alert rule manager's in-memory rule set for the tenant, and
 * Priority orders rules with lower numbers first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE.Alerts;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Server;
using ProtectorNet.Notifications.Alerts.Alerts;

namespace ProtectorNet.WebServices.NotificationService {
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class AlertRuleService : SydeRo {
        private readonly IAlertRuleManager _alertRuleManager;

        public AlertRuleService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAlertRuleManager alertRuleManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) {
            _alertRuleManager = alertRuleManager;
        }

        /// <summary>
        /// Pages through non-deleted rules with their requirements loaded, passing Priority
        /// ascending to the paging helper as the default order, so lower values are listed first.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Alert_Rules)]
        [HttpGet("/api/AlertRules")]
        [HttpGet("/api/Partitions/{partitionId}/AlertRules")]
        public async Task<ActionResult<GenericPagedResponse<AlertRule>>> QueryAlertRules([FromRoute] int? partitionId, [FromQuery] QueryAlertRules request) {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var rules = db.AlertRules
                .FilterSoftDeleted()
                .Include(e => e.Requirements)
                .OptionalFilter(request.Filter);

            // A route partition must be non-deleted and viewable with ViewAlerts; otherwise the
            // call fails with PartitionNotFound rather than returning an empty page.
            if (partitionId != null) {
                var partition = await db.Partitions
                        .FilterSoftDeleted()
                        .FilterPartitionByPermission(session, Permissions.Manage_Alert_Rules)
                        .FirstOrDefaultAsync(e => e.Id == partitionId.Value);

                if (partition == null) {
                    return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));
                }

                rules = rules.Where(e => e.PartitionId == partition.Id);
            } else {
                // The permitted partition ids are read into a list here, so the Contains below
                // tests against a fixed set; with no permitted partitions every rule is filtered
                // out.
                var partitions = db.Partitions
                        .FilterSoftDeleted()
                        .FilterPartitionByPermission(session, Permissions.Manage_Alert_Rules)
                        .Select(e => e.Id)
                        .ToList();

                rules = rules.Where(e => partitions.Contains(e.PartitionId));
            }

            return await DefaultPagedResponse(rules, request, new OrderByDefinition(OrderByDirection.Ascending, "Priority"));
        }

        /// <summary>
        /// Lists administrators who could acknowledge alerts in the partitions a caller may
        /// configure; with no endpoint attribute, access comes only from the partition filter
        /// below.
        /// </summary>
        [HttpGet("/api/AlertRules/Admins")]
        [HttpGet("/api/Partitions/{partitionId}/AlertAdmins")]
        public async Task<ActionResult<GenericPagedResponse<AlertAdmin>>> QueryAdmins([FromRoute] int? partitionId, [FromQuery] QueryAlertAdmins request) {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // A missing or unknown Permission value falls back to ConfigureAlerts instead of
            // failing; an explicit value is kept only if it passes the check below.
            if (!Enum.TryParse(request.Permission, out Permissions givenPrivilege)) {
                givenPrivilege = Permissions.Manage_Alert_Rules;
            }

            // Only ConfigureAlerts and ConfigureActionPlans may decide which partitions count; any
            // other parsed permission is rejected as InvalidPermissionSpecified.
            if (givenPrivilege != Permissions.Manage_Alert_Rules && givenPrivilege != Permissions.Edit_ActionPlans) {
                return await ReturnValidationError(request, new ValidationResult(Validation.InvalidPermissionSpecified));
            }

            var partitions = db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, givenPrivilege);

            if (partitionId != null) {
                partitions = partitions.Where(e => e.Id == partitionId.Value);
            }

            var partitionIds = await
                partitions
                    .Select(e => e.Id)
                    .ToListAsync();

            // An empty list means the route partition is missing, deleted or not permitted, or the
            // caller holds the permission on no partition.
            if (!partitionIds.Any()) {
                return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));  
            }

            // An admin qualifies as a system admin, or by an allowed privilege for any of the
            // three acknowledge permissions, held directly or through a non-deleted security
            // group, scoped globally (null PartitionId) or to one of partitionIds. The flags are
            // narrower: AckAlert checks only Admins_Alerts_AcknowledgeAlerts, AckSupervisor only
            // AcknowledgeAlertsWithoutLocation, and system admins get both. The optional filter
            // runs after the projection, so it sees AlertAdmin fields such as Name and AckAlert.
            var admins =
                db.Administrators
                    .FilterSoftDeleted()
                    .Where(e =>
                        e.SystemAdmin == true ||
                        e.Permissions.Any(e => e.Allow &&
                            (e.PartitionId == null || partitionIds.Contains(e.PartitionId.Value)) &&
                            (e.PermissionId == Permissions.Acknowledge_Alert.ToString() ||
                             e.PermissionId == Permissions.Acknowledge_Supervisor_Alert.ToString() ||
                             e.PermissionId == Permissions.Mass_Acknowledge_Alerts.ToString())) ||
                        e.SecurityGroups.Any(e => e.SecurityGroup.DeletedOn == null && e.SecurityGroup.Privileges.Any(e => e.Allow &&
                            (e.PartitionId == null || partitionIds.Contains(e.PartitionId.Value)) &&
                            (e.PermissionId == Permissions.Acknowledge_Alert.ToString() ||
                             e.PermissionId == Permissions.Acknowledge_Supervisor_Alert.ToString() ||
                             e.PermissionId == Permissions.Mass_Acknowledge_Alerts.ToString()))))
                    .Select(e =>
                        new AlertAdmin {
                            Id = e.Id,
                            Name = e.FirstName + " " + e.LastName,
                            AckAlert = e.SystemAdmin == true ||
                                       e.Permissions.Any(e => (e.Allow &&
                                                (e.PartitionId == null || partitionIds.Contains(e.PartitionId.Value)) &&
                                                e.PermissionId == Permissions.Acknowledge_Alert.ToString())) ||
                                       e.SecurityGroups.Any(e => e.SecurityGroup.DeletedOn == null && e.SecurityGroup.Privileges.Any(e => e.Allow &&
                                                (e.PartitionId == null || partitionIds.Contains(e.PartitionId.Value)) &&
                                                e.PermissionId == Permissions.Acknowledge_Alert.ToString())),
                            AckSupervisor = e.SystemAdmin == true ||
                                       e.Permissions.Any(e => (e.Allow &&
                                                (e.PartitionId == null || partitionIds.Contains(e.PartitionId.Value)) &&
                                                e.PermissionId == Permissions.Mass_Acknowledge_Alerts.ToString())) ||
                                       e.SecurityGroups.Any(e => e.SecurityGroup.DeletedOn == null && e.SecurityGroup.Privileges.Any(e => e.Allow &&
                                                (e.PartitionId == null || partitionIds.Contains(e.PartitionId.Value)) &&
                                                e.PermissionId == Permissions.Mass_Acknowledge_Alerts.ToString()))
                        })
                    .OptionalFilter(request.Filter);

            return await DefaultPagedResponse(admins, request, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
        }

        /// <summary>
        /// Creates a rule in a partition the caller may configure, validates it, records the
        /// activity and registers it with the in-memory rule set, returning the new Id.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Alert_Rules)]
        [HttpPost("/api/AlertRules")]
        public async Task<ActionResult<GenericAddResponse>> AddRule([FromBody] AddAlertRule request) {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var partition = await db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.Manage_Alert_Rules)
                .FirstOrDefaultAsync(e => e.Id == request.PartitionId);

            if (partition == null) {
                return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));
            }

            // A blank type list or the wildcard "*" is refused; a rule must name its notification
            // types explicitly.
            if (string.IsNullOrEmpty(request.NotificationTypesCSV) || request.NotificationTypesCSV == "*") {
                return await ReturnValidationError(request, new ValidationResult(Validation.NotificationTypeRequired));
            }

            if (request.Requirements == null || request.Requirements.Count == 0) {
                return await ReturnValidationError(request, new ValidationResult(Validation.AlertAckRequired));
            }

            // Every requirement needs a Permission here, even when it names an administrator or
            // rule group; UpdateRule uses a looser test.
            if (request.Requirements.Any(e => string.IsNullOrEmpty(e.Permission))) {
                return await ReturnValidationError(request, new ValidationResult(Validation.AlertAckNoReq));
            }

            var adminRequirements = request.Requirements.Where(e => e.AdministratorId != null);

            // One group forms per distinct administrator, so group count equals entry count only
            // without repeats: ids [3, 3, 5] give 2 groups against 3 entries and the request
            // fails; entries without an administrator are not counted.
            if (adminRequirements.GroupBy(e => e.AdministratorId.Value).Distinct().Count() != adminRequirements.Count()) {
                return await ReturnValidationError(request, new ValidationResult(Validation.AlertAckMultipleReqsOneAdmin));
            }

            // Reads the rule with the smallest Priority in the partition; soft-deleted rules are
            // not excluded, so their priorities count too.
            var alertRule = db.AlertRules
                .Where(e => e.PartitionId == request.PartitionId)
                .OrderBy(e => e.Priority)
                .FirstOrDefault();

            // Start and end times are relabeled as UTC without shifting, since ToUniversalTime
            // leaves a Utc value unchanged: 08:00 sent with no zone stays 08:00. The new rule
            // sorts first: a lowest Priority of 1 gives 0, an empty partition gives 1.
            var row = new AlertRule {
                PartitionId = request.PartitionId,
                CustomerId = session.CustomerId,
                DayOfWeek = request.DayOfWeek,
                StartTime = request.StartTime == null ? request.StartTime : DateTime.SpecifyKind(request.StartTime.Value, DateTimeKind.Utc).ToUniversalTime(),
                EndTime = request.EndTime == null ? request.EndTime : DateTime.SpecifyKind(request.EndTime.Value, DateTimeKind.Utc).ToUniversalTime(),
                NotificationTypesCSV = request.NotificationTypesCSV,
                NotificationValuesCSV = request.NotificationValuesCSV,
                Message = request.Message,
                AlertPriority = request.AlertPriority,
                EmailRecipients = request.EmailRecipients,
                ExpiryTime = request.ExpiryTime,
                Priority = alertRule is not null ? alertRule.Priority - 1 : 1,
                PanelId = request.PanelId,
                DoorId = request.DoorId,
                ReaderId = request.ReaderId,
                ElevatorId = request.ElevatorId,
                AreaId = request.AreaId,
                InputId = request.InputId,
                OutputId = request.OutputId,
                UserId = request.UserId,
                ActionPlanId = request.ActionPlanId,
                RequiresMessage = request.RequiresMessage,
                Requirements = request.Requirements.Select(e => new AlertRuleRequirement {
                    AdministratorId = e.AdministratorId,
                    RuleGroupId = e.RuleGroupId,
                    Permission = e.Permission
                }).ToList()
            };

            // No SaveChangesAsync call appears in this method; the row and the Create activity go
            // to SaveLinked, and the rule manager receives the rule only after that call
            // completes.
            db.AlertRules.Add(row);

            await _adminActivityFactory.SaveLinked(db, row, ActivityType.Added);

            _alertRuleManager.AddRule(session.TenantId, new PartitionedAlertRule(row));

            return new GenericAddResponse { Id = row.Id };
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Alert_Rules)]
        [HttpGet("/api/AlertRules/{id}")]
        public async Task<ActionResult<GenericFindResponse<AlertRule>>> FindAlertRule([FromRoute] int id) {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Walking from permitted partitions to their rules is what enforces access: a rule
            // outside them matches nothing and returns RecordNotFound.
            var rule = await
                db.Partitions
                    .FilterSoftDeleted()
                    .FilterPartitionByPermission(session, Permissions.Manage_Alert_Rules)
                    .SelectMany(e => e.AlertRules)
                    .Include("Requirements")
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

            if (rule == null) {
                return await ReturnValidationError(id, new ValidationResult(ProtectorNet.Lang.Validation.RecordNotFound));
            }

            return new GenericFindResponse<AlertRule>(rule);
        }

        /// <summary>
        /// Applies a partial property update and a requirement merge to a rule in a configurable
        /// partition, validates the result, refreshes the in-memory copy and saves.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Alert_Rules)]
        [HttpPut("/api/AlertRules/{id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateRule([FromRoute] int id, [FromBody] UpdateAlertRule request) {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var rule = await
                db.Partitions
                    .FilterSoftDeleted()
                    .FilterPartitionByPermission(session, Permissions.Manage_Alert_Rules)
                    .SelectMany(e => e.AlertRules)
                    .Include(e => e.Requirements)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

            if (rule == null) {
                return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));
            }

            await rule.Bind(request.Properties, (MainDatabaseContext)null);

            // A null or empty Requirements list leaves the stored requirements untouched, so this
            // endpoint cannot clear them all.
            if (request.Requirements != null && request.Requirements.Count > 0) {
                foreach (var requirement in request.Requirements.Where(e => e.Id == null)) {
                    rule.Requirements.Add(new AlertRuleRequirement {
                        AlertRuleId = rule.Id,
                        AdministratorId = requirement.AdministratorId,
                        RuleGroupId = requirement.RuleGroupId,
                        Permission = requirement.Permission
                    });
                }

                foreach (var requirement in rule.Requirements.Where(e => request.Requirements.Any(f => f.Id == e.Id))) {
                    var newInfo = request.Requirements.FirstOrDefault(e => e.Id == requirement.Id);
                    requirement.RuleGroupId = newInfo.RuleGroupId;
                    requirement.AdministratorId = newInfo.AdministratorId;
                    requirement.Permission = newInfo.Permission;
                }

                // Stored requirements not named in the request are deleted. The Id != 0 test
                // spares the ones just added with Id 0, which match no request entry. Example:
                // stored 4 and 7, request [7, new] updates 7, adds the new one and deletes 4.
                var existing = rule.Requirements.Where(e => e.Id != 0 && !request.Requirements.Any(f => f.Id == e.Id)).ToList();
                foreach (var requirement in existing) {
                    db.AlertRuleRequirements.Remove(requirement);
                    rule.Requirements.Remove(requirement);
                }
            }

            // Checks run on the merged rule, not the request, so unchanged stored values are
            // validated too; on failure nothing is saved because SaveChangesAsync is never
            // reached.
            if (string.IsNullOrEmpty(rule.NotificationTypesCSV) || rule.NotificationTypesCSV == "*") {
                return await ReturnValidationError(request, new ValidationResult(Validation.NotificationTypeRequired));
            }

            if (rule.Requirements.Count == 0) {
                return await ReturnValidationError(request, new ValidationResult(Validation.AlertAckNoReq));
            }

            // A requirement passes if any one of rule group, administrator or permission is set,
            // unlike AddRule, which demands a permission on each.
            if (rule.Requirements.Any(e => e.RuleGroupId == null && e.AdministratorId == null && string.IsNullOrEmpty(e.Permission))) {
                return await ReturnValidationError(request, new ValidationResult(Validation.AlertAckNoReq));
            }

            if (request.Properties.Any(e => e.Name == "StartTime") && rule.StartTime != null) rule.StartTime = DateTime.SpecifyKind(rule.StartTime.Value, DateTimeKind.Utc).ToUniversalTime();
            if (request.Properties.Any(e => e.Name == "EndTime") && rule.EndTime != null) rule.EndTime = DateTime.SpecifyKind(rule.EndTime.Value, DateTimeKind.Utc).ToUniversalTime();

            // The in-memory rule is replaced after the database save; if that save throws, the
            // rule set keeps the old version.
            _adminActivityFactory.Create(db, rule, ActivityType.Updated);
            int changes = await db.SaveChangesAsync();

            _alertRuleManager.RemoveRule(session.TenantId, rule.Id.ToString());
            _alertRuleManager.AddRule(session.TenantId, new PartitionedAlertRule(rule));

            return new GenericUpdateResponse {
                Changes = changes,
                Id = rule.Id
            };
        }

        /// <summary>
        /// Moves one rule to a new Priority within its partition and shifts the rules between the
        /// old and new positions by one, both in the database and in the in-memory rule set.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Alert_Rules)]
        [HttpPut("/api/AlertRules/{id}/Priority")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdatePriority([FromRoute] int id, [FromBody] UpdateAlertRulePriority request) {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var reorderedRule = await db.Partitions
                    .FilterSoftDeleted()
                    .FilterPartitionByPermission(session, Permissions.Manage_Alert_Rules)
                    .SelectMany(e => e.AlertRules)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

            if (reorderedRule == null) {
                return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));
            }

            int originalPriority = reorderedRule.Priority;
            reorderedRule.Priority = request.Priority;

            // Rules whose Priority equals int.MaxValue are left out of the shift below.
            const int max = int.MaxValue;

            bool upDirection = originalPriority > request.Priority;

            int minSort = Math.Min(originalPriority, request.Priority);
            int maxSort = Math.Max(originalPriority, request.Priority);

            // The database still holds the moved rule's old Priority, so it falls in the range; EF
            // returns the tracked instance, which lets the reference test below recognise it.
            var rules = db.AlertRules.Where(e => e.PartitionId == reorderedRule.PartitionId && e.Priority >= minSort && e.Priority <= maxSort && e.Priority != max).OrderBy(e => e.Priority).ToList();

            var ruleList = await _alertRuleManager.GetRules(session.TenantId);

            foreach (var rule in rules) {
                if (rule != reorderedRule) {
                    // The rule at the target slot steps one place toward the old position and the
                    // rest close the gap. Moving 4 to 2 among 1-4: old 2 becomes 3, old 3 becomes
                    // 4. Moving 1 to 3: old 2 becomes 1, old 3 becomes 2.
                    if (request.Priority == rule.Priority) rule.Priority += upDirection ? 1 : -1;
                    else if (request.Priority > rule.Priority) rule.Priority -= 1;
                    else rule.Priority += 1;
                }

                // Matching in-memory rules, found by the rule's Id as a string, take the new
                // Priority, the moved rule included; rules absent from the set are skipped.
                if (ruleList.FirstOrDefault(e => e.RuleId == rule.Id.ToString()) is PartitionedAlertRule dynamicRule) {
                    dynamicRule.Priority = rule.Priority;
                }

            }

            await db.SaveChangesAsync();

            // Changes is always reported as 1, however many rules were shifted.
            return new GenericUpdateResponse {
                Id = reorderedRule.Id,
                Changes = 1
            };
        }

        /// <summary>
        /// Soft-deletes a rule in a configurable partition, records the activity and saves before
        /// dropping it from the in-memory rule set.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Alert_Rules)]
        [HttpDelete("/api/AlertRules/{id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteRule([FromRoute] int id) {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var rule = await
                db.Partitions
                    .FilterSoftDeleted()
                    .FilterPartitionByPermission(session, Permissions.Manage_Alert_Rules)
                    .SelectMany(e => e.AlertRules)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

            if (rule == null) {
                return await ReturnValidationError(id, new ValidationResult(ProtectorNet.Lang.Validation.RecordNotFound));
            }

            rule.DoSoftDelete();

            _adminActivityFactory.Create(db, rule, ActivityType.Deleted);

            await db.SaveChangesAsync();

            // Removal from the rule set happens only after the save succeeds; if the save throws,
            // the rule stays in the in-memory set.
            _alertRuleManager.RemoveRule(session.TenantId, rule.Id.ToString());

            return new GenericDeleteResponse {
                Id = rule.Id
            };
        }
    }
}

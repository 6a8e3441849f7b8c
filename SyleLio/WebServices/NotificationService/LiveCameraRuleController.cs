/*
 * Exposes REST endpoints to list, fetch, create, edit and delete live camera notification rules,
 * keeping the LiveCameraRules table and the tenant's rule engine in step. Every action opens the
 * tenant database and admin session through the base class, and reaches rules only through
 * partitions that are not soft-deleted and that the session may see. A rule is global when
 * AdministratorId is null and belongs to one administrator otherwise, and that choice decides
 * which permissions apply. Add and update parse the expression, save the row, then add or replace
 * the engine entry keyed by the rule Id as a string; delete drops the entry before removing the
 * row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.NotificationService
{
    /// <summary>
    /// Callers authenticate with either the Cookies or the apikey scheme.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Live Camera Rule Service", "Manage live camera notification metadata rules")]
    public class LiveCameraRuleController : SydeRo
    {
        private readonly INotificationMetadataProcessor _notificationMetadataProcessor;
        /// <summary>
        /// Holds the per-tenant engine entries that add, update and delete keep matched to stored
        /// rows, each keyed by the rule Id string.
        /// </summary>
        private readonly IRuleMetadataManager _ruleMetadataManager;

        /// <summary>
        /// Everything but the two notification services is handed to the base class, which supplies
        /// GetDb, GetAdminSession and the validation and paging helpers used below.
        /// </summary>
        public LiveCameraRuleController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, INotificationMetadataProcessor notificationMetadataProcessor, IRuleMetadataManager ruleMetadataManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _ruleMetadataManager = ruleMetadataManager;
            _notificationMetadataProcessor = notificationMetadataProcessor;
        }

        /// <summary>
        /// Query LiveCameraRule(s) based on the conditions provided
        /// </summary>
        [HttpGet("/api/LiveCameraRules")]
        [HttpGet("/api/Partitions/{PartitionId}/LiveCameraRules")]
        public async Task<ActionResult<GenericPagedResponse<LiveCameraRule>>> QueryLiveCameraRules([FromQuery] QueryLiveCameraRules request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var query = db.LiveCameraRules.OptionalFilter(request.Filter);

            if (request.PartitionId != null)
            {
                // A partition that is missing, soft-deleted or hidden from the session gives a
                // validation error, not an empty page.
                var partition = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session).FirstOrDefaultAsync(e => e.Id == request.PartitionId.Value);
                if (partition == null) return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));
                query = query.Where(e => e.PartitionId == partition.Id);
            }
            else
            {
                // The permitted partition ids are loaded first so the next filter can use them as
                // a plain list of values.
                var partitions = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session).Select(e => e.Id).ToListAsync();
                query = query.Where(e => partitions.Contains(e.PartitionId));
            }

            // GlobalOnly wins if both flags are set; with neither set, the caller sees global
            // rules plus their own, never another administrator's private rules.
            if (request.GlobalOnly)
                query = query.Where(e => e.AdministratorId == null);
            else if (request.AdminOnly)
                query = query.Where(e => e.AdministratorId == session.AdministratorId);
            else
                query = query.Where(e => e.AdministratorId == null || e.AdministratorId == session.AdministratorId);

            // Results default to ascending Id order unless the request asks for another.
            return Ok(await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, "Id")));
        }

        /// <summary>
        /// Find a specific LiveCameraRule by identifier
        /// </summary>
        [HttpGet("/api/LiveCameraRules/{Id}")]
        public async Task<ActionResult<GenericFindResponse<LiveCameraRule>>> FindLiveCameraRule([FromRoute] Guid id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The rule is reached through permitted, non-deleted partitions, so a rule in a hidden
            // partition answers NotFound exactly like a missing Id.
            var rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session).SelectMany(e => e.LiveCameraRules).FirstOrDefaultAsync(e => e.Id == id);
            if (rule == null) return NotFound(id);

            return Ok(new GenericFindResponse<LiveCameraRule>(rule));
        }

        /// <summary>
        /// Add a new LiveCameraRule
        /// </summary>
        [HttpPost("/api/LiveCameraRules")]
        public async Task<ActionResult<GenericGUIDAddResponse>> AddLiveCameraRule([FromBody] AddLiveCameraRule request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // An owned rule needs AddLiveCameraRules on the partition, a global one (no
            // AdministratorId) needs AddGlobalLiveCameraRules.
            var perm = request.AdministratorId.HasValue ? Permissions.AddLiveCameraRules : Permissions.AddGlobalLiveCameraRules;
            var partition = await db.Partitions.FilterSoftDeleted()
                .FilterPartitionByPermission(session, perm)
                .FirstOrDefaultAsync(e => e.Id == request.PartitionId);

            if (partition == null) return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));

            // Only a system administrator may create a rule owned by someone else; others may name
            // only themselves as owner.
            if (request.AdministratorId.HasValue && !session.IsSysAdmin && session.AdministratorId != request.AdministratorId.Value)
                return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound));

            // CustomerId comes from the session, not the request. Times are relabelled as UTC
            // without shifting: a StartTime of 08:00 in any kind becomes 08:00 UTC, because
            // ToUniversalTime leaves a Utc-kind value unchanged.
            var rule = new LiveCameraRule
            {
                PartitionId = request.PartitionId,
                AdministratorId = request.AdministratorId,
                CustomerId = session.CustomerId,
                DayOfWeek = request.DayOfWeek,
                StartTime = request.StartTime.HasValue ? DateTime.SpecifyKind(request.StartTime.Value, DateTimeKind.Utc).ToUniversalTime() : request.StartTime,
                EndTime = request.EndTime.HasValue ? DateTime.SpecifyKind(request.EndTime.Value, DateTimeKind.Utc).ToUniversalTime() : request.EndTime,
                NotificationTypesCSV = request.NotificationTypesCSV,
                Expression = request.Expression
            };

            // The parser depends on the rule's notification types, and parsing happens before the
            // row is added, so if Parse throws nothing is stored.
            var expressionBuilder = db.GetParser(rule.NotificationTypes);
            var builtExpression = expressionBuilder.Parse(rule.Expression);

            db.LiveCameraRules.Add(rule);
            // Saved before the engine is updated so rule.Id is known for the engine key. If
            // AddRule then throws, the row stays stored but is not in the engine.
            await db.SaveChangesAsync();

            var ruleManager = _ruleMetadataManager;
            // The engine entry copies the saved row's partition, window, day mask and types; types
            // are turned into strings in a set, so repeated types collapse to one.
            ruleManager.AddRule(session.TenantId, new PartitionedNotificationMetadataRule(session.TenantId, rule.Id.ToString(), builtExpression, "CAMERA", rule.PartitionId, rule.StartTime, rule.EndTime)
            {
                DayOfWeek = (ProtectorNet.CommonActors.DayOfWeekMultiSelection)rule.DayOfWeek,
                NotificationTypes = new HashSet<string>(rule.NotificationTypes.Select(a => a.ToString()))
            });

            return Ok(new GenericGUIDAddResponse { Id = rule.Id });
        }

        /// <summary>
        /// Update this LiveCameraRule
        /// </summary>
        [HttpPut("/api/LiveCameraRules/{Id}")]
        public async Task<ActionResult<GenericGUIDUpdateResponse>> UpdateLiveCameraRule([FromRoute] Guid id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session).SelectMany(e => e.LiveCameraRules).FirstOrDefaultAsync(e => e.Id == id);
            if (rule == null) return NotFound(id);

            // Three checks in order: another administrator's rule needs system administrator
            // rights, an owned rule needs EditLiveCameraRules, and every rule, owned or global,
            // needs EditGlobalLiveCameraRules on its partition.
            if (rule.AdministratorId.HasValue && rule.AdministratorId != session.AdministratorId && !session.IsSysAdmin)
                return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));
            if (rule.AdministratorId.HasValue && !session.HasPermission(rule.PartitionId, Permissions.EditLiveCameraRules))
                return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));
            if (!session.HasPermission(rule.PartitionId, Permissions.EditGlobalLiveCameraRules))
                return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));

            // These values are captured before binding because the binder may overwrite any
            // property named in the request.
            var originalCustomerId = rule.CustomerId;
            var originalPartitionId = rule.PartitionId;
            var originalAdministratorId = rule.AdministratorId;

            // Binding writes the requested properties straight onto the tracked entity, so the
            // checks below inspect the post-edit state.
            await ProtectorNet.ModelBinder.ModelBinder.Bind<LiveCameraRule, MainDatabaseContext>(rule, request.Properties);

            // Id and CustomerId may not be changed through the property list.
            if (rule.Id != id || rule.CustomerId != originalCustomerId)
                return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));
            // Handing the rule to a different administrator follows the same rule as creation:
            // only a system administrator, or the new owner themselves.
            if (rule.AdministratorId != originalAdministratorId && rule.AdministratorId.HasValue && !session.IsSysAdmin && session.AdministratorId != rule.AdministratorId.Value)
                return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound));
            // A moved or reassigned rule must pass the partition visibility and edit permission
            // checks again against its new partition.
            if (rule.PartitionId != originalPartitionId || rule.AdministratorId != originalAdministratorId)
            {
                var targetPartitionId = rule.PartitionId;
                var targetPartition = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session).FirstOrDefaultAsync(e => e.Id == targetPartitionId);
                if (targetPartition == null)
                    return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));
                if (rule.AdministratorId.HasValue && !session.HasPermission(rule.PartitionId, Permissions.EditLiveCameraRules))
                    return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));
                if (!session.HasPermission(rule.PartitionId, Permissions.EditGlobalLiveCameraRules))
                    return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));
            }

            // Times are relabelled as UTC only when the request supplied them, leaving untouched
            // stored values as loaded.
            if (request.Properties.Any(e => e.Name == nameof(LiveCameraRule.StartTime)) && rule.StartTime != null)
                rule.StartTime = DateTime.SpecifyKind(rule.StartTime.Value, DateTimeKind.Utc).ToUniversalTime();
            if (request.Properties.Any(e => e.Name == nameof(LiveCameraRule.EndTime)) && rule.EndTime != null)
                rule.EndTime = DateTime.SpecifyKind(rule.EndTime.Value, DateTimeKind.Utc).ToUniversalTime();

            var expressionBuilder = db.GetParser(rule.NotificationTypes);
            var builtExpression = expressionBuilder.Parse(rule.Expression);
            // The expression is parsed and the row saved before the engine is touched, so a
            // rejected expression or a failed save leaves the engine with the old rule.
            var changes = await db.SaveChangesAsync();
            var metadataRuleManager = _ruleMetadataManager;
            // The old engine entry is removed by route id and a fresh one added; the earlier check
            // guarantees id equals rule.Id.
            metadataRuleManager.RemoveRule(session.TenantId, id.ToString());
            metadataRuleManager.AddRule(session.TenantId, new PartitionedNotificationMetadataRule(session.TenantId, rule.Id.ToString(), builtExpression, "CAMERA", rule.PartitionId, rule.StartTime, rule.EndTime)
            {
                DayOfWeek = (ProtectorNet.CommonActors.DayOfWeekMultiSelection)rule.DayOfWeek,
                NotificationTypes = new HashSet<string>(rule.NotificationTypes.Select(a => a.ToString()))
            });

            // Changes is the count of entity entries SaveChangesAsync reported as written.
            return Ok(new GenericGUIDUpdateResponse
            {
                Changes = changes,
                Id = rule.Id
            });
        }

        /// <summary>
        /// Delete this LiveCameraRule
        /// </summary>
        [HttpDelete("/api/LiveCameraRules/{Id}")]
        public async Task<ActionResult<GenericGUIDDeleteResponse>> DeleteLiveCameraRule([FromRoute] Guid id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session).SelectMany(e => e.LiveCameraRules).FirstOrDefaultAsync(e => e.Id == id);
            // Unlike Find and Update, a rule not visible here is reported as a RecordNotFound
            // validation error rather than NotFound.
            if (rule == null) return await ReturnValidationError(id, new ValidationResult(Validation.RecordNotFound));

            // Deleting uses the same three permission checks as updating.
            if (rule.AdministratorId.HasValue && rule.AdministratorId != session.AdministratorId && !session.IsSysAdmin)
                return await ReturnValidationError(id, new ValidationResult(Validation.RequestDenied));
            if (rule.AdministratorId.HasValue && !session.HasPermission(rule.PartitionId, Permissions.EditLiveCameraRules))
                return await ReturnValidationError(id, new ValidationResult(Validation.RequestDenied));
            if (!session.HasPermission(rule.PartitionId, Permissions.EditGlobalLiveCameraRules))
                return await ReturnValidationError(id, new ValidationResult(Validation.RequestDenied));

            var metadataManager = _ruleMetadataManager;
            // The engine entry is dropped before the row; if the save then fails, the row remains
            // while the engine no longer holds its rule.
            metadataManager.RemoveRule(session.TenantId, rule.Id.ToString());

            db.LiveCameraRules.Remove(rule);
            await db.SaveChangesAsync();

            return Ok(new GenericGUIDDeleteResponse { Id = rule.Id });
        }
    }
}

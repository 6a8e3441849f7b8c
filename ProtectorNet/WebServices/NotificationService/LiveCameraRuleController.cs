/*
 * Serves create, read, update, delete and query endpoints for live camera rules, keeping each
 * rule's database row and its in-memory CameraMetadataRule entry for the tenant in step. Every
 * action opens a database context and the admin session, then reaches rules through partitions
 * that FilterPartitionByPermission allows, so a rule in any other partition is reported as not
 * found. Add and update parse the rule's Expression with a parser built from its notification
 * types, turn each flag set in Type into an action subquery, and register a CameraMetadataRule
 * carrying the rule's settings as string options. Update replaces the registered entry by removing
 * its id and adding it again, and delete removes the entry and then the row. A rule with an
 * AdministratorId is tied to that administrator and may only use live camera actions.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Notifications.Sinks.Camera;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.NotificationService
{

    /// <summary>
    /// Requests are accepted when authenticated by any one of the three listed schemes.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class LiveCameraRuleController : SydeRo
    {
        private readonly INotificationMetadataProcessor _notificationMetadataProcessor;
        /// <summary>
        /// Holds the camera metadata rules that are kept in memory per tenant and keyed by the rule
        /// id as a string. Add, update and delete each mirror their change here.
        /// </summary>
        private readonly IRuleMetadataManager _ruleMetadataManager;

        public LiveCameraRuleController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ACE.Server.ILinkingManager linkingManager, INotificationMetadataProcessor notificationMetadataProcessor, IRuleMetadataManager ruleMetadataManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            // These are kept for the actions. The other dependencies go to the base class.
            _ruleMetadataManager = ruleMetadataManager;
            _notificationMetadataProcessor = notificationMetadataProcessor;
        }



        /// <summary>
        /// Searches for a live camera rule of specified ID.
        /// This action will search within partitions that the authenticated administrator has permission to view.
        /// </summary>
        /// <param name="id">ID of the LiveCameraRule to search for</param>
        /// <response code="200">Matching LiveCameraRule if found.</response>
        /// <response code="404">Admin killed session or permissions changed, LiveCameraRule doesnt exist.</response>
        /// <response code="401">There is no active session, missing apikey.</response>
        /// <response code="400">Validation failed.</response>
        /// <response code="500">Server returned internal error.</response>
        [HttpGet("/api/LiveCameraRules/{id}")]
        public async Task<ActionResult<GenericFindResponse<LiveCameraRule>>> FindLiveCameraRule([FromRoute] Guid id)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // The lookup only covers partitions where the caller holds View_Notification_Settings.
            // A rule in any other partition gets the same 404 as a missing id.
            var rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.View_Notification_Settings).SelectMany(e => e.LiveCameraRules)
                .FirstOrDefaultAsync(e => e.Id == id);

            if (rule == null) return new NotFoundObjectResult(id);

            return new OkObjectResult(new GenericFindResponse<LiveCameraRule>(rule));
        }

        /// <summary>
        /// Adds new live camera rule to contain camera actions with given metadata for admin.
        /// 
        /// Example call:
        /// {
        ///     "administratorID" : 1,
        ///     "Type" : "CameraBookmark",
        ///     "StartTime" : null,
        ///     "EndTime" : null,
        ///     "DayOfWeek" : "MondayToSunday",
        ///     "Offset" : 0,
        ///     "Color" : "None",
        ///     "Icon" : "None",
        ///     "UseSecondaryProfile" : false,
        ///     "NotificationTypesCSV" : "",
        ///     "Expression" : "uuid != \"null\" and signalType = \"Events\" and eventType = \"PhysicalSecurity.Callout.Medical\""
        /// }
        /// 
        /// Example call with payload:
        /// {
        ///     "administratorID" : 1,
        ///     "Type" : "CameraClip",
        ///     "StartTime" : null,
        ///     "EndTime" : null,
        ///     "DayOfWeek" : "MondayToTuesday",
        ///     "Offset" : 0,
        ///     "Color" : "None",
        ///     "Icon" : "None",
        ///     "UseSecondaryProfile" : false,
        ///     "NotificationTypesCSV" : "",
        ///     "Expression" : "uuid != \"null\" and signalType = \"Events\" and eventType = \"PhysicalSecurity.Callout.Medical\""
        /// }
        /// 
        /// </summary>
        /// <param name="request">Parameters of request.</param>                                                          
        /// <response code="200">Adding successful.</response>
        /// <response code="401">There is no active session, missing apikey.</response>
        /// <response code="400">Validation failed.</response>
        /// <response code="500">Server returned internal error.</response>
        [HttpPost("/api/LiveCameraRules")]
        public async Task<ActionResult<GenericGUIDAddResponse>> AddLiveCameraRule([FromBody] AddLiveCameraRule request)
        {
            using var db = await GetDb();

            HCCustomSession session = await GetAdminSession();

            // An admin-owned rule needs Manage_Admin_Live_Camera_Rules on the target partition. A
            // global rule, with a null AdministratorId, needs Manage_Global_Live_Camera_Rules. A
            // partition without that right is reported as not found.
            Permissions queryPermission = request.AdministratorId != null ? Permissions.Manage_Admin_Live_Camera_Rules : Permissions.Manage_Global_Live_Camera_Rules;
            var partition = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, queryPermission)
                                .FirstOrDefaultAsync(e => e.Id == request.PartitionId);

            if (partition == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));
            }

            // A caller who is not a system admin may only create admin-owned rules for their own
            // AdministratorId. Any other id is answered as AdminNotFound.
            if (request.AdministratorId != null && !session.IsSysAdmin && session.AdministratorId != request.AdministratorId)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound));
            }

            // Admin-owned rules may not carry the ShowOnTimeline, TriggerRecording or Snapshot
            // flags. Other flags in Type are allowed.
            if (request.AdministratorId != null
                && (request.Type.HasFlag(CameraRuleFlag.ShowOnTimeline)
                    || request.Type.HasFlag(CameraRuleFlag.TriggerRecording)
                    || request.Type.HasFlag(CameraRuleFlag.Snapshot)))
            {
                return await ReturnValidationError(request, new ValidationResult("Admin type live camera rules can only be configured as Live Camera rules."));
            }

            // Times are marked UTC without shifting their clock value, because SpecifyKind to Utc
            // followed by ToUniversalTime returns the same ticks. Offset is stored as its absolute
            // value, so -5 becomes 5.
            var newRule = new LiveCameraRule()
            {
                PartitionId = request.PartitionId,
                AdministratorId = request.AdministratorId,
                CustomerId = session.CustomerId,
                DayOfWeek = request.DayOfWeek,
                StartTime = request.StartTime == null ? request.StartTime : DateTime.SpecifyKind(request.StartTime.Value, DateTimeKind.Utc).ToUniversalTime(),
                EndTime = request.EndTime == null ? request.EndTime : DateTime.SpecifyKind(request.EndTime.Value, DateTimeKind.Utc).ToUniversalTime(),
                NotificationTypesCSV = request.NotificationTypesCSV,
                Expression = request.Expression,
                Type = request.Type,
                Offset = Math.Abs(request.Offset),
                PreBuffer = request.PreBuffer,
                PostBuffer = request.PostBuffer,
                Color = request.Color,
                Icon = request.Icon,
                UseSecondaryProfile = request.UseSecondaryProfile,
                RetentionPeriod = request.RetentionPeriod,
                AllowedDrift = request.AllowedDrift,
                AnalyticsEngineId = request.AnalyticsEngineId
            };

            // The parser is built from the rule's notification types, and the expression is parsed
            // before the rule is added or saved. The parsed subquery is reused below for the
            // metadata rule.
            var expressionParser = ExpressionHelper.GetParser(db, newRule.NotificationTypes);
            var expressionSubquery = expressionParser.Parse(newRule.Expression);

            db.LiveCameraRules.Add(newRule);

            await db.SaveChangesAsync();
            // Each CameraRuleFlag value set in Type adds the Metadata string from its
            // CameraNotificationAttribute. Enum.GetValues yields them in ascending value order.
            // ShowOnTimeline also appends the rule Id in "N" format (32 hex digits, no hyphens),
            // so this list is built from newRule after it has been added and saved.
            List<string> actionSubqueries = new List<string>();
            foreach (CameraRuleFlag flag in Enum.GetValues(typeof(CameraRuleFlag)))
            {
                if (newRule.Type.HasFlag(flag))
                {
                    if (flag == CameraRuleFlag.ShowOnTimeline)
                        actionSubqueries.Add(AttributeHelper.GetAttribute<CameraNotificationAttribute>(flag).Metadata + newRule.Id.ToString("N"));
                    else
                        actionSubqueries.Add(AttributeHelper.GetAttribute<CameraNotificationAttribute>(flag).Metadata);
                }
            }

            var ruleMetadataManager = _ruleMetadataManager;

            // The in-memory entry takes the rule's id as a string, its partition, its UTC time
            // window and its day-of-week selection. The action subqueries are joined with single
            // spaces.
            ruleMetadataManager.AddRule(session.TenantId, new CameraMetadataRule(session.TenantId, newRule.Id.ToString(), expressionSubquery, string.Join(' ', actionSubqueries), newRule.PartitionId, newRule.StartTime, newRule.EndTime)
            {
                DayOfWeek = (DayOfWeekMultiSelection)newRule.DayOfWeek,
                NotificationTypes = new HashSet<string>(newRule.NotificationTypes.Select(e => e.ToString())),
                AllowedDrift = newRule.AllowedDrift,
                Options = new Dictionary<string, string>
                {
                    { "Offset", newRule.Offset.ToString() },
                    { "PreBuffer", newRule.PreBuffer.ToString() },
                    { "PostBuffer", newRule.PostBuffer.ToString() },
                    { "Color", newRule.Color },
                    { "Icon", newRule.Icon },
                    { "UseSecondaryStream", newRule.UseSecondaryProfile.ToString() },
                    { "RetentionPeriod", newRule.RetentionPeriod?.ToString() ?? "0" },
                    { "AllowedDrift", newRule.AllowedDrift?.ToString() ?? "0" },
                    { "AnalyticsEngineId", newRule.AnalyticsEngineId?.ToString() ?? "0" }
                }
            });

            return new OkObjectResult(new GenericGUIDAddResponse()
            {
                Id = newRule.Id
            });
        }

        /// <summary>
        /// Updates LiveCameraRule with new values sent within properties.
        /// </summary>
        /// <param name="id">ID of the rule to be updated</param>
        /// <param name="request">Parameters of the patch request</param>
        /// <response code="200">Updated values to existing LiveCameraRule.</response>
        /// <response code="404">Admin killed session or permissions changed, LiveCameraRule doesnt exist.</response>
        /// <response code="401">There is no active session, missing apikey.</response>
        /// <response code="400">Validation failed.</response>
        /// <response code="500">Server returned internal error.</response>
        /// <remarks>
        /// Example call:
        /// {
        ///     "administratorID" : 1,
        ///     "StartTime" : null,
        ///     "EndTime" : null,
        ///     "DayOfWeek" : "MondayToSunday",
        ///     "Offset" : 0,
        ///     "Color" : "None",
        ///     "Icon" : "None",
        ///     "UseSecondaryProfile" : false,
        ///     "NotificationTypesCSV" : "",
        ///     "Expression" : "uuid != \"null\" and signalType = \"Events\" and eventType = \"PhysicalSecurity.Callout.Medical\" and serialNumber = \"123123\""
        /// }
        /// </remarks>
        [HttpPut("/api/LiveCameraRules/{id}")]
        public async Task<ActionResult<GenericGUIDUpdateResponse>> UpdateLiveCameraRule([FromRoute] Guid id, [FromBody] GenericUpdateRequest request)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // The rule is found through partitions visible under View_Notification_Settings. The
            // edit rights are checked separately below against the rule's stored PartitionId.
            var rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.View_Notification_Settings).SelectMany(e => e.LiveCameraRules)
                .FirstOrDefaultAsync(e => e.Id == id);

            if (rule == null) return new NotFoundObjectResult(id);

            // An admin-owned rule may only be changed by its owner or a system admin.
            if (rule.AdministratorId != null && rule.AdministratorId != session.AdministratorId && !session.IsSysAdmin)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));
            }

            // An admin-owned rule also needs Manage_Admin_Live_Camera_Rules on its partition.
            if (rule.AdministratorId != null && !session.HasPermission(rule.PartitionId, Permissions.Manage_Admin_Live_Camera_Rules))
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));
            }

            // Every edit, global or admin-owned, needs Manage_Global_Live_Camera_Rules on the
            // rule's partition.
            if (!session.HasPermission(rule.PartitionId, Permissions.Manage_Global_Live_Camera_Rules))
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));
            }

            // For a rule that is already admin-owned, a patched Type is checked before binding.
            // Its property name is matched case-insensitively and its raw value is parsed as a
            // CameraRuleFlag. If the value does not parse, this check is skipped and binding
            // handles it.
            if (rule.AdministratorId != null && request.Properties.Any(e => e.Name.ToLower() == nameof(global::ProtectorNet.Db.LiveCameraRule.Type).ToLower()))
            {
                var typePatch = request.Properties.FirstOrDefault(e => e.Name.ToLower() == nameof(global::ProtectorNet.Db.LiveCameraRule.Type).ToLower());
                if (Enum.TryParse(typeof(ProtectorNet.Notifications.Abstract.CameraRuleFlag), typePatch!.Value.ToString(), out object? admFlagObj))
                {
                    ProtectorNet.Notifications.Abstract.CameraRuleFlag admFlag = (ProtectorNet.Notifications.Abstract.CameraRuleFlag)admFlagObj!;
                    if ((admFlag.HasFlag(ProtectorNet.Notifications.Abstract.CameraRuleFlag.ShowOnTimeline))
                        || (admFlag.HasFlag(ProtectorNet.Notifications.Abstract.CameraRuleFlag.TriggerRecording))
                        || admFlag.HasFlag(ProtectorNet.Notifications.Abstract.CameraRuleFlag.Snapshot))
                    {
                        return await ReturnValidationError(request, new ValidationResult("Admin type live camera rules can only be configured as Live Camera rules."));
                    }
                }
            }

            // The binder writes the properties sent in the request onto the tracked rule. The
            // steps below therefore work on the merged values.
            await ModelBinder.ModelBinder.Bind<LiveCameraRule, MainDatabaseContext>(rule, request.Properties, null);

            // StartTime and EndTime are re-marked as UTC only when they were patched and are not
            // null, and Offset is made non-negative only when it was patched. Values that were not
            // sent stay as stored.
            if (request.Properties.Any(e => e.Name == nameof(rule.StartTime)) && rule.StartTime != null) rule.StartTime = DateTime.SpecifyKind(rule.StartTime.Value, DateTimeKind.Utc).ToUniversalTime();
            if (request.Properties.Any(e => e.Name == nameof(rule.EndTime)) && rule.EndTime != null) rule.EndTime = DateTime.SpecifyKind(rule.EndTime.Value, DateTimeKind.Utc).ToUniversalTime();
            if (request.Properties.Any(e => e.Name == nameof(rule.Offset))) rule.Offset = Math.Abs(rule.Offset);

            // The parser and action subqueries are built from the bound rule, so a patched Type,
            // Expression or NotificationTypes takes effect. ShowOnTimeline again appends the rule
            // Id in "N" format.
            var expressionParser = ExpressionHelper.GetParser(db, rule.NotificationTypes);
            var ruleMetadataManager = _ruleMetadataManager;
            List<string> actionSubqueries = new List<string>();
            foreach (CameraRuleFlag flag in Enum.GetValues(typeof(CameraRuleFlag)))
            {
                if (rule.Type.HasFlag(flag))
                {
                    if (flag == CameraRuleFlag.ShowOnTimeline)
                        actionSubqueries.Add(AttributeHelper.GetAttribute<CameraNotificationAttribute>(flag).Metadata + rule.Id.ToString("N"));
                    else
                        actionSubqueries.Add(AttributeHelper.GetAttribute<CameraNotificationAttribute>(flag).Metadata);
                }
            }
            var expressionSubquery = expressionParser.Parse(rule.Expression);
            // The entry in memory is replaced only after the save. It is removed by the route id
            // and re-added under rule.Id, with the same options layout used by AddLiveCameraRule.
            var changes = await db.SaveChangesAsync();
            ruleMetadataManager.RemoveRule(session.TenantId, id.ToString());
            ruleMetadataManager.AddRule(session.TenantId, new CameraMetadataRule(session.TenantId, rule.Id.ToString(), expressionSubquery, string.Join(' ', actionSubqueries), rule.PartitionId, rule.StartTime, rule.EndTime)
            {
                DayOfWeek = (DayOfWeekMultiSelection)rule.DayOfWeek,
                NotificationTypes = new HashSet<string>(rule.NotificationTypes.Select(e => e.ToString())),
                AllowedDrift = rule.AllowedDrift,
                Options = new Dictionary<string, string>
                {
                    { "Offset", rule.Offset.ToString() },
                    { "PreBuffer", rule.PreBuffer.ToString() },
                    { "PostBuffer", rule.PostBuffer.ToString() },
                    { "Color", rule.Color },
                    { "Icon", rule.Icon },
                    { "UseSecondaryStream", rule.UseSecondaryProfile.ToString() },
                    { "RetentionPeriod", rule.RetentionPeriod?.ToString() ?? "0" },
                    { "AllowedDrift", rule.AllowedDrift?.ToString() ?? "0" },
                    { "AnalyticsEngineId", rule.AnalyticsEngineId?.ToString() ?? "0" }
                }
            });
            var updateResponse = new GenericGUIDUpdateResponse()
            {
                Changes = changes
            };
            // Changes is the row count returned by SaveChangesAsync.
            updateResponse.Id = rule.Id;


            return new OkObjectResult(updateResponse);
        }

        /// <summary>
        /// Deletes live camera rule of specified id.
        /// </summary>
        /// <param name="id">ID of the object to delete.</param>
        /// <response code="200">Deletion successful.</response>
        /// <response code="401">There is no active session, missing apikey.</response>
        /// <response code="400">Validation failed.</response>
        /// <response code="500">Server returned internal error.</response>
        [HttpDelete("/api/LiveCameraRules/{id}")]
        public async Task<ActionResult<GenericGUIDDeleteResponse>> DeleteLiveCameraRule([FromRoute] Guid id)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // Delete applies the same lookup and the same three permission checks as update.
            var rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.View_Notification_Settings).SelectMany(e => e.LiveCameraRules)
                .FirstOrDefaultAsync(e => e.Id == id);

            if (rule == null)
            {
                return await ReturnValidationError(id, new ValidationResult(Validation.RecordNotFound));
            }

            if (rule.AdministratorId != null && rule.AdministratorId != session.AdministratorId && !session.IsSysAdmin)
            {
                return await ReturnValidationError(id, new ValidationResult(Validation.RequestDenied));
            }

            if (rule.AdministratorId != null && !session.HasPermission(rule.PartitionId, Permissions.Manage_Admin_Live_Camera_Rules))
            {
                return await ReturnValidationError(id, new ValidationResult(Validation.RequestDenied));
            }

            if (!session.HasPermission(rule.PartitionId, Permissions.Manage_Global_Live_Camera_Rules))
            {
                return await ReturnValidationError(id, new ValidationResult(Validation.RequestDenied));
            }

            // The entry in memory is removed before the row is removed and saved. The row is
            // deleted outright rather than marked deleted.
            var metadataManager = _ruleMetadataManager;
            metadataManager.RemoveRule(session.TenantId, rule.Id.ToString());

            db.LiveCameraRules.Remove(rule);

            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericGUIDDeleteResponse()
            {
                Id = rule.Id
            });
        }

        /// <summary>
        /// Query LiveCameraRules.
        /// This action will search within partitions that the authenticated administrator has permission to view.
        /// </summary>
        /// <param name="request">Custom query definition.</param>
        /// <response code="200">Query successful.</response>
        /// <response code="401">There is no active session, missing apikey.</response>
        /// <response code="400">Validation failed.</response>
        /// <response code="500">Server returned internal error.</response>
        [HttpGet("/api/LiveCameraRules")]
        [HttpGet("/api/Partitions/{PartitionId}/LiveCameraRules")]
        public async Task<ActionResult<GenericPagedResponse<LiveCameraRule>>> QueryLiveCameraRules([FromRoute] int? partitionId = null, [FromQuery] QueryLiveCameraRules request = null!)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();
            // A PartitionId in the route takes precedence over one given in the query string.
            partitionId = partitionId ?? request.PartitionId;

            var query = db.LiveCameraRules.OptionalFilter(request.Filter);

            if (partitionId != null)
            {
                // A named partition that the caller cannot view under View_Notification_Settings
                // is reported as PartitionNotFound.
                var partition = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.View_Notification_Settings)
                               .FirstOrDefaultAsync(e => e.Id == partitionId.Value);

                if (partition == null)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));
                }

                query = query.Where(e => e.PartitionId == partition.Id);
            }
            else
            {
                // With no partition named, rules from all viewable partitions are included. The id
                // list is loaded first so that Contains can run inside the rule query.
                var partitions = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.View_Notification_Settings).Select(e => e.Id).ToListAsync();
                query = query.Where(e => partitions.Contains(e.PartitionId));
            }

            // GlobalOnly wins over AdminOnly. With neither set, the page holds global rules plus
            // the caller's own admin-owned rules, and other administrators' rules are never
            // listed.
            if (request.GlobalOnly)
            {
                query = query.Where(e => e.AdministratorId == null);
            }
            else if (request.AdminOnly)
            {
                query = query.Where(e => e.AdministratorId == session.AdministratorId);
            }
            else
            {
                query = query.Where(e => e.AdministratorId == null || e.AdministratorId == session.AdministratorId);
            }
            


            // Results are sorted by Id ascending unless the request asks for another sort.
            return new OkObjectResult(await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.ASC, "Id")));
        }
    }
}

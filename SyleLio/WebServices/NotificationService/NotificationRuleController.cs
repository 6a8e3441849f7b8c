/*
 * Serves an authenticated HTTP API for notification rules stored per partition in the tenant
 * database. It can list, find, add, update, delete and reorder rules, and it also offers lookups
 * for actor names, available sinks and realtime contexts. The single-rule endpoints first narrow
 * the tenant's partitions by the session's permissions, then pass the loaded rule through
 * ValidateAdminPermission before acting on it. Adds, updates and deletes keep two copies in step:
 * the NotificationRule row saved through the database context, and a PartitionedNotificationRule
 * held by the rule manager under the session's tenant, built from the expression that
 * ExpressionHelper parses. A rule with an OwnerId belongs to one administrator, while a rule with
 * an empty OwnerId is shared within its partition.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using Newtonsoft.Json;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.TaskManager;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using static ProtectorNet.CommonActors.Constants;

namespace ProtectorNet.WebServices.NotificationService
{
    /// <summary>
    /// Requests must authenticate through either the Cookies scheme or the apikey scheme before any
    /// action here runs.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class NotificationRuleController : SydeRo
    {
        /// <summary>
        /// Holds the live rule set for each tenant, keyed by the rule id as a string; every write
        /// below removes or adds entries here so it matches the saved rows.
        /// </summary>
        private readonly IRuleManager _ruleManager;
        /// <summary>
        /// The keys of SinkFactories are the only destination sink names that a rule may be saved
        /// with, and they are also the list that FindAvailableSinks returns.
        /// </summary>
        private readonly ISinkManager _sinkManager;
        /// <summary>
        /// Feature flags checked here decide whether the email and webpush sinks are offered to the
        /// caller.
        /// </summary>
        private readonly IFeatureManager _featureManager;


        /// <summary>
        /// Only the sink manager, rule manager and feature manager are kept by this class; the
        /// other services go to the base constructor.
        /// </summary>
        public NotificationRuleController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, ISinkManager sinkManager, IRuleManager ruleManager, IFeatureManager featureManager,
            IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _ruleManager = ruleManager;
            _sinkManager = sinkManager;
            _featureManager = featureManager;
        }

        // GET: api/NotificationRules/Lookup/<lookup-type>/<id>
        [HttpGet("/api/NotificationRules/Lookup/{Type}/{Id}")]
        public async Task<ActionResult<LookupNotificationActorResponse>> FindActorName([FromRoute] int id, [FromRoute] string type)
        {
            // The tenant database and the admin session are fetched once and are then used by
            // whichever branch the type selects.
            var db = await GetDb();
            var session = await GetAdminSession();

            // The type is matched case-insensitively, so "Door" and "DOOR" both reach the door
            // branch; any type not listed falls through to the validation error at the end.
            switch (type.ToLower())
            {
                case "output":
                    // Outputs are reached through partition, site and panel, with soft-deleted
                    // rows skipped at each of those levels, and only partitions where the session
                    // holds SchedulingWrite are searched.
                    var output = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.SchedulingWrite)
                        .SelectMany(e => e.Sites.FilterSoftDeleted()).SelectMany(e => e.Panels.FilterSoftDeleted()).SelectMany(e => e.RelayConfigurationItems)
                        .FirstOrDefaultAsync(e => e.Id == id);

                    // An id that is unknown, or that lies outside the permitted partitions, still
                    // returns 200 with a response that carries only the id and no name; every
                    // branch below follows the same pattern.
                    if (output == null)
                    {
                        return new OkObjectResult(new LookupNotificationActorResponse(id));
                    }

                    return new OkObjectResult(new LookupNotificationActorResponse(output.Id, output.Name));
                case "input":
                    // Inputs take the same path as outputs and need the same SchedulingWrite
                    // permission, but they read the panel's input items instead of its relay
                    // items.
                    var input = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.SchedulingWrite)
                        .SelectMany(e => e.Sites.FilterSoftDeleted()).SelectMany(e => e.Panels.FilterSoftDeleted()).SelectMany(e => e.InputConfigurationItems)
                        .FirstOrDefaultAsync(e => e.Id == id);

                    if (input == null)
                    {
                        return new OkObjectResult(new LookupNotificationActorResponse(id));
                    }

                    return new OkObjectResult(new LookupNotificationActorResponse(input.Id, input.Name));
                case "area":
                    // Areas hang off sites directly, not off panels, and the lookup needs
                    // AreasRead on the partition.
                    var area = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.AreasRead)
                        .SelectMany(e => e.Sites.FilterSoftDeleted()).SelectMany(e => e.Areas.FilterSoftDeleted()).FirstOrDefaultAsync(e => e.Id == id);

                    if (area == null)
                    {
                        return new OkObjectResult(new LookupNotificationActorResponse(id));
                    }

                    return new OkObjectResult(new LookupNotificationActorResponse(area.Id, area.Name));
                case "door":
                    // Doors are found through panels in partitions where the session holds
                    // DoorsRead; the door rows themselves are not passed through a soft-delete
                    // filter.
                    var door = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.DoorsRead)
                        .SelectMany(e => e.Sites.FilterSoftDeleted()).SelectMany(e => e.Panels.FilterSoftDeleted()).SelectMany(e => e.Doors)
                        .FirstOrDefaultAsync(e => e.Id == id);

                    if (door == null)
                    {
                        return new OkObjectResult(new LookupNotificationActorResponse(id));
                    }

                    return new OkObjectResult(new LookupNotificationActorResponse(door.Id, door.Name));
                case "panel":
                    // A panel lookup needs PanelsRead and stops at the panel level.
                    var panel = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.PanelsRead)
                        .SelectMany(e => e.Sites.FilterSoftDeleted()).SelectMany(e => e.Panels.FilterSoftDeleted()).FirstOrDefaultAsync(e => e.Id == id);

                    if (panel == null)
                    {
                        return new OkObjectResult(new LookupNotificationActorResponse(id));
                    }

                    return new OkObjectResult(new LookupNotificationActorResponse(panel.Id, panel.Name));
                case "reader":
                    // Readers also need PanelsRead, and they are soft-delete filtered at the
                    // reader level as well as at site and panel.
                    var reader = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.PanelsRead)
                        .SelectMany(e => e.Sites.FilterSoftDeleted()).SelectMany(e => e.Panels.FilterSoftDeleted()).SelectMany(e => e.Readers.FilterSoftDeleted()).FirstOrDefaultAsync(e => e.Id == id);

                    if (reader == null)
                    {
                        return new OkObjectResult(new LookupNotificationActorResponse(id));
                    }

                    return new OkObjectResult(new LookupNotificationActorResponse(reader.Id, reader.Name));
                case "elevator":
                    // Only panels of the ElevatorPanel type have elevators, so the panels are
                    // narrowed to that type and cast before the elevators are read; a panel of any
                    // other type is skipped.
                    var elevator = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.ElevatorRead)
                        .SelectMany(e => e.Sites.FilterSoftDeleted()).SelectMany(e => e.Panels.FilterSoftDeleted()).Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a).SelectMany(a => a.Elevators)
                        .FirstOrDefaultAsync(e => e.Id == id);

                    if (elevator == null)
                    {
                        return new OkObjectResult(new LookupNotificationActorResponse(id));
                    }

                    return new OkObjectResult(new LookupNotificationActorResponse(elevator.Id, elevator.Name));
                case "floor":
                    // Floors need ElevatorConfigurationWrite, a write permission, and they are
                    // reached through non-deleted elevators on ElevatorPanel panels.
                    var floor = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.ElevatorConfigurationWrite)
                        .SelectMany(e => e.Sites.FilterSoftDeleted()).SelectMany(e => e.Panels.FilterSoftDeleted()).Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a).SelectMany(a => a.Elevators.FilterSoftDeleted()).SelectMany(a => a.Floors)
                        .FirstOrDefaultAsync(e => e.Id == id);

                    if (floor == null)
                    {
                        return new OkObjectResult(new LookupNotificationActorResponse(id));
                    }

                    return new OkObjectResult(new LookupNotificationActorResponse(floor.Id, floor.Name));
                case "camera":
                    // Unlike most branches, this one applies no soft-delete filter to partitions.
                    var camera = await db.Partitions.FilterPartitionByPermission(session, Permissions.Gen1CamerasRead)
                        .SelectMany(e => e.CameraIntegrators).FilterSoftDeleted().SelectMany(a => a.Cameras).FilterSoftDeleted()
                        .FirstOrDefaultAsync(e => e.Id == id);

                    if (camera == null)
                    {
                        return new OkObjectResult(new LookupNotificationActorResponse(id));
                    }

                    return new OkObjectResult(new LookupNotificationActorResponse(camera.Id, camera.Name));
                case "user":
                    // Users are found through the partition's user links, which map to the user
                    // record, and the search is limited to partitions where the session holds
                    // UsersRead.
                    var user = await db.Partitions.FilterPartitionByPermission(session, Permissions.UsersRead)
                        .SelectMany(e => e.Users).Select(a => a.User)
                        .FirstOrDefaultAsync(e => e.Id == id);

                    if (user == null)
                    {
                        return new OkObjectResult(new LookupNotificationActorResponse(id));
                    }

                    // The name is built as first name, a space, then last name; for example "Ann"
                    // and "Lee" give "Ann Lee".
                    return new OkObjectResult(new LookupNotificationActorResponse(user.Id, $"{user.FirstName} {user.LastName}"));
                case "card":
                    // Cards are reached through the non-deleted user links of permitted
                    // partitions, and the card's DisplayName is returned rather than a Name.
                    var card = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.UsersRead)
                        .SelectMany(e => e.Users.FilterSoftDeleted()).Select(a => a.User).SelectMany(e => e.Cards)
                        .FirstOrDefaultAsync(e => e.Id == id);

                    if (card == null)
                    {
                        return new OkObjectResult(new LookupNotificationActorResponse(id));
                    }

                    return new OkObjectResult(new LookupNotificationActorResponse(card.Id, card.DisplayName));
                case "actionplan":
                    // Action plans need ActionPlansRead and are read straight from the partition.
                    var actionPlan = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.ActionPlansRead)
                        .SelectMany(e => e.ActionPlans)
                        .FirstOrDefaultAsync(e => e.Id == id);

                    if (actionPlan == null)
                    {
                        return new OkObjectResult(new LookupNotificationActorResponse(id));
                    }

                    return new OkObjectResult(new LookupNotificationActorResponse(actionPlan.Id, actionPlan.Name));
            }

            // This is reached only when the type matched none of the cases above.
            return await ReturnValidationError(id, new ValidationResult(Validation.InvalidTypeSpecified));
        }

        [HttpGet("/api/NotificationRules/AvailableSinks")]
        public async Task<ActionResult<IPagedResultSet<string>>> FindAvailableSinks()
        {
            // The sink list starts from every registered factory key in lower case, and entries
            // are then removed for each permission or feature the caller lacks.
            var adminSession = await GetAdminSession();
            var sinks = _sinkManager.SinkFactories.Keys.ToList().Select(e => e.ToLower()).ToList();
            // The database sink is offered only when the session holds DatabaseRead; this check
            // takes no partition, unlike the per-partition checks made when a rule is saved.
            if (!adminSession.HasPermission(Permissions.DatabaseRead))
            {
                sinks.Remove("database");
            }

            // Email is offered only while the EmailNotifications vendor feature flag is enabled.
            if (!await _featureManager.IsEnabledAsync(VendorFeatureFlags.EmailNotifications.ToString()))
            {
                sinks.Remove("email");
            }

            // Webpush is offered only while the WebPush vendor feature flag is enabled.
            if (!await _featureManager.IsEnabledAsync(VendorFeatureFlags.WebPush.ToString()))
            {
                sinks.Remove("webpush");
            }

            // TotalRecords counts the sinks left after the permission and feature removals.
            return new OkObjectResult(new GenericPagedResponse<string>
            {
                Results = sinks,
                TotalRecords = sinks.Count
            });
        }

        [HttpGet("/api/NotificationRules/Contexts/Realtime")]
        public async Task<ActionResult<GetRealtimeContextsResponse>> GetRealtimeContexts(
            [FromQuery] GetRealtimeContexts request)
        {
            // The contexts come from the rule manager's in-memory rules rather than from a
            // database query.
            var db = await GetDb();
            var session = await GetAdminSession();
            // Rules are kept only when their partition is one of the session's partitions; Cast
            // requires every rule the manager returns to be a PartitionedNotificationRule.
            var partitions = await session.GetPartitions();

            var query = (await _ruleManager.GetRules(session.TenantId)).Cast<PartitionedNotificationRule>()
                .Where(e => partitions.Contains(e.PartitionId));

            // An optional PartitionId in the query narrows the result to a single partition.
            if (request.PartitionId.HasValue)
            {
                query = query.Where(e => e.PartitionId == request.PartitionId.Value);
            }

            return new OkObjectResult(new GetRealtimeContextsResponse
            {
                // Find the distinct contexts from the rules
                Results = query
                    // Only shared rules with a context or rules that are specifically for the admin
                    .Where(e => (!string.IsNullOrEmpty(e.Context) && string.IsNullOrEmpty(e.OwnerId)) || e.OwnerId == session.AdministratorId.ToString())
                    // Convert to the context string
                    .Select(e => e.Context)
                    // Destinct the list
                    .Distinct()
                    // Remove any null or empty strings
                    .Where(e => !string.IsNullOrEmpty(e))
            });
        }

        // GET: api/NotificationRules
        // GET: api/NotificationRules/ByDestination/{DestinationSinkId}
        // GET: api/Partitions/{PartitionId}/NotificationRules
        // GET: api/Partitions/{PartitionId}/NotificationRules/ByDestination/{DestinationSinkId}
        [HttpGet("/api/NotificationRules")]
        [HttpGet("/api/Partitions/{PartitionId}/NotificationRules")]
        [HttpGet("/api/NotificationRules/ByDestination/{DestinationSinkId}")]
        [HttpGet("/api/Partitions/{PartitionId}/NotificationRules/ByDestination/{DestinationSinkId}")]
        public async Task<ActionResult<IPagedResultSet<NotificationRule>>> QueryNotificationRules([FromRoute] string destinationSinkId, [FromRoute] int? partitionId,
            [FromQuery] QueryNotificationRules request)
        {
            // Listing needs RulesRead on the partition; the write checks made by
            // ValidateAdminPermission are not applied here.
            var db = await GetDb();
            var session = await GetAdminSession();

            // RulesRead is a NotificationPermissions value cast to the Permissions type so that
            // the shared partition filter accepts it; OptionalFilter then applies the request's
            // filter to the rules.
            var rules = db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, (Permissions)NotificationPermissions.RulesRead)
                .SelectMany(e => e.NotificationRules).OptionalFilter(request.Filter);

            // A caller who is not a sysadmin may name only themself as the recipient; any other id
            // ends in an AdminNotFound error rather than an empty list.
            if (!string.IsNullOrEmpty(request.RecipientId))
            {
                if (!session.IsSysAdmin && request.RecipientId != session.AdministratorId.ToString())
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound));
                }

                // Shared rules, those with an empty OwnerId, are always included next to the
                // recipient's own rules.
                rules = rules.Where(e => string.IsNullOrEmpty(e.OwnerId) || e.OwnerId == request.RecipientId);
            }
            else
            {
                // With no recipient given, the caller sees the shared rules plus the rules they
                // own.
                rules = rules.Where(e => string.IsNullOrEmpty(e.OwnerId) || e.OwnerId == session.AdministratorId.ToString());
            }

            if (!string.IsNullOrEmpty(destinationSinkId))
            {
                // The sink is compared in lower case on both sides, so "Email" in the route
                // matches a stored "email".
                rules = rules.Where(e => e.DestinationSinkId.ToLower() == destinationSinkId.ToLower());
            }

            if (partitionId.HasValue)
            {
                rules = rules.Where(e => e.PartitionId == partitionId.Value);
            }

            // Three ordering definitions are passed for the paged result: sink ascending, owner
            // descending, then priority ascending.
            return new OkObjectResult(await DefaultPagedResponse(rules, request, new OrderByDefinition(OrderByDirection.Asc, nameof(NotificationRule.DestinationSinkId)),
                new OrderByDefinition(OrderByDirection.Desc, nameof(NotificationRule.OwnerId)), new OrderByDefinition(OrderByDirection.Asc, nameof(NotificationRule.Priority))));
        }

        // GET: api/NotificationRules/5
        [HttpGet("/api/NotificationRules/{Id}")]
        public async Task<ActionResult<GenericFindResponse<NotificationRule>>> FindNotificationRule([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Reading a single rule goes through the same RulesRead filter as listing, and
            // ValidateAdminPermission then also requires the matching write permission on the
            // rule's partition.
            var rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, (Permissions)NotificationPermissions.RulesRead)
                .SelectMany(e => e.NotificationRules).FirstOrDefaultAsync(e => e.Id == id);

            if (!ValidateAdminPermission(session, id, rule, out var error))
            {
                return await error;
            }

            return new OkObjectResult(new GenericFindResponse<NotificationRule>(rule));
        }

        // PUT: api/NotificationRules/5
        [HttpPut("/api/NotificationRules/{Id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateNotificationRule([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The rule is loaded as a tracked entity, so the binding below changes the very object
            // that SaveChangesAsync writes back.
            var rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, (Permissions)NotificationPermissions.RulesRead)
                .SelectMany(e => e.NotificationRules).FirstOrDefaultAsync(e => e.Id == id);

            // This first check is made against the rule as stored, before any property of the
            // request is applied.
            if (!ValidateAdminPermission(session, request, rule, out var error))
            {
                return await error;
            }

            // These values are copied before binding because Bind overwrites the rule in place,
            // and the checks below compare the old values with the new ones.
            var originalOwnerId = rule.OwnerId;
            var originalPartitionId = rule.PartitionId;
            var originalSinkId = rule.DestinationSinkId;

            await ModelBinder.ModelBinder.Bind(rule, request.Properties);

            // Moving a rule to another partition needs a non-deleted target partition where the
            // caller holds UsersWrite for an owned rule, or NotificationConfigurationWrite for a
            // shared rule.
            if (rule.PartitionId != originalPartitionId)
            {
                var permission = !string.IsNullOrEmpty(rule.OwnerId) ? Permissions.UsersWrite : Permissions.NotificationConfigurationWrite;

                var partition = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, permission).FirstOrDefaultAsync(e => e.Id == rule.PartitionId);

                if (partition == null)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));
                }
            }

            // This second check runs on the bound values, so a changed owner or partition must
            // also pass the ownership and permission rules.
            if (!ValidateAdminPermission(session, request, rule, out error))
            {
                return await error;
            }

            // The sink checks are made only when the sink, the owner or the partition changed; a
            // rule that keeps all three is not checked again.
            if (rule.DestinationSinkId != originalSinkId || rule.OwnerId != originalOwnerId || rule.PartitionId != originalPartitionId)
            {
                // A rule that has an owner may not target the database sink.
                if (!string.IsNullOrEmpty(rule.OwnerId) && rule.DestinationSinkId?.ToLower() == "database")
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.RuleRecipientDatabaseSink));
                }

                // The new sink must be a registered factory key, compared case-sensitively here,
                // and the database sink further needs DatabaseRead in the rule's current
                // partition.
                if (string.IsNullOrEmpty(rule.DestinationSinkId) || !_sinkManager.SinkFactories.Keys.Contains(rule.DestinationSinkId) ||
                    (rule.DestinationSinkId.ToLower() == "database" && !session.HasPermission(rule.PartitionId, Permissions.DatabaseRead)))
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.RuleRecipientDatabaseSink));
                }
            }

            // Only times sent in the request are adjusted. SpecifyKind marks the value as UTC and
            // ToUniversalTime then leaves it unshifted, so a bound 09:00 is stored as 09:00 UTC.
            if (request.Properties.Any(e => e.Name == nameof(NotificationRule.StartTime)) && rule.StartTime.HasValue)
            {
                rule.StartTime = DateTime.SpecifyKind(rule.StartTime.Value, DateTimeKind.Utc).ToUniversalTime();
            }

            if (request.Properties.Any(e => e.Name == nameof(NotificationRule.EndTime)) && rule.EndTime.HasValue)
            {
                rule.EndTime = DateTime.SpecifyKind(rule.EndTime.Value, DateTimeKind.Utc).ToUniversalTime();
            }

            // The parser is built from the rule's notification types after binding, so any types
            // changed by the request are used when the expression is parsed.
            var expressionBuilder = ExpressionHelper.GetParser(db, rule.NotificationTypes);

            if (request.Properties.Any(e => e.Name == nameof(NotificationRule.Context)))
            {
                // The raw bound value is compared through ToString, and a context sent as null
                // skips the uniqueness check.
                var newContext = request.Properties.FirstOrDefault(e => e.Name == nameof(NotificationRule.Context)).Value;

                // Check that the context is not already in use if the rule is for a group
                if (newContext != null)
                {
                    // As on create, a context this admin uses in another partition is refused,
                    // ignoring this rule itself. The check is keyed on the calling admin, not on
                    // the rule's owner.
                    var existing = db.NotificationRules.FirstOrDefault(e =>
                        e.OwnerId == session.AdministratorId.ToString() && e.Context == newContext.ToString() && e.Id != rule.Id && e.PartitionId != rule.PartitionId);

                    if (existing != null)
                    {
                        return await ReturnValidationError(request, new ValidationResult(Validation.RuleGroupNameInUse));
                    }
                }
            }

            // The expression is parsed before the in-memory rule is replaced, so an exception
            // raised by Parse leaves both the manager and the database unchanged.
            var expression = expressionBuilder.Parse(rule.Expression);

            // The in-memory rule is removed and added again with every current field, rather than
            // edited in place; this happens before the database save below.
            _ruleManager.RemoveRule(session.TenantId, rule.Id.ToString());

            _ruleManager.AddRule(session.TenantId, new PartitionedNotificationRule(session.TenantId, rule.Id.ToString(), expression,
                    rule.DestinationSinkId, rule.PartitionId, rule.StartTime, rule.EndTime, rule.RetentionPeriod)
            {
                DayOfWeek = (DayOfWeekMultiSelection)rule.DayOfWeek,
                Priority = rule.Priority,
                Accept = rule.Accept,
                OwnerId = rule.OwnerId,
                DestinationId = rule.DestinationId,
                // Convert the types to udpate to the same format required by the read from the database
                NotificationTypes = new HashSet<string>(rule.NotificationTypes.Select(a => a.ToString())),
                SetRequiresAck = rule.SetRequiresAck,
                Context = rule.Context
            });

            // Changes reports the number of rows that SaveChangesAsync wrote.
            return new OkObjectResult(new GenericUpdateResponse { Changes = await db.SaveChangesAsync(), Id = rule.Id });
        }

        // DELETE: api/NotificationRules/5
        [HttpDelete("/api/NotificationRules/{Id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteNotificationRule([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Deleting uses the same lookup and ownership checks as reading a rule.
            var rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, (Permissions)NotificationPermissions.RulesRead)
                .SelectMany(e => e.NotificationRules).FirstOrDefaultAsync(e => e.Id == id);

            if (!ValidateAdminPermission(session, id, rule, out var error))
            {
                return await error;
            }

            // Marking the entry as Deleted removes the row outright; it is not a soft delete.
            db.Entry(rule).State = EntityState.Deleted;

            // The row is removed before the in-memory rule, so a save that throws leaves the live
            // rule in place.
            await db.SaveChangesAsync();

            _ruleManager.RemoveRule(session.TenantId, rule.Id.ToString());

            return new OkObjectResult(new GenericDeleteResponse { Id = rule.Id });
        }

        // POST: api/NotificationRules
        [HttpPost("/api/NotificationRules")]
        public async Task<ActionResult<GenericAddResponse>> AddNotificationRule([FromBody] AddNotificationRule request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Adding a rule for an owner needs UsersWrite on the partition, and adding a shared
            // rule needs NotificationConfigurationWrite; a partition that is missing or not
            // permitted gives PartitionNotFound.
            var permission = !string.IsNullOrEmpty(request.OwnerId) ? Permissions.UsersWrite : Permissions.NotificationConfigurationWrite;

            var partition = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, permission).FirstOrDefaultAsync(e => e.Id == request.PartitionId);

            if (partition == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));
            }

            // This repeats the NotificationConfigurationWrite check for shared rules as a direct
            // per-partition permission test, with its own error code.
            if (string.IsNullOrEmpty(request.OwnerId) && !session.HasPermission(partition.Id, Permissions.NotificationConfigurationWrite))
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.RuleGlobalNonSysAdmin));
            }

            // A caller who is not a sysadmin may create owned rules only for themself.
            if (!string.IsNullOrEmpty(request.OwnerId) && !session.IsSysAdmin && request.OwnerId != session.AdministratorId.ToString())
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.RuleNonSysAdminOtherAdmins));
            }

            // The sink name is lower-cased here without a null check, so a null DestinationSinkId
            // on an owned rule throws at this point.
            if (!string.IsNullOrEmpty(request.OwnerId) && request.DestinationSinkId.ToLower() == "database")
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.RuleRecipientDatabaseSink));
            }

            // The sink must match a registered factory key exactly, and the database sink also
            // needs DatabaseRead on the partition.
            if (!_sinkManager.SinkFactories.Keys.Contains(request.DestinationSinkId) || (request.DestinationSinkId.ToLower() == "database" &&
                !session.HasPermission(partition.Id, Permissions.DatabaseRead)))
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.RuleRecipientDatabaseSink));
            }

            // This finds the lowest-numbered rule in the same group, meaning the same sink
            // compared case-insensitively, destination, partition, owner and context. Rules at
            // int.MaxValue are left out of the group.
            var existingRule = await db.NotificationRules.OrderBy(e => e.Priority).FirstOrDefaultAsync(e => e.DestinationSinkId.ToLower() == ((string)request.DestinationSinkId).ToLower() &&
                    e.DestinationId == request.DestinationId && e.PartitionId == request.PartitionId && e.OwnerId == request.OwnerId && e.Context == request.Context &&
                    e.Priority != int.MaxValue);

            // A non-empty context that this caller already uses in a different partition is
            // refused, so one admin's context name stays inside one partition.
            if (!string.IsNullOrEmpty(request.Context))
            {
                var existing = await db.NotificationRules.FirstOrDefaultAsync(e => e.OwnerId == session.AdministratorId.ToString() && e.Context == request.Context &&
                        e.PartitionId != partition.Id);

                if (existing != null)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.RuleGroupNameInUse));
                }
            }

            // Both times are marked as UTC without shifting, in the same way as in the update
            // method.
            var rate = new NotificationRule
            {
                OwnerId = request.OwnerId,
                DestinationId = request.DestinationId,
                CustomerId = session.CustomerId,
                DestinationSinkId = request.DestinationSinkId,
                StartTime = request.StartTime != null ? DateTime.SpecifyKind(request.StartTime.Value, DateTimeKind.Utc).ToUniversalTime() : request.StartTime,
                EndTime = request.EndTime != null ? DateTime.SpecifyKind(request.EndTime.Value, DateTimeKind.Utc).ToUniversalTime() : request.EndTime,
                DayOfWeek = request.DayOfWeek,
                Accept = request.Accept,
                Expression = request.Expression,
                NotificationTypesCSV = request.NotificationTypesCSV,
                SetRequiresAck = request.SetRequiresAck,
                Context = request.Context,
                Partition = partition,
                Priority = existingRule == null ? 1 : existingRule.Priority - 1,
                RetentionPeriod = request.RetentionPeriod
            };

            // The parser is built from the new rule's notification types.
            var expressionBuilder = ExpressionHelper.GetParser(db, rate.NotificationTypes);

            // Compile the expression
            var expression = expressionBuilder.Parse(request.Expression);

            // The row is saved first so that the rule id the save assigns is available to the rule
            // manager below.
            db.NotificationRules.Add(rate);
            await db.SaveChangesAsync();

            _ruleManager.AddRule(session.TenantId,
                new PartitionedNotificationRule(session.TenantId, rate.Id.ToString(), expression, rate.DestinationSinkId, rate.PartitionId, rate.StartTime, rate.EndTime, rate.RetentionPeriod)
                {
                    DayOfWeek = (DayOfWeekMultiSelection)rate.DayOfWeek,
                    Priority = rate.Priority,
                    Accept = rate.Accept,
                    OwnerId = rate.OwnerId,
                    DestinationId = rate.DestinationId,
                    // Convert the types to udpate to the same format required by the read from the database
                    NotificationTypes = new HashSet<string>(rate.NotificationTypes.Select(a => a.ToString())),
                    SetRequiresAck = rate.SetRequiresAck,
                    Context = rate.Context
                });

            // Only the new id is returned; the database save and the in-memory add have both
            // finished by this point.
            return new OkObjectResult(new GenericAddResponse { Id = rate.Id });
        }

        // PUT: api/NotificationRules/5/Priority
        [HttpPut("/api/NotificationRules/{Id}/Priority")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateNotificationRulePriority([FromRoute] int id, [FromBody] UpdateNotificationRulePriority request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Reordering uses the same lookup and ownership checks as the other single-rule
            // endpoints.
            var reorderedRule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, (Permissions)NotificationPermissions.RulesRead)
                .SelectMany(e => e.NotificationRules).FirstOrDefaultAsync(e => e.Id == id);

            if (!ValidateAdminPermission(session, request, reorderedRule, out var error))
            {
                return await error;
            }

            // The old priority is kept because it sets the range and direction of the shift, and
            // the new priority is set on the tracked entity straight away.
            var originalPriority = reorderedRule.Priority;
            // Update the rule priority
            reorderedRule.Priority = request.Priority;

            // Determines a list of rules i.e. non syss sorted by priority (this must be in sync with db query - orderby), use this lamda to control the sort/assign
            // Algorithm perform "insertion", and "preserve existing ordering" 

            // Will order all rules in the new order
            var upDirection = (originalPriority > request.Priority);
            // Only rules whose priority lies between the old and new values, inclusive, need to
            // shift; rules outside that range keep their numbers.
            var minSort = Math.Min(originalPriority, request.Priority);
            var maxSort = Math.Max(originalPriority, request.Priority);

            // The group matches the one used when rules are added. The range is tested against
            // stored priorities, so the moved rule, still stored at its old value, is part of the
            // list and is the same tracked object as reorderedRule.
            var rules = (await db.NotificationRules.Where(e => e.DestinationSinkId.ToLower() == reorderedRule.DestinationSinkId.ToLower() && e.PartitionId == reorderedRule.PartitionId && e.DestinationId == reorderedRule.DestinationId && e.OwnerId == reorderedRule.OwnerId && e.Context == reorderedRule.Context && e.Priority >= minSort && e.Priority <= maxSort && e.Priority != int.MaxValue).OrderBy(e => e.Priority).ToListAsync());

            // The live rules are fetched once so that each shifted priority can be copied to its
            // in-memory rule.
            var ruleList = await _ruleManager.GetRules(session.TenantId);

            // Moving up from 5 to 2: the rules at 2, 3 and 4 become 3, 4 and 5. Moving down from 2
            // to 5: the rules at 3, 4 and 5 become 2, 3 and 4. In both cases the moved rule takes
            // the target number.
            foreach (var rule in rules)
            {
                // Don't update the rule that was forced
                if (rule != reorderedRule)
                {
                    // Has same priority as forced rule, Forced rule will be inserted up or down, Pad out the rule that has the same priority
                    if (request.Priority == rule.Priority)
                    {
                        // Depending on the direction we want to either pad up or pad down, accounting for the insert being "in between" two priorities
                        rule.Priority += (upDirection) ? 1 : -1;
                    }
                    // Push the rule down to make room for the inserted rule, we don't need to worry about rules that are lower, when pushing down, there will always be room
                    else if (request.Priority < rule.Priority)
                    {
                        // With upDirection true, these are the rules between the new and old
                        // positions, and each one moves one place down the order.
                        rule.Priority+=1;
                    }
                    // Push the rule up to make room for the inserted rule, we do need to worry about preserving ordering    
                    else if(request.Priority> rule.Priority)
                    {
                        // With upDirection false, these rules lie between the old and new
                        // positions, and each one moves one place up the order to fill the gap
                        // left by the moved rule.
                        rule.Priority-=1;
                    }
                }

                // The moved rule also passes through here, so its in-memory priority is updated
                // together with the shifted rules.
                var existingRule = ruleList.FirstOrDefault(e => e.RuleId == rule.Id.ToString());
                // Only in-memory rules of the DynamicLinqNotificationRule type get the new
                // priority; a rule of any other type keeps its old in-memory value.
                if (existingRule is DynamicLinqNotificationRule dynamicRule)
                {
                    dynamicRule.Priority = rule.Priority;
                }
            }

            // Every shifted rule and the moved rule are written in this single save.
            await db.SaveChangesAsync();

            // Changes is always reported as 1, however many rules were shifted.
            return new OkObjectResult(new GenericUpdateResponse { Id = reorderedRule.Id, Changes = 1 });
        }

        /// <summary>
        /// The checks run in order: the rule exists, a shared rule needs
        /// NotificationConfigurationWrite on its partition, an owned rule needs UsersWrite, and a
        /// caller who is not a sysadmin must be the owner. On failure the error is handed back as a
        /// task for the caller to await; on success it is null.
        /// </summary>
        private bool ValidateAdminPermission(IAdminSession session, object request, NotificationRule rule, out Task<ActionResult> result)
        {
            if (rule == null)
            {
                result = ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));
                return false;
            }
            else if (string.IsNullOrEmpty(rule.OwnerId) && !session.HasPermission(rule.PartitionId, Permissions.NotificationConfigurationWrite))
            {
                result = ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));
                return false;
            }
            else if (!string.IsNullOrEmpty(rule.OwnerId) && !session.HasPermission(rule.PartitionId, Permissions.UsersWrite))
            {
                result = ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));
                return false;
            }
            // Validate the calling admin non - syssadmin has permission
            else if (!string.IsNullOrEmpty(rule.OwnerId) && !session.IsSysAdmin && rule.OwnerId != session.AdministratorId.ToString())
            {
                result = ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));
                return false;
            }
            else
            {
                result = null;
                return true;
            }
        }
    }

}

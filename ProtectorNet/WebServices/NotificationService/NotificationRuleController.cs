/*
 * Serves the HTTP endpoints that administrators use to manage notification rules. It works against
 * two copies of each rule: the database row, and the in-memory rule the rule manager holds per
 * tenant. Each write first finds the rule through partitions the session may view, and
 * ValidateAdminPermission then decides whether the admin may manage it. The write then saves the
 * row and adds, replaces or removes the matching PartitionedNotificationRule so the two copies
 * agree. Within a group of the same sink, destination, partition, owner and context, Priority sets
 * the order; an empty OwnerId marks a global rule.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications;
using ProtectorNet.AdminActivity;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.NotificationService;

/// <summary>
/// Every action resolves its own tenant db and admin session through the base class helpers, and
/// the only state it shares with other actions is held by the injected managers.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class NotificationRuleController : SydeRo
{
    /// <summary>
    /// Holds the live rule set per tenant, keyed by the rule id as a string. Create, update, delete
    /// and reorder each mirror their database change here, or the in-memory set drifts from the
    /// table.
    /// </summary>
    private readonly IRuleManager _ruleManager;
    /// <summary>
    /// Its SinkFactories keys are the valid DestinationSinkId values; create and update check
    /// against them, and FindAvailableSinks lists them.
    /// </summary>
    private readonly ISinkManager _sinkManager;
    /// <summary>
    /// Decides whether the email and webpush sinks are offered to the caller.
    /// </summary>
    private readonly IFeatureManager _featureManager;

    public NotificationRuleController(
        IMultiTenantConfigurationManager multiTenantConfigurationManager, 
        ITenantDatabaseLocator dbLocator,
        ILinkingManager linkingManager,
        ISinkManager sinkManager,
        IRuleManager ruleManager,
        IFeatureManager featureManager,
        IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache
    ):base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _ruleManager = ruleManager;
        _sinkManager = sinkManager;
        _featureManager = featureManager;
    }

    /// <summary>
    /// Lists the sink names this admin may pick: database needs AccessRuleDatabaseSink, email and
    /// webpush need their feature flags, and camera is removed for every caller. For example, keys
    /// Database, Email and Camera with no flags and no permission leave an empty Results list.
    /// </summary>
    [HttpGet("/api/NotificationRules/AvailableSinks")]
    public async Task<ActionResult<IPagedResultSet<string>>> FindAvailableSinks()
    {
        var adminSession = await GetAdminSession();

        // Keys are lowercased first so that the removals below, which use lowercase names, match
        // whatever casing the factories were registered with.
        var sinks = _sinkManager.SinkFactories.Keys.ToList().Select(e => e.ToLower()).ToList();

        if (!adminSession.HasPermission(Permissions.Manage_Database_Notification_Rules))
            sinks.Remove("database");

        if (!await _featureManager.IsEnabledAsync(VendorFeatureFlags.EmailNotifications.ToString()))
            sinks.Remove("email");

        if (!await _featureManager.IsEnabledAsync(VendorFeatureFlags.WebPush.ToString()))
            sinks.Remove("webpush");
        
        sinks.Remove("camera");
        
        return new OkObjectResult(new GenericPagedResponse<string>()
        {
            Results = sinks,
            TotalRecords = sinks.Count
        });
    }

    /// <summary>
    /// Reads the in-memory rules rather than the database, keeps those in partitions the session
    /// can see, and returns the distinct context names, which act as real-time group names.
    /// </summary>
    [HttpGet("/api/NotificationRules/Contexts/Realtime")]
    public async Task<ActionResult<GetRealtimeContextsResponse>> GetRealtimeContexts([FromQuery] GetRealtimeContexts request)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();
        var partitions = await session.GetPartitions();

        var rawRules = await _ruleManager.GetRules(session.TenantId);
        // Cast throws if the rule manager holds a rule that isn't a PartitionedNotificationRule,
        // so every rule for the tenant must be of that type.
        var query = rawRules.Cast<PartitionedNotificationRule>().Where(e => partitions.Contains(e.PartitionId));
        
        // This bit is an extra precaution to ensure the client gets a list of contexts for the partition
        if (request.PartitionId.HasValue)
            query = query.Where(e => e.PartitionId == request.PartitionId.Value);
        
        // Since && binds tighter than ||, a rule passes when it has a context and no owner, or
        // when this admin owns it. The later IsNullOrEmpty test then drops owned rules that have
        // no context. Example: contexts A (global), B (owned by this admin) and C (owned by
        // another admin) give A and B.
        return new OkObjectResult(new GetRealtimeContextsResponse()
        {
            Results = query
                .Where(e => !string.IsNullOrEmpty(e.Context) && string.IsNullOrEmpty(e.OwnerId) || e.OwnerId == session.AdministratorId.ToString())
                .Select(e => e.Context)
                .Where(e => !string.IsNullOrEmpty(e)).Distinct()
        });
    }
        
    /// <summary>
    /// Four routes share one action. An absent route value leaves destinationSinkId null or
    /// partitionId empty, so the matching filter below is skipped.
    /// </summary>
    [HttpGet("/api/NotificationRules")]
    [HttpGet("/api/Partitions/{partitionId}/NotificationRules")]
    [HttpGet("/api/NotificationRules/ByDestination/{destinationSinkId}")]
    [HttpGet("/api/Partitions/{partitionId}/NotificationRules/ByDestination/{destinationSinkId}")]
    public async Task<ActionResult<IPagedResultSet<NotificationRule>>> QueryNotificationRules([FromRoute] string destinationSinkId, [FromRoute] int? partitionId, [FromQuery] QueryNotificationRules request)
    {
        using var db = await GetDb();

        // The query starts from partitions that are not soft-deleted and in which the session may
        // view rules, so every later filter only narrows that set. Nothing runs against the
        // database until the result is paged.
        var session = await GetAdminSession();
        //System Admins can view restricted System notification rules

        var rules = db.Partitions
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.View_Notification_Settings)
            .SelectMany(e => e.NotificationRules)
            .OptionalFilter(request.Filter);

        // A caller may ask for another admin's rules only as a sys admin; any other id is answered
        // with AdminNotFound. In every case, global rules (those with an empty OwnerId) are
        // returned alongside the chosen owner's rules.
        if (!string.IsNullOrEmpty(request.RecipientId))
        {
            if (!session.IsSysAdmin && request.RecipientId != session.AdministratorId.ToString())
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.AdminNotFound));

            rules = rules.Where(e => string.IsNullOrEmpty(e.OwnerId) || e.OwnerId == request.RecipientId);
        }
        else
            rules = rules.Where(e => string.IsNullOrEmpty(e.OwnerId) || e.OwnerId == session.AdministratorId.ToString());

        // Sink names are lowercased on both sides, so Email and email match.
        if (!string.IsNullOrEmpty(destinationSinkId))
            rules = rules.Where(e => e.DestinationSinkId.ToLower() == destinationSinkId.ToLower());

        if (partitionId.HasValue)
            rules = rules.Where(e => e.PartitionId == partitionId.Value);

        // Rules are ordered by sink, then OwnerId descending, then Priority ascending, so each
        // group's rules come out in priority order.
        var result = await DefaultPagedResponse(rules, request,
            new OrderByDefinition(OrderByDirection.Ascending, nameof(NotificationRule.DestinationSinkId)),
            new OrderByDefinition(OrderByDirection.Descending, nameof(NotificationRule.OwnerId)),
            new OrderByDefinition(OrderByDirection.Ascending, nameof(NotificationRule.Priority)));
        
        return new OkObjectResult(result);
    }

    /// <summary>
    /// Turns an id of the given type into a display name, searching only partitions where the
    /// session may view rules, mostly through parents that are not soft-deleted. The type is
    /// lowercased, so Door and door both match. A missing or out-of-reach id still returns OK with
    /// only the id set, while an unknown type gives InvalidTypeSpecified.
    /// </summary>
    [HttpGet("/api/NotificationRules/Lookup/{type}/{id}")]
    public async Task<ActionResult<LookupNotificationActorResponse>> FindActorName([FromRoute] int id, [FromRoute] string type)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();
        var partitions = db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.View_Notification_Settings);

        switch (type.ToLower())
        {
            case "output":
                var relay = await partitions.SelectMany(e => e.Sites)
                    .FilterSoftDeleted()
                    .SelectMany(e => e.Panels)
                    .FilterSoftDeleted()
                    .SelectMany(e => e.RelayConfigurationItems)
                    .FirstOrDefaultAsync(e => e.Id == id);

                if (relay == null)
                    return new OkObjectResult(new LookupNotificationActorResponse(id));

                return new OkObjectResult(new LookupNotificationActorResponse(relay.Id, relay.Name));
            case "input":
                var input = await partitions.SelectMany(e => e.Sites)
                    .FilterSoftDeleted()
                    .SelectMany(e => e.Panels)
                    .FilterSoftDeleted()
                    .SelectMany(e => e.InputConfigurationItems)
                    .FirstOrDefaultAsync(e => e.Id == id);

                if (input == null)
                    return new OkObjectResult(new LookupNotificationActorResponse(id));

                return new OkObjectResult(new LookupNotificationActorResponse(input.Id, input.Name));
            case "area":
                var area = await partitions.SelectMany(e => e.Sites)
                    .FilterSoftDeleted()
                    .SelectMany(e => e.Areas)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

                if (area == null)
                    return new OkObjectResult(new LookupNotificationActorResponse(id));

                return new OkObjectResult(new LookupNotificationActorResponse(area.Id, area.Name));
            case "door":
                var door = await partitions.SelectMany(e => e.Sites)
                    .FilterSoftDeleted()
                    .SelectMany(e => e.Panels)
                    .FilterSoftDeleted()
                    .SelectMany(e => e.Doors)
                    .FirstOrDefaultAsync(e => e.Id == id);

                if (door == null)
                    return new OkObjectResult(new LookupNotificationActorResponse(id));

                return new OkObjectResult(new LookupNotificationActorResponse(door.Id, door.Name));
            case "panel":
                var panel = await partitions.SelectMany(e => e.Sites)
                    .FilterSoftDeleted()
                    .SelectMany(e => e.Panels)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

                if (panel == null)
                    return new OkObjectResult(new LookupNotificationActorResponse(id));

                return new OkObjectResult(new LookupNotificationActorResponse(panel.Id, panel.Name));
            case "reader":
                var reader = await partitions.SelectMany(e => e.Sites)
                    .FilterSoftDeleted()
                    .SelectMany(e => e.Panels)
                    .FilterSoftDeleted()
                    .SelectMany(e => e.Readers)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

                if (reader == null)
                    return new OkObjectResult(new LookupNotificationActorResponse(id));

                return new OkObjectResult(new LookupNotificationActorResponse(reader.Id, reader.Name));
            // Only ElevatorPanel panels carry elevators, so other panel types are dropped before
            // the cast.
            case "elevator":
                var elevator = await partitions.SelectMany(e => e.Sites)
                    .FilterSoftDeleted()
                    .SelectMany(e => e.Panels)
                    .FilterSoftDeleted()
                    .Where(t => t is ElevatorPanel)
                    .Select(a => (ElevatorPanel)a)
                    .SelectMany(a => a.Elevators)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

                if (elevator == null)
                    return new OkObjectResult(new LookupNotificationActorResponse(id));

                return new OkObjectResult(new LookupNotificationActorResponse(elevator.Id, elevator.Name));
            // Floors are reached through elevators, so the same ElevatorPanel filter comes first.
            case "floor":
                var floor = await partitions.SelectMany(e => e.Sites)
                    .FilterSoftDeleted()
                    .SelectMany(e => e.Panels)
                    .FilterSoftDeleted()
                    .Where(t => t is ElevatorPanel)
                    .Select(a => (ElevatorPanel)a)
                    .SelectMany(a => a.Elevators)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Floors)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

                if (floor == null)
                    return new OkObjectResult(new LookupNotificationActorResponse(id));

                return new OkObjectResult(new LookupNotificationActorResponse(floor.Id, floor.Name));
            case "camera":
                var camera = await partitions.SelectMany(e => e.CameraIntegrators)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Cameras)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

                if (camera == null)
                    return new OkObjectResult(new LookupNotificationActorResponse(id));

                return new OkObjectResult(new LookupNotificationActorResponse(camera.Id, camera.Name));
            case "cameraintegrator":
                var integrator = await partitions.SelectMany(e => e.CameraIntegrators)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

                if (integrator == null)
                    return new OkObjectResult(new LookupNotificationActorResponse(id));

                return new OkObjectResult(new LookupNotificationActorResponse(integrator.Id, integrator.Name));
            // Users are reached through the partition's user links. A user linked to several
            // visible partitions is found more than once, but only the first match is taken.
            case "user":
                var user = await partitions.SelectMany(e => e.Users)
                    .Select(a => a.User)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

                if (user == null)
                    return new OkObjectResult(new LookupNotificationActorResponse(id));

                return new OkObjectResult(new LookupNotificationActorResponse(user.Id, user.Name));
            // Cards are searched under users of visible partitions, and they are named by
            // DisplayName rather than Name.
            case "card":
                var card = await partitions.SelectMany(e => e.Users)
                    .Select(a => a.User)
                    .FilterSoftDeleted()
                    .SelectMany(e => e.Cards)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

                if (card == null)
                    return new OkObjectResult(new LookupNotificationActorResponse(id));

                return new OkObjectResult(new LookupNotificationActorResponse(card.Id, card.DisplayName));
            case "actionplan":
                var actionPlan = await partitions.SelectMany(e => e.ActionPlans)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);

                if (actionPlan == null)
                    return new OkObjectResult(new LookupNotificationActorResponse(id));

                return new OkObjectResult(new LookupNotificationActorResponse(actionPlan.Id, actionPlan.Name));
            // Any type not listed above is refused rather than answered with an empty name.
            default:
                return await ReturnValidationError(id, new ValidationResult(Lang.Validation.InvalidTypeSpecified));
        }
    }

    /// <summary>
    /// Creates a rule after checks in this order: partition access, ownership, sink validity and
    /// group name. It then saves the row and adds the parsed rule to the in-memory set.
    /// </summary>
    [HttpPost("/api/NotificationRules")]
    public async Task<ActionResult<GenericAddResponse>> AddNotificationRule([FromBody] AddNotificationRule request)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        // An empty OwnerId makes a global rule, which needs the global permission; any owner makes
        // a personal rule, which needs the personal permission. The chosen permission also limits
        // which partitions can be found.
        var permission = string.IsNullOrEmpty(request.OwnerId) ? 
            Permissions.Manage_Global_Notification_Rules : 
            Permissions.Manage_Admin_Notification_Rules;

        var partition = await db.Partitions.FilterPartitionByPermission(session, permission)
            .FirstOrDefaultAsync(e => e.Id == request.PartitionId);

        // A partition the admin can't manage with that permission is answered like a missing one.
        // Each check below returns before anything is written. Personal rules for other admins
        // need sys admin, and the database sink is refused for personal rules. The last test
        // rejects a sink that isn't a SinkFactories key, or a database sink without
        // AccessRuleDatabaseSink, since && binds tighter than ||.
        if (partition == null)
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionNotFound));
            
        //Can't create global sys admin rule if not sys admin
        if (string.IsNullOrEmpty(request.OwnerId) && !session.HasPermission(partition.Id, Permissions.Manage_Global_Notification_Rules))
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.RuleGlobalNonSysAdmin));

        //Can't create sys admin rule.
        if (!string.IsNullOrEmpty(request.OwnerId) && !session.IsSysAdmin && request.OwnerId != session.AdministratorId.ToString())
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.RuleNonSysAdminOtherAdmins));

        //Can't create database sink rule.
        if (!string.IsNullOrEmpty(request.OwnerId) && request.DestinationSinkId.ToLower() == "database")
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.RuleRecipientDatabaseSink));

        //Can't create database sink rule if not permitted.
        if (!_sinkManager.SinkFactories.Keys.Contains(request.DestinationSinkId) || 
            request.DestinationSinkId.ToLower() == "database" && !session.HasPermission(partition.Id, Permissions.Manage_Database_Notification_Rules))
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.RuleRecipientDatabaseSink));

        // Finds the smallest Priority among rules of the same sink, destination, partition, owner
        // and context, skipping rules at int.MaxValue. The new rule takes one less, so it sorts
        // ahead of the whole group. Example: priorities 1, 2 and 5 give the new rule 0, and an
        // empty group gives 1.
        var lowestPriorityRule = db.NotificationRules.Where(e =>
                e.DestinationSinkId == request.DestinationSinkId &&
                e.DestinationId == request.DestinationId &&
                e.PartitionId == request.PartitionId &&
                e.OwnerId == request.OwnerId &&
                e.Context == request.Context &&
                e.Priority != int.MaxValue)
            .OrderBy(e => e.Priority)
            .FirstOrDefault();
            
        //Group name in use
        if (!string.IsNullOrEmpty(request.Context))
        {
            // A context name this admin already uses in another partition is refused, so each of
            // the admin's group names stays in one partition. The check matches on the session's
            // admin id, not on request.OwnerId.
            var existingRule = await db.NotificationRules.FirstOrDefaultAsync(e =>
                e.OwnerId == session.AdministratorId.ToString() && e.Context == request.Context && e.PartitionId != partition.Id);
            
            if(existingRule != null)
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.RuleGroupNameInUse));
        }

        // SpecifyKind marks the value as UTC, and ToUniversalTime then leaves it unchanged, so the
        // time sent is stored without shifting: 08:00 arrives and is stored as 08:00 UTC.
        var rule = new NotificationRule()
        {
            OwnerId = request.OwnerId,
            DestinationId = request.DestinationId,
            CustomerId = session.CustomerId,
            DestinationSinkId = request.DestinationSinkId,
            StartTime = request.StartTime.HasValue ? DateTime.SpecifyKind(request.StartTime.Value, DateTimeKind.Utc).ToUniversalTime() : (DateTime?)request.StartTime, 
            EndTime = request.EndTime.HasValue ? DateTime.SpecifyKind(request.EndTime.Value, DateTimeKind.Utc).ToUniversalTime() : (DateTime?)request.EndTime, 
            DayOfWeek = request.DayOfWeek,
            Accept = request.Accept,
            Expression = request.Expression,
            NotificationTypesCSV = request.NotificationTypesCSV,
            SetRequiresAck = request.SetRequiresAck,
            Context = request.Context,
            Partition = partition,
            Priority = lowestPriorityRule == null ? 1 : lowestPriorityRule.Priority - 1,
            RetentionPeriod = request.RetentionPeriod
        };
            
        // The parser depends on the rule's notification types, and parsing happens before the row
        // is added, so the expression is parsed while nothing has been written yet.
        var parser = ExpressionHelper.GetParser(db, rule.NotificationTypes);

        var expression = parser.Parse(request.Expression);

        _adminActivityFactory.Create<NotificationRule>(db, rule, ActivityType.Added);
            
        db.NotificationRules.Add(rule);
        await db.SaveChangesAsync();
            
        // This runs after SaveChangesAsync, so rule.Id holds the database key. That key becomes
        // the in-memory RuleId, which update, delete and reorder later find with
        // rule.Id.ToString().
        _ruleManager.AddRule(session.TenantId, new PartitionedNotificationRule(session.TenantId, rule.Id.ToString(), 
            expression, rule.DestinationSinkId, rule.PartitionId, rule.StartTime, rule.EndTime, rule.RetentionPeriod)
        {
            DayOfWeek = (DayOfWeekMultiSelection)rule.DayOfWeek,
            Priority = rule.Priority,
            Accept = rule.Accept,
            OwnerId = rule.OwnerId,
            DestinationId = rule.DestinationId,
            NotificationTypes = new HashSet<string>(rule.NotificationTypes.Select(a => a.ToString())),
            SetRequiresAck = rule.SetRequiresAck,
            Context = rule.Context
        });
            
        return new OkObjectResult(new GenericAddResponse()
        {
            Id = rule.Id,
        });
    }

    /// <summary>
    /// A rule in a partition the session can't view gives RecordNotFound, and one it may not manage
    /// gives RequestDenied, instead of the rule.
    /// </summary>
    [HttpGet("/api/NotificationRules/{id}")]
    public async Task<ActionResult<GenericFindResponse<NotificationRule>>> FindNotificationRule([FromRoute] int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.View_Notification_Settings)
            .SelectMany(e => e.NotificationRules).FirstOrDefaultAsync(e => e.Id == id);

        if (!ValidateAdminPermission(session, id, rule, out var error))
            return await error;
        
        return new OkObjectResult(new GenericFindResponse<NotificationRule>(rule));
    }

    /// <summary>
    /// Binds the request's properties onto the tracked row, checks the new values again, then
    /// replaces the in-memory rule and saves. Any early return skips SaveChangesAsync, so the bound
    /// changes are never written.
    /// </summary>
    [HttpPut("/api/NotificationRules/{id}")]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateNotificationRule([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.View_Notification_Settings)
            .SelectMany(e => e.NotificationRules).FirstOrDefaultAsync(e => e.Id == id);

        // This first check runs on the stored values, so an admin can't edit a rule they could not
        // already manage.
        if (!ValidateAdminPermission(session, request, rule, out var error))
            return await error;

        await ModelBinder.ModelBinder.Bind(rule!, request.Properties);
            
        // Times are re-marked as UTC only when the request set them, so an untouched StartTime or
        // EndTime keeps its loaded value.
        if (request.Properties.Any(e => e.Name == nameof(rule.StartTime)) && rule!.StartTime.HasValue)
            rule.StartTime = DateTime.SpecifyKind(rule.StartTime.Value, DateTimeKind.Utc).ToUniversalTime();

        if (request.Properties.Any(e => e.Name == nameof(rule.EndTime)) && rule!.EndTime.HasValue)
            rule.EndTime = DateTime.SpecifyKind(rule.EndTime.Value, DateTimeKind.Utc).ToUniversalTime();

        //Re-check the bound values against the same rules that apply on create
        if (!ValidateAdminPermission(session, request, rule, out error))
            return await error;

        // PartitionId may have been bound to a new value, so the target partition must also be
        // visible to the session and not soft-deleted.
        var targetPartitionExists = await db.Partitions.FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.View_Notification_Settings)
            .AnyAsync(e => e.Id == rule!.PartitionId);

        if (!targetPartitionExists)
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionNotFound));

        // The create-time sink rules are applied to the bound values. An empty or unknown sink is
        // refused, and database is refused for a personal rule or without AccessRuleDatabaseSink
        // on the target partition.
        if (string.IsNullOrEmpty(rule!.DestinationSinkId) ||
            !_sinkManager.SinkFactories.Keys.Contains(rule.DestinationSinkId) ||
            rule.DestinationSinkId.ToLower() == "database" &&
            (!string.IsNullOrEmpty(rule.OwnerId) || !session.HasPermission(rule.PartitionId, Permissions.Manage_Database_Notification_Rules)))
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.RuleRecipientDatabaseSink));

        // The parser is built after binding, so changed notification types affect how the bound
        // expression is parsed.
        var parser = ExpressionHelper.GetParser(db, rule.NotificationTypes);
            
        //Check duplicate context name in db
        if (request.Properties.Any(e => e.Name == nameof(rule.Context)))
        {
            // As on create, any other rule of this admin with the same context in another
            // partition blocks the name. A null value skips the check.
            var newContext = request.Properties.FirstOrDefault(e => e.Name == nameof(rule.Context))!.Value;

            if (newContext != null)
            {
                var existingRule = db.NotificationRules.FirstOrDefault(e => 
                    e.OwnerId == session.AdministratorId.ToString() && e.Context == newContext.ToString() && e.Id != rule.Id && e.PartitionId != rule.PartitionId);
                    
                if(existingRule != null)
                    return await ReturnValidationError(request, new ValidationResult(Lang.Validation.RuleGroupNameInUse));
            }
        }
            
        // The old in-memory rule is removed and the rebuilt one added under the same id string,
        // before the database save.
        var expression = parser.Parse(rule.Expression);
        _ruleManager.RemoveRule(session.TenantId, rule.Id.ToString());
        _ruleManager.AddRule(session.TenantId, new PartitionedNotificationRule(session.TenantId, rule.Id.ToString(), 
            expression, rule.DestinationSinkId, rule.PartitionId, rule.StartTime, rule.EndTime, rule.RetentionPeriod)
        {
            DayOfWeek = (DayOfWeekMultiSelection)rule.DayOfWeek,
            Priority = rule.Priority,
            Accept = rule.Accept,
            OwnerId = rule.OwnerId,
            DestinationId = rule.DestinationId,
            NotificationTypes = new HashSet<string>(rule.NotificationTypes.Select(a => a.ToString())),
            SetRequiresAck = rule.SetRequiresAck,
            Context = rule.Context
        });
        _adminActivityFactory.Create<NotificationRule>(db, rule, ActivityType.Modified);

        // Changes reports how many rows SaveChangesAsync wrote.
        return new OkObjectResult(new GenericUpdateResponse()
        {
            Changes = await db.SaveChangesAsync(),
            Id = rule.Id
        });
    }

    /// <summary>
    /// The audit entry is made first, then the row is marked deleted and saved. The in-memory rule
    /// is removed only after the save returns.
    /// </summary>
    [HttpDelete("/api/NotificationRules/{id}")]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteNotificationRule([FromRoute] int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var rule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.View_Notification_Settings)
            .SelectMany(e => e.NotificationRules).FirstOrDefaultAsync(e => e.Id == id);

        if (!ValidateAdminPermission(session, id, rule, out var error))
            return await error;

        _adminActivityFactory.Create<NotificationRule>(db, rule, ActivityType.Deleted);

        db.Entry(rule!).State = EntityState.Deleted;
        await db.SaveChangesAsync();

        _ruleManager.RemoveRule(session.TenantId, rule.Id.ToString());

        return new OkObjectResult(new GenericDeleteResponse()
        {
            Id = rule.Id
        });
    }
        
    /// <summary>
    /// Moves one rule to a new Priority within its group and shifts every rule between the old and
    /// new position by one, so their order relative to each other is kept.
    /// </summary>
    [HttpPut("/api/NotificationRules/{id}/Priority")]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateNotificationRulePriority([FromRoute] int id, [FromBody] UpdateNotificationRulePriority request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var reorderedRule = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.View_Notification_Settings)
            .SelectMany(e => e.NotificationRules).FirstOrDefaultAsync(e => e.Id == id);

        if (!ValidateAdminPermission(session, request, reorderedRule, out var error))
            return await error;
            
        var originalPriority = reorderedRule!.Priority;
            
        reorderedRule.Priority = request.Priority;
            
        // A smaller number is a move up. The range minSort to maxSort covers every rule whose
        // position the move affects.
        var upDirection = originalPriority > request.Priority;

        var minSort = Math.Min(originalPriority, request.Priority);
        var maxSort = Math.Max(originalPriority, request.Priority);
            
        // The filter compares stored priorities, so the moved rule is still in the result. Entity
        // Framework returns the same tracked instance, which already holds request.Priority, and
        // the loop tells it apart by reference.
        var rules = db.NotificationRules.Where(e => 
            e.DestinationSinkId.ToLower() == reorderedRule.DestinationSinkId.ToLower() && 
            e.PartitionId == reorderedRule.PartitionId &&
            e.DestinationId == reorderedRule.DestinationId && 
            e.OwnerId == reorderedRule.OwnerId && 
            e.Context == reorderedRule.Context &&
            e.Priority >= minSort &&
            e.Priority <= maxSort && 
            e.Priority != int.MaxValue).OrderBy(e => e.Priority).ToList();

        var ruleList = await _ruleManager.GetRules(session.TenantId);
            
        foreach (var rule in rules)
        {
            // Example, moving up: in a group of 1 to 5, the rule at 4 moves to 2; the rule at 2
            // equals the target and goes to 3, and the rule at 3 goes to 4. Moving down: the rule
            // at 2 moves to 4; the rule at 3 goes to 2, and the rule at 4 equals the target and
            // goes to 3.
            if (rule != reorderedRule)
            {
                //if they are equal use, up = z since we want to go up, therefore add a 1, down = not z, since we want to go down, so take away 1
                //if new is less than, then we are pushing it down, so we add 1.
                //if new is more than then we are pushing it up, so we take away 1
                if (request.Priority == rule.Priority)
                    rule.Priority += upDirection ? 1 : -1;
                else if (request.Priority < rule.Priority)
                    rule.Priority += 1;
                else
                    rule.Priority -= 1;
            }

            // Only rules held as DynamicLinqNotificationRule get their in-memory priority updated.
            // The moved rule is included, since the loop covers it too.
            var existingRule = ruleList.FirstOrDefault(e => e.RuleId == rule.Id.ToString());
                
            //Update the loaded rule objects, so the priority is updated in memory as well
            if (existingRule is DynamicLinqNotificationRule dynamicRule)
                dynamicRule.Priority = rule.Priority;
        }

        // Changes is reported as 1 however many rows were shifted.
        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericUpdateResponse()
        {
            Id = reorderedRule.Id,
            Changes = 1
        });
    }
        
    /// <summary>
    /// Checks in order that the rule exists, that a global rule has the global permission on its
    /// partition, that a personal rule has the personal permission, and that a rule owned by
    /// someone else is handled by a sys admin. On failure, result holds the pending error response
    /// for the caller to await; on success it is null.
    /// </summary>
    private bool ValidateAdminPermission(IAdminSession session, object request, NotificationRule? rule, out Task<ActionResult> result)
    {
        if (rule == null)
        {
            result = ReturnValidationError(request, new ValidationResult(Lang.Validation.RecordNotFound));
            return false;
        }

        if (string.IsNullOrEmpty(rule.OwnerId) && !session.HasPermission(rule.PartitionId, Permissions.Manage_Global_Notification_Rules))
        {
            result = ReturnValidationError(request, new ValidationResult(Lang.Validation.RequestDenied));
            return false;
        }

        if (!string.IsNullOrEmpty(rule.OwnerId) &&
            !session.HasPermission(rule.PartitionId, Permissions.Manage_Admin_Notification_Rules))
        {
            result = ReturnValidationError(request, new ValidationResult(Lang.Validation.RequestDenied));
            return false;
        }

        if (!string.IsNullOrEmpty(rule.OwnerId) &&
            !session.IsSysAdmin && rule.OwnerId != session.AdministratorId.ToString())
        {
            result = ReturnValidationError(request, new ValidationResult(Lang.Validation.RequestDenied));
            return false;
        }

        result = null;
        return true;
    }
}

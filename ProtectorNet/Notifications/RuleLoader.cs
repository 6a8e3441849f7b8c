/*
 * Loads four kinds of rule rows for one tenant from that tenant's database: notification styles,
 * notification rules, alert rules and live camera rules. It registers each row as a rule object
 * with the manager passed in by the caller. Every load method follows the same path: create a DI
 * scope, resolve the tenant database, filter by partition if one is given, read all rows into a
 * list, then build and add one rule per row. A failing row is caught inside the loop, so the rows
 * after it still load. The loader keeps no state between calls beyond its injected services.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Alerts;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications.Abstract;

namespace ProtectorNet.Notifications;

public class RuleLoader
{
    private readonly ILogger<RuleLoader> _log;
    /// <summary>
    /// Each load method creates its own scope from this factory, so every call gets its own
    /// database locator and context, and these are disposed when that call returns.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IPathLocator _pathLocator;

    public RuleLoader(ILogger<RuleLoader> log,
        IServiceScopeFactory serviceScopeFactory,
        IPathLocator pathLocator)
    {
        _log = log;
        _serviceScopeFactory = serviceScopeFactory;
        _pathLocator = pathLocator;
    }

    public async Task LoadStyles(Guid tenantId, IRuleMetadataManager ruleManager, int? partitionId = null)
    {
        // The scope and the database are declared with using, so both stay alive until the whole
        // loop has run. That covers the parsers built from db for each row.
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        using var db = await dbLocator.LocateDatabase(tenantId);

        var query = db.NotificationStyles.AsQueryable();
        // With no partition id, every style row of the tenant is read; with one, only rows whose
        // PartitionId matches are read.
        if (partitionId.HasValue)
            query = query.Where(e => e.PartitionId == partitionId.Value);

        var timer = Stopwatch.StartNew();
        // The rows are read into a list in full before any rule is built, so the Count calls below
        // count the list and do not run the query again.
        var rules = await query.ToListAsync();
        _log.LogDebug("Loading {0} notification styles for {1}", rules.Count(),
            partitionId.HasValue ? $"Partition {partitionId}" : $"Tenant {tenantId}");

        foreach (var rule in rules)
        {
            try
            {
                // A parser is built for each row from that row's own NotificationTypes, so the
                // same expression text can be parsed against different type sets.
                var expressionBuilder = ExpressionHelper.GetParser(db, rule.NotificationTypes);
                // The metadata tag is "style-" followed by the id in "N" format, which is 32 hex
                // digits with no hyphens, while the rule id uses the default hyphenated form.
                ruleManager.AddRule(tenantId, new PartitionedNotificationMetadataRule
                    (tenantId, rule.Id.ToString(),
                        expressionBuilder.Parse(rule.Expression),
                        "style-" + rule.Id.ToString("N"),
                        rule.PartitionId,
                        rule.StartTime,
                        rule.EndTime)
                {
                    OwnerId = rule.AdministratorId.ToString(),
                    DayOfWeek = (ProtectorNet.CommonActors.DayOfWeekMultiSelection)rule.DayOfWeek,
                    NotificationTypes = new HashSet<string>(rule.NotificationTypes),
                    DestinationId = rule.AdministratorId.ToString()
                });
            }
            catch (ArgumentOutOfRangeException)
            {
                //   to avoid spamming the log with these errors
            }
            catch (Exception e)
            {
                // The inner exception's message is logged when there is one, because it usually
                // holds the underlying cause; otherwise the outer message is used.
                _log.LogError(e, "Failed to load style {0}: {1}", rule.Id.ToString(), e.InnerException?.Message ?? e.Message);
            }
        }
        timer.Stop();
        // The elapsed time covers both the query and the registration loop. The count is the
        // number of rows read, including rows that failed or were skipped.
        _log.LogDebug("Loaded {0} notification styles in {1}ms", rules.Count(), timer.ElapsedMilliseconds);
    }

    public async Task LoadRules(Guid tenantId, IRuleManager ruleManager, int? partitionId = null)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        using var db = await dbLocator.LocateDatabase(tenantId);

        var query = db.NotificationRules.AsQueryable();
        if (partitionId.HasValue)
            query = query.Where(e => e.PartitionId == partitionId.Value);

        var timer = Stopwatch.StartNew();
        var rules = await query.ToListAsync();
        _log.LogDebug("Loading {0} notification rules for {1}", rules.Count(),
            partitionId.HasValue ? $"Partition {partitionId}" : $"Tenant {tenantId}");

        foreach (var rule in rules)
        {
            try
            {
                // Same per-row parser approach as styles; unlike styles, the rule's destination is
                // a sink id from the row rather than a tag string.
                var expressionBuilder = ExpressionHelper.GetParser(db, rule.NotificationTypes);
                ruleManager.AddRule(tenantId, new PartitionedNotificationRule
                    (tenantId, rule.Id.ToString(),
                        expressionBuilder.Parse(rule.Expression),
                        rule.DestinationSinkId,
                        rule.PartitionId, rule.StartTime, rule.EndTime)
                {
                    DayOfWeek = (ProtectorNet.CommonActors.DayOfWeekMultiSelection)rule.DayOfWeek,
                    Priority = rule.Priority,
                    Accept = rule.Accept,
                    OwnerId = rule.OwnerId,
                    DestinationId = rule.DestinationId,
                    NotificationTypes = new HashSet<string>(rule.NotificationTypes.Select(a => a.ToString())),
                    SetRequiresAck = rule.SetRequiresAck,
                    Context = rule.Context,
                    RetensionPeriod = rule.RetentionPeriod
                });
            }
            catch (ArgumentOutOfRangeException)
            {
                //   to avoid spamming the log with these errors
            }
            catch (Exception e)
            {
                _log.LogError(e, "Failed to load rule {0}: {1}", rule.Id, e.InnerException?.Message ?? e.Message);
            }
        }
        timer.Stop();
        _log.LogDebug("Loaded {0} notification rules in {1}ms", rules.Count(), timer.ElapsedMilliseconds);
    }


    public async Task LoadAlertRules(Guid tenantId, IAlertRuleManager ruleManager, int? partitionId = null)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        using var db = await dbLocator.LocateDatabase(tenantId);

        // Requirements are loaded eagerly with the rows, and only rows whose DeletedOn is null are
        // read.
        var query = (db.AlertRules.Include("Requirements")
            .Where(e => e.DeletedOn == null)).AsQueryable();
        if (partitionId.HasValue)
            query = query.Where(e => e.PartitionId == partitionId.Value);

        var timer = Stopwatch.StartNew();
        var rules = await query.ToListAsync();
        // With no rows, the method returns before any log line is written, unlike LoadStyles and
        // LoadRules, which log a count of zero.
        if (rules.Count() == 0) return;

        _log.LogDebug("Loading {0} alert rules for {1}", rules.Count(),
            partitionId.HasValue ? $"Partition {partitionId}" : $"Tenant {tenantId}");

        foreach (var rule in rules)
        {
            try
            {
                // The alert rule is built straight from the entity, so no expression is parsed
                // here.
                ruleManager.AddRule(tenantId, new ProtectorNet.Notifications.Alerts.Alerts.PartitionedAlertRule(rule));
            }
            catch (ArgumentOutOfRangeException)
            {
                //   to avoid spamming the log with these errors
            }
            catch (Exception e)
            {
                _log.LogError(e, "Failed to load alert rule {0}: {1}", rule.Id, e.InnerException?.Message ?? e.Message);
            }
        }
        timer.Stop();
        _log.LogDebug("Loaded {0} alert rules in {1}ms", rules.Count(), timer.ElapsedMilliseconds);
    }

    public async Task LoadLiveCameraRules(Guid tenantId, IRuleMetadataManager ruleManager, int? partitionId = null)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        using var db = await dbLocator.LocateDatabase(tenantId);

        var query = db.LiveCameraRules.AsQueryable();
        if (partitionId.HasValue)
            query = query.Where(e => e.PartitionId == partitionId.Value);

        var timer = Stopwatch.StartNew();
        var rules = await query.ToListAsync();
        if (rules.Count() == 0) return;

        _log.LogDebug("Loading {0} camera rules for {1}", rules.Count(),
            partitionId.HasValue ? $"Partition {partitionId}" : $"Tenant {tenantId}");

        foreach (var rule in rules)
        {
            try
            {
                var expressionBuilder = ExpressionHelper.GetParser(db, rule.NotificationTypes);

                // Builds a list of space-separated tags from the flags set in rule.Type, in the
                // order Enum.GetValues returns them. Each set flag adds the Metadata of its
                // CameraNotification attribute. ShowOnTimeline also gets the row id in "N" format
                // appended, so its tag is unique to each rule. Example: with two flags set, the
                // result is "metaA metaBid" when the second flag is ShowOnTimeline.
                var tags = new List<string>();
                foreach (CameraRuleFlag attr in Enum.GetValues(typeof(CameraRuleFlag)))
                {
                    if (rule.Type.HasFlag(attr))
                    {
                        if (attr == CameraRuleFlag.ShowOnTimeline)
                            tags.Add(ProtectorNet.CommonActors.AttributeHelper.GetAttribute<CameraNotificationAttribute>(attr).Metadata + rule.Id.ToString("N"));
                        else
                            tags.Add(ProtectorNet.CommonActors.AttributeHelper.GetAttribute<CameraNotificationAttribute>(attr).Metadata);
                    }
                }

                // The tags are joined with single spaces into the one metadata string the rule is
                // given.
                ruleManager.AddRule(tenantId, new ProtectorNet.Notifications.Sinks.Camera.CameraMetadataRule(tenantId,
                    rule.Id.ToString(),
                    expressionBuilder.Parse(rule.Expression),
                    string.Join(' ', tags),
                    rule.PartitionId,
                    rule.StartTime,
                    rule.EndTime)
                {
                    OwnerId = rule.AdministratorId.ToString(),
                    DayOfWeek = (ProtectorNet.CommonActors.DayOfWeekMultiSelection)rule.DayOfWeek,
                    NotificationTypes = new HashSet<string>(rule.NotificationTypes),
                    DestinationId = rule.AdministratorId.ToString(),
                    AllowedDrift = rule.AllowedDrift,
                    Options = new Dictionary<string,string>
                    {
                        {"Offset", rule.Offset.ToString()},
                        {"PreBuffer", rule.PreBuffer.ToString()},
                        {"PostBuffer", rule.PostBuffer.ToString()},
                        {"Color", rule.Color},
                        {"Icon", rule.Icon},
                        {"UseSecondaryStream", rule.UseSecondaryProfile.ToString()},
                        {"RetentionPeriod", rule.RetentionPeriod?.ToString() ?? "0"},
                        {"AllowedDrift", rule.AllowedDrift?.ToString() ?? "0"},
                        {"AnalyticsEngineId", rule.AnalyticsEngineId?.ToString() ?? "0"}
                    }
                });
            }
            catch (ArgumentOutOfRangeException)
            {
                //   to avoid spamming the log with these errors
            }
            catch (Exception e)
            {
                _log.LogError(e, "Failed to load camera rule {0}: {1}", rule.Id, e.InnerException?.Message ?? e.Message);
            }
        }
        timer.Stop();
        _log.LogDebug("Loaded {0} camera rules in {1}ms", rules.Count(), timer.ElapsedMilliseconds);
    }
}

/*
 * Loads a tenant's stored notification styles, notification rules, live camera rules and alert
 * rules into in-memory rule managers, for the whole tenant or for one partition. Each loader opens
 * its own service scope, locates the tenant database and reads all matching rows in one query. It
 * then turns each row into a partitioned rule object and passes it to the manager's AddRule. For
 * styles, rules and camera rules, the row's expression text is parsed with a parser built from the
 * database and that row's notification types. A failing row is skipped so the rest still load:
 * ArgumentOutOfRangeException silently, anything else with an error log.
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
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Alerts.Alerts;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Alerts;
using ProtectorNet.NCE.Expressions;

namespace ProtectorNet.Notifications {
    public class RuleLoader {
        private readonly ILogger<RuleLoader> _log;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly IPathLocator _pathLocator;

        public RuleLoader(ILogger<RuleLoader> log, IServiceScopeFactory serviceScopeFactory, IPathLocator pathLocator) {
            _log = log;
            _serviceScopeFactory = serviceScopeFactory;
            _pathLocator = pathLocator;
        }


        /// <summary>
        /// Styles become metadata rules whose destination is "style-" plus the id formatted with
        /// "N", owned by and addressed to the row's administrator.
        /// </summary>
        public async Task LoadStyles(Guid tenantId, IRuleMetadataManager ruleManager, int? partitionId = null) {
            // The scope and the locator resolved from it are disposed when the method returns.
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase(tenantId);
            var query = db.NotificationStyles.AsQueryable();
            // Without a partition id, every row of the tenant is loaded.
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId.Value);
            var timer = Stopwatch.StartNew();
            // All rows are read before any parsing, so the log counts and the loop work on an
            // in-memory list.
            var rules = await query.ToListAsync();
            _log.LogDebug("Loading {0} notification styles for {1}", rules.Count(), partitionId != null ? $"Partition {partitionId}" : $"Tenant {tenantId}");
            foreach (var rule in rules) {
                try {
                    // A parser is built per row because it depends on that row's notification
                    // types.
                    var expressionBuilder = ExpressionHelper.GetParser(db, rule.NotificationTypes);
                    ruleManager.AddRule(tenantId, new PartitionedNotificationMetadataRule(tenantId, rule.Id.ToString(), expressionBuilder.Parse(rule.Expression), "style-" + rule.Id.ToString("N"), rule.PartitionId, rule.StartTime, rule.EndTime) {
                        OwnerId = rule.AdministratorId.ToString(), DayOfWeek = (DayOfWeekMultiSelection)rule.DayOfWeek, NotificationTypes = new HashSet<string>(rule.NotificationTypes), DestinationId = rule.AdministratorId.ToString()
                    });
                } catch (ArgumentOutOfRangeException) {
                } catch (Exception e) {
                    // Rows that throw ArgumentOutOfRangeException are dropped with no log. Other
                    // failures are logged with the inner exception's message when there is one,
                    // and loading goes on with the next row.
                    _log.LogError(e, "Failed to load style {0}: {1}", rule.Id.ToString(), e.InnerException?.Message ?? e.Message);
                }
            }
            // The elapsed time covers the query and the whole loop, including rows that failed.
            timer.Stop();
            _log.LogDebug("Loaded {0} notification styles in {1}ms", rules.Count(), timer.ElapsedMilliseconds);
        }

        /// <summary>
        /// Rules go to a plain IRuleManager and keep their own sink, priority, accept flag,
        /// acknowledgement setting and context. Their notification types are converted to strings
        /// for the set.
        /// </summary>
        public async Task LoadRules(Guid tenantId, IRuleManager ruleManager, int? partitionId = null) {
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase(tenantId);
            var query = db.NotificationRules.AsQueryable();
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId.Value);
            var timer = Stopwatch.StartNew();
            var rules = await query.ToListAsync();
            _log.LogDebug("Loading {0} notification rules for {1}", rules.Count(), partitionId != null ? $"Partition {partitionId}" : $"Tenant {tenantId}");
            foreach (var rule in rules) {
                try {
                    var expressionBuilder = ExpressionHelper.GetParser(db, rule.NotificationTypes);

                    ruleManager.AddRule(tenantId, new PartitionedNotificationRule(tenantId, rule.Id.ToString(), expressionBuilder.Parse(rule.Expression), rule.DestinationSinkId, rule.PartitionId, rule.StartTime, rule.EndTime) {
                        DayOfWeek = (DayOfWeekMultiSelection)rule.DayOfWeek, Priority = rule.Priority, Accept = rule.Accept, OwnerId = rule.OwnerId, DestinationId = rule.DestinationId, NotificationTypes = new HashSet<string>(rule.NotificationTypes.Select(a => a.ToString())), SetRequiresAck = rule.SetRequiresAck, Context = rule.Context
                    });
                } catch (ArgumentOutOfRangeException) {
                } catch (Exception e) {
                    _log.LogError(e, "Failed to load rule {0}: {1}", rule.Id, e.InnerException?.Message ?? e.Message);
                }
            }
            timer.Stop();
            _log.LogDebug("Loaded {0} notification rules in {1}ms", rules.Count(), timer.ElapsedMilliseconds);
        }

        /// <summary>
        /// Camera rules go to the metadata manager with the fixed destination "CAMERA" and are
        /// otherwise filled in like styles.
        /// </summary>
        public async Task LoadLiveCameraRules(Guid tenantId, IRuleMetadataManager ruleManager, int? partitionId = null) {
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase(tenantId);
            var query = db.LiveCameraRules.AsQueryable();
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId.Value);
            var timer = Stopwatch.StartNew();
            var rules = await query.ToListAsync();
            // Unlike styles and rules, an empty result returns at once, so neither debug message
            // is written.
            if (rules.Count() == 0) return;
            _log.LogDebug("Loading {0} camera rules for {1}", rules.Count(), partitionId != null ? $"Partition {partitionId}" : $"Tenant {tenantId}");
            foreach (var rule in rules) {
                try {
                    var expressionBuilder = ExpressionHelper.GetParser(db, rule.NotificationTypes);
                    ruleManager.AddRule(tenantId, new PartitionedNotificationMetadataRule(tenantId, rule.Id.ToString(), expressionBuilder.Parse(rule.Expression), "CAMERA", rule.PartitionId, rule.StartTime, rule.EndTime) {
                        OwnerId = rule.AdministratorId.ToString(), DayOfWeek = (DayOfWeekMultiSelection)rule.DayOfWeek, NotificationTypes = new HashSet<string>(rule.NotificationTypes), DestinationId = rule.AdministratorId.ToString()
                    });
                } catch (ArgumentOutOfRangeException) {
                } catch (Exception e) {
                    _log.LogError(e, "Failed to load camera rule {0}: {1}", rule.Id, e.InnerException?.Message ?? e.Message);
                }
            }
            timer.Stop();
            _log.LogDebug("Loaded {0} camera rules in {1}ms", rules.Count(), timer.ElapsedMilliseconds);
        }

        /// <summary>
        /// Alert rules skip expression parsing: each whole entity, with its requirements, is handed
        /// to the PartitionedAlertRule constructor.
        /// </summary>
        public async Task LoadAlertRules(Guid tenantId, IAlertRuleManager ruleManager, int? partitionId = null) {
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase(tenantId);
            // Rows with a DeletedOn value are excluded, and Requirements is eager-loaded so the
            // requirements arrive with each row in the same query.
            var query = db.AlertRules.Include("Requirements").Where(e => !e.DeletedOn.HasValue).AsQueryable();
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId.Value);
            var timer = Stopwatch.StartNew();
            var rules = await query.ToListAsync();
            // An empty result returns before logging, as for camera rules.
            if (rules.Count() == 0) return;
            _log.LogDebug("Loading {0} alert rules for {1}", rules.Count(), partitionId != null ? $"Partition {partitionId}" : $"Tenant {tenantId}");
            foreach (var rule in rules) {
                try {
                    ruleManager.AddRule(tenantId, new PartitionedAlertRule(rule));
                } catch (ArgumentOutOfRangeException) {
                } catch (Exception e) {
                    _log.LogError(e, "Failed to load alert rule {0}: {1}", rule.Id, e.InnerException?.Message ?? e.Message);
                }
            }
            timer.Stop();
            _log.LogDebug("Loaded {0} alert rules in {1}ms", rules.Count(), timer.ElapsedMilliseconds);
        }
    }
}

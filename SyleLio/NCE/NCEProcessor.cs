/*
 * Runs each notification through a fixed pipeline for its tenant: assign a fresh id, choose an
 * alert rule, evaluate routing rules, evaluate metadata rules, then resolve and execute output
 * sinks. A ProcessedNotification context carries the notification, the tenant and every
 * intermediate result, and the same instance is handed to every sink. Rules and sinks are fetched
 * from the shared managers on every call, so changes to them take effect from the next
 * notification. A batch is processed concurrently, with one task per notification.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.NCE.Alerts;
using ProtectorNet.NCE.Common;

namespace ProtectorNet.NCE
{
    public class NCEProcessor : INotificationProcessor
    {
        private readonly INotificationRuleProcessor _ruleProcessor;
        private readonly IRuleManager _ruleManager;
        private readonly ISinkManager _sinkManager;
        private readonly IRuleMetadataManager _metadataRuleManager;
        private readonly INotificationMetadataProcessor _metadataProcessor;
        private readonly ILogger<NCEProcessor> _log;
        private readonly IAlertRuleManager _alertRuleManager;
        private readonly IAlertRuleProcessor _alertRuleProcessor;

        public NCEProcessor(INotificationRuleProcessor ruleProcessor, INotificationMetadataProcessor metadataProcessor, IRuleManager ruleManager, 
            IRuleMetadataManager metadataRuleManager, ISinkManager sinkManager, ILogger<NCEProcessor> log)
        {
            _ruleProcessor = ruleProcessor;
            _ruleManager = ruleManager;
            _sinkManager = sinkManager;
            _metadataProcessor = metadataProcessor;
            _metadataRuleManager = metadataRuleManager;

            _log = log;
        }

        public NCEProcessor(ILogger<NCEProcessor> log,
            INotificationRuleProcessor ruleProcessor, IAlertRuleManager alertRuleManager, 
            IAlertRuleProcessor alertRuleProcessor,
            INotificationMetadataProcessor metadataProcessor, IRuleManager ruleManager, 
            IRuleMetadataManager metadataRuleManager, ISinkManager sinkManager)
        {
            _ruleProcessor = ruleProcessor;
            _ruleManager = ruleManager;
            _sinkManager = sinkManager;
            _metadataProcessor = metadataProcessor;
            _metadataRuleManager = metadataRuleManager;
            _alertRuleManager = alertRuleManager;
            _alertRuleProcessor = alertRuleProcessor;

            _log = log;
        }

        public Task Process<T>(Guid tenantId, IEnumerable<T> notifications)
                        where T : class, IProcessableNotification
        {
            // Count() enumerates the sequence once for the log line and Select enumerates it
            // again, so a lazily generated sequence is produced twice.
            _log.LogDebug($"Processing {notifications.Count()} for tenant {tenantId}");
            // All notifications start without waiting for one another; the returned task completes
            // when every one has finished and faults if any Process call throws.
            return Task.WhenAll(notifications.Select(notification => Process(tenantId, notification)));
        }

        public async Task Process<T>(Guid tenantId, T notification)
                        where T : class, IProcessableNotification
        {
            // A null entry in a batch is skipped instead of failing the whole batch.
            if (notification == null)
                return;

            // Assign a unique ID to the notification
            // this is done so that in routing (and tracking) that we can distinguish between notifications that may have the same content
            notification.UniqueId = Guid.NewGuid();

            // The id is assigned before this check, so a notification gets a UniqueId even when no
            // sinks are registered and nothing else happens.
            if (!_sinkManager.HasSinks)
                return;

            _log.LogDebug($"Processing notification for tenant {tenantId}. Assigned Id {notification.UniqueId}");

            var notificationContext = new ProcessedNotification()
            {
                Notification = notification,
                OnSaved = new TaskCompletionSource<long>(),
                TenantId = tenantId,
            };

            // Alert rules are evaluated before routing rules, so RequiresAck is already set when
            // the sinks receive the notification; a null result from the alert processor means no
            // alert rule applied.
            var alertRules = _alertRuleManager != null ? await _alertRuleManager.GetRules(tenantId) : null;

            if (alertRules != null && alertRules.Count() > 0)
            {
                notificationContext.AlertRule = _alertRuleProcessor.Process(tenantId, alertRules, notification);

                if (notificationContext.AlertRule != null)
                    notification.RequiresAck = true;
            }

            var rules = await _ruleManager.GetRules(tenantId);
            // Without routing rules the notification goes nowhere: metadata rules are not
            // evaluated and no sink runs.
            if (rules.Any())
            {
                _log.LogDebug($"Found {rules.Count()} to process for tenant {tenantId}");
                notificationContext.RuleResults = _ruleProcessor.Process(tenantId, rules, notification);

                var metaDataRules = await _metadataRuleManager.GetRules(tenantId);
                notificationContext.MetadataResults = _metadataProcessor.Process(tenantId, metaDataRules, notification);
                // Only results keyed "_system", which come from rules with no owner, are merged
                // into the notification's own Metadata; owner-specific results stay in
                // MetadataResults for sinks to read. The sink lookup that follows uses the text
                // before the first '/' of each matching rule key, so a key "email/acme" selects
                // sinks for "email", and a key without '/' is used whole.
                notification.Metadata.AddRange(notificationContext.MetadataResults.Results.Where(e => e.Key == "_system").SelectMany(e => e.Value));

                // from the list of results - find a sink that s valid for the list of results provided
                var sinkFactories = _sinkManager.FindSinks(notificationContext.RuleResults.Results.Keys.Select(a => a.Split('/').First())).ToList();

                if (sinkFactories == null)
                {
                    _log.LogWarning($"No Sink factories found matching {notificationContext.RuleResults.Results.Keys}");
                    return;
                }

                // The Camera sink is added whenever the merged metadata contains ptz, record or
                // snapshot, even if no routing rule selected it.
                if (notification.Metadata.Contains("ptz") || notification.Metadata.Contains("record") || notification.Metadata.Contains("snapshot"))
                {
                    var cameraFactory = _sinkManager.FindSinkById("Camera");
                    if (!sinkFactories.Contains(cameraFactory))
                        sinkFactories.Add(cameraFactory);
                }

                List<INotificationSink> sinks = new List<INotificationSink>();
                foreach (var factory in sinkFactories)
                {
                    // Each factory yields a tenant-specific sink; a null or disabled one is
                    // dropped and never executes.
                    var sink = await factory.Get(tenantId);
                    if (sink != null && !sink.Disabled)
                        sinks.Add(sink);
                }

                // Sinks run one at a time in ascending Priority, lowest first, and each finishes
                // before the next starts.
                foreach (var sink in sinks.OrderBy(a => a.Priority))
                {
                    try
                    {
                        await sink.Execute(notificationContext);
                    }
                    catch (Exception ex)
                    {
                        // A failing sink is only logged, so later sinks still run and the caller
                        // never sees the exception.
                        _log.LogError(ex, "Failed to send to sink " + sink.SinkType + " with error " + ex.Message);
                    }
                }
            }
            else
            {
                _log.LogWarning("Tenant has no rules defined");           
            }
        }
    }
}

using ProtectorNet.NCE.Alerts;

using Microsoft.Extensions.Logging;

namespace ProtectorNet.NCE;

/// <summary>
/// Routes one notification through alert rules, routing rules, metadata rules and then every
/// enabled sink named by the routing results.
/// </summary>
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

    public NCEProcessor(INotificationRuleProcessor ruleProcessor,
        INotificationMetadataProcessor metadataProcessor,
        IRuleManager ruleManager,
        IRuleMetadataManager metadataRuleManager, 
        ISinkManager sinkManager,
        ILogger<NCEProcessor> log )
    {
        _ruleProcessor = ruleProcessor;
        _ruleManager = ruleManager;
        _sinkManager = sinkManager;
        _metadataProcessor = metadataProcessor;
        _metadataRuleManager = metadataRuleManager;
        _log = log;
    }
    /// <summary>
    /// Only this constructor sets the alert manager and processor; when the other one is used both
    /// stay null and the alert step is skipped.
    /// </summary>
    public NCEProcessor(ILogger<NCEProcessor> log,INotificationRuleProcessor ruleProcessor, IAlertRuleManager alertRuleManager, IAlertRuleProcessor alertRuleProcessor,
        INotificationMetadataProcessor metadataProcessor,
        IRuleManager ruleManager,
        IRuleMetadataManager metadataRuleManager,
        ISinkManager sinkManager)
    {
        _ruleProcessor = ruleProcessor;
        _ruleManager = ruleManager;
        _sinkManager = sinkManager;
        _metadataProcessor = metadataProcessor;
        _metadataRuleManager = metadataRuleManager;
        _alertRuleManager = alertRuleManager;
        _alertRuleProcessor=alertRuleProcessor;
        _log = log;
    }

    /// <summary>
    /// All notifications are processed concurrently and the returned task completes when every one
    /// has finished.
    /// </summary>
    public Task Process<T>(Guid tenantId, IEnumerable<T> notifications) where T : class, IProcessableNotification
    {
        _log.LogDebug($"Processing {notifications.Count()} for tenant {tenantId}");

        return Task.WhenAll(notifications.Select(notification => Process<T>(tenantId, notification)));
    }


    public async Task Process<T>(Guid tenantId, T notification) where T : class, IProcessableNotification
    {
        if (notification == null)
            return;

        // This id only labels the log line and is not attached to the notification.
        var tempNotId = Guid.NewGuid();
        _log.LogDebug($"Processing notification for tenant {tenantId}. Assigned Id {tempNotId}");
        // If no sinks are defined then there is nothing to process!
        if (_sinkManager.HasSinks==false)
            return;

        IAlertRule? alertRule=null;
        // The alert rule is found before routing, but RequiresAck is only set when the tenant also
        // has routing rules.
        if (_alertRuleManager != null && _alertRuleProcessor != null)
        {
            var alertRules = await _alertRuleManager.GetRules(tenantId);
            if (alertRules.Count() > 0)
                alertRule = _alertRuleProcessor.Process<T>(tenantId, alertRules, notification);
        }

        // get rules defined by user
        var rules = await _ruleManager.GetRules(tenantId);

        if (rules.Any())
        {
            _log.LogDebug($"Found {rules.Count()} to process for tenant {tenantId}");

            // Result keys are either a sink type, or a sink type and context joined by '/'; for
            // example "database/audit" names sink "database" with context "audit".
            RuleProcessorResult? ruleResults = _ruleProcessor.Process(tenantId, rules, notification);
         
            // Need to mark the notification as requiring ACK
            if (alertRule != null)
                notification.RequiresAck = true;
            // build a list of sinks that are configured in the rules
            // and compile it into a unique list of sink types
            IEnumerable<INotificationSinkFactory>? sinkFactories = _sinkManager.FindSinks(ruleResults.Results.Keys.Select(a => a.Split('/').First()));
            if (sinkFactories == null)
            {
                _log.LogWarning($"No Sink factories found matching {ruleResults.Results.Keys}");
                return;
            }

            //  Now rule contains Sink Type, Sink context and destination for processing
            //  We need to ensure that notificaitons arrive at the proper destination
            // Apply meta data

            var metaDataRules = await _metadataRuleManager.GetRules(tenantId);
            MetadataRuleProcessorResult metadataResults = _metadataProcessor.Process<T>(tenantId, metaDataRules, notification);

            // Only metadata from rules without an owner lands under "_system" and is copied onto
            // the notification; owner-specific metadata is only handed to the sinks.
            notification.Metadata.AddRange(metadataResults.Results.Where(e => e.Key == "_system").SelectMany(e => e.Value));

            List<INotificationSink> sinks = new List<INotificationSink>();
            // Build the collection of sinks
            foreach (var factory in sinkFactories)
            {
                var sink = await factory.Get(tenantId);
                // A factory may return null or a disabled sink for a tenant; both are skipped
                // without logging.
                if (sink != null && !sink.Disabled )
                    sinks.Add(sink);
            }

            // Sinks run one after another in ascending priority; a failure in one is logged and
            // the loop moves on to the next.
            foreach (var sink in sinks.OrderBy(a => a.Priority))
            {
                try
                {
                    // Check if if we need to send it to another context
                    // Note context exists for database, log,realtime and more..
                    bool contextMode = ruleResults.Results.Keys.Where(a => a.StartsWith(sink.SinkType.ToLower()+"/"))
                                                            .Any();
                    // Send to context (Eg. database or log and realtime)
                    if (contextMode)
                    {
                        var contexts = ruleResults.Results.Keys.Where(a => a.StartsWith(sink.SinkType.ToLower()+ "/"))
                                                            .Select(a => a.Split('/').Last());
                        foreach (var context in contexts)
                        {
                            await sink.Execute(tenantId, notification, ruleResults.Results[sink.SinkType.ToLower() + "/" + context], metadataResults.Results, context);
                        }


                    }

                    // Check if sink has no context i.e tree level send
                    // Note context exists for database, log,realtime and more..
                    if (ruleResults.Results.Keys.Contains(sink.SinkType.ToLower()))
                        await sink.Execute(tenantId, notification, ruleResults.Results[sink.SinkType.ToLower()], metadataResults.Results, context: null,alertRule: sink.SinkType.ToLower()=="database"? alertRule:null);
                    
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, $"Failed to send to sink {sink.SinkType} with error {ex.Message}");
                }
            }

        }
        else
        {
            _log.LogWarning($"Tenant has no rules defined");
        }
    }
}

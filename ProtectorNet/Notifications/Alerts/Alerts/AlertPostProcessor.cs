/*
 * Sends a matched alert to its output sinks, but only if the sink manager has any sinks. It first
 * looks up the "signalr" sink factory, then the "email" factory if the rule sets EmailRecipients.
 * It gets a sink for the tenant from each factory and executes it in turn. A missing factory or a
 * null sink skips only that step.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Alerts;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Notifications.Alerts.Alerts
{
    public class AlertPostProcessor : IPostProcessor
    {
        protected readonly ILogger<AlertPostProcessor> logger;
        protected readonly ISinkManager sinkManager;

        public AlertPostProcessor(ILogger<AlertPostProcessor> logger, ISinkManager sinkManager)
        {
            this.logger = logger;
            this.sinkManager = sinkManager;
        }

        public async void Process<T>(Guid tenantId, T notification, IReadOnlyDictionary<string, IEnumerable<string>> metadataResults, IAlertRule alertRule) where T : class, IProcessableNotification
        {
            if (!sinkManager.HasSinks)
                return;
            
            try
            {
                // Save To SignalR repository
                var signalRFactory = sinkManager.FindSinkById("signalr");
                if (signalRFactory != null)
                {
                    var signalR = await signalRFactory.Get(tenantId);
                    // Both sinks get an empty rule-result dictionary and null for the fifth
                    // argument, so only metadataResults and alertRule carry the match details.
                    if (signalR != null)
                        await signalR.Execute(tenantId, notification, new Dictionary<string, RuleResult>(), metadataResults, null, alertRule);
                }

                // Send Email
                if (alertRule.EmailRecipients)
                {
                    var emailFactory = sinkManager.FindSinkById("email");
                    if (emailFactory != null)
                    {
                        var emailSink = await emailFactory.Get(tenantId);
                        if (emailSink != null)
                            await emailSink.Execute(tenantId, notification, new Dictionary<string, RuleResult>(), metadataResults, null, alertRule);
                    }
                }
            }
            catch (Exception ex)
            {
                // One handler covers both steps, so a SignalR failure also skips the email step;
                // only the message is logged.
                logger.LogError("Error while performing alert post processing: " + ex.Message);
            }
        }
    }
}

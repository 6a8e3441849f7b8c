/*
 * Output target for processed notifications that exposes its type, disabled and initialized state,
 * queue depth and priority, with Init and Shutdown managing its lifetime.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.NCE.Alerts;

namespace ProtectorNet.NCE
{
    public interface INotificationSink
	{
        string SinkType { get; }
        bool Disabled { get; }
        bool IsInitialized { get; }
        int QueueDepth { get; }
        int Priority { get; }

        Task Init();
        Task Shutdown(bool finishWork);
		/// <summary>
		/// Delivers one notification together with rule and metadata results keyed by string;
		/// context and alert rule default to null.
		/// </summary>
		Task Execute(
            Guid tenantId,
			IProcessableNotification notification,
            IReadOnlyDictionary<string, RuleResult> ruleResults,
            IReadOnlyDictionary<string,IEnumerable<string>> metadataResults,
            string context = null,
			IAlertRule alertRule = null);
	}
}

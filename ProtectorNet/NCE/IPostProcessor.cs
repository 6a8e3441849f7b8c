/*
 * Synchronous step run on a tenant's notification with its metadata results and an alert rule.
 */
using ProtectorNet.NCE.Alerts;
using System;
using System.Collections.Generic;

namespace ProtectorNet.NCE
{
    public interface IPostProcessor
	{
		void Process<T>(
			Guid tenantId, 
			T notification, 
			IReadOnlyDictionary<string, IEnumerable<string>> metadataResults, 
			IAlertRule alertRule) where T : class, IProcessableNotification;
	}
}

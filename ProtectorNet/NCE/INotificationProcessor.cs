/*
 * Asynchronous entry point that processes either one notification or a sequence of notifications
 * for a tenant.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.NCE
{
    public interface INotificationProcessor
	{
		Task Process<T>(Guid tenantId, T notification) where T : class, IProcessableNotification;

		Task Process<T>(Guid tenantId, IEnumerable<T> notifications) where T : class, IProcessableNotification;
	}
}

/*
 * Produces a sink for a given tenant, identified by SinkId.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.NCE
{
    public interface INotificationSinkFactory
	{
        string SinkId { get; }
		Task<INotificationSink> Get(Guid tenantId);
	}
}

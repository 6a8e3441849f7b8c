/*
 * Supplies a sink instance per tenant, identified by SinkId.
 */
using ProtectorNet.CommonActors;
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

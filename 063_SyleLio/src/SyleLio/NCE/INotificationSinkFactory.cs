/*
 * Supplies a sink instance per tenant, identified by SinkId.
 */
using SyleLio.CommonActors;
using System;
using System.Threading.Tasks;

namespace SyleLio.NCE
{
    public interface INotificationSinkFactory
    {
        string SinkId { get; }

        Task<INotificationSink> Get(Guid tenantId);
    }
}

/*
 * Outgoing push delivery contract: a broadcast to all administrators of a tenant partition, or
 * targeted sends to one administrator or one subscription, each carrying a message type and a data
 * list. The sink uses SendAll for wildcard alerts and calls SendAdmin once for each resolved
 * administrator.
 */
using System.Collections.Generic;
using System.Threading.Tasks;


namespace ProtectorNet.WebPush
{
    public interface IWebPushMessageQueue
    {
        bool IsInitialized { get; }

        Task SendAll(System.Guid tenantId, int customerId, int partitionId, string messageType, List<object> data);
        Task SendAdmin(System.Guid tenantId, int customerId, int partitionId, int administratorId, string messageType, List<object> data);
        Task SendAdmin(System.Guid tenantId, int customerId, int administratorId, string messageType, List<object> data);
        Task SendSubcription(System.Guid tenantId, int customerId, int subscriptionId, string messageType, List<object> data);
    }
}

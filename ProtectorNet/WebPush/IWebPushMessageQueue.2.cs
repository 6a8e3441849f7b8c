/*
 * Declares asynchronous sends of web push messages, each given a message type string and a list of
 * payload objects, addressed by tenant and customer plus a partition, administrator or
 * subscription id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.WebPush {
    public interface IWebPushMessageQueue {
        bool IsInitialized { get; }
        Task SendAll(Guid tenantId, int customerId, int partitionId, string messageType, List<object> data);
        Task SendAdmin(Guid tenantId, int customerId, int partitionId, int administratorId,
            string messageType, List<object> data);
        /// <summary>
        /// Differs from the overload above only by omitting the partition id.
        /// </summary>
        Task SendAdmin(Guid tenantId, int customerId, int administratorId,
            string messageType, List<object> data);
        Task SendSubcription(Guid tenantId, int customerId, int subscriptionId, string messageType, List<object> data);
    }
}

/*
 * Declares asynchronous lookups of web push administrator ids and subscriptions, scoped by tenant
 * and narrowed by partition, administrator or both, plus fetching and deleting one subscription.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.Db;

namespace ProtectorNet.WebPush {
    public interface IWebPushDataManager {
        Task<IEnumerable<int>> GetWebPushAdministrators(Guid tenantId, int partitionId);
        Task<IEnumerable<AdministratorPushSubscription>> GetPushSubscriptions(Guid tenantId,
            int partitionId);
        Task<IEnumerable<AdministratorPushSubscription>> GetPushSubscriptions(Guid tenantId, int partitionId,
            int adminId);
        Task<IEnumerable<AdministratorPushSubscription>> GetPushSubscriptionsForAdmin(Guid tenantId,
            int adminId);
        Task<AdministratorPushSubscription> GetPushSubscription(Guid tenantId, int subscriptionId);
        /// <summary>
        /// Unlike the single-subscription lookup above, deletion also takes an administrator id.
        /// </summary>
        Task DeletePushSubscription(Guid tenantId, int adminId, int subscriptionId);
    }
}

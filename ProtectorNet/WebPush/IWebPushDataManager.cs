/*
 * Data access for web push: which administrators of a tenant partition receive web push, and
 * lookup and deletion of their browser push subscriptions by partition, administrator or
 * subscription id. The sink uses GetWebPushAdministrators as the full recipient list when a
 * "_system" allow rule applies.
 */
using ProtectorNet.Db;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.WebPush
{
    public interface IWebPushDataManager
    {
        Task<IEnumerable<int>> GetWebPushAdministrators(System.Guid tenantId, int partitionId);
        Task<IEnumerable<AdministratorPushSubscription>> GetPushSubscriptions(System.Guid tenantId, int partitionId);
        Task<IEnumerable<AdministratorPushSubscription>> GetPushSubscriptions(System.Guid tenantId, int partitionId, int adminId);
        Task<IEnumerable<AdministratorPushSubscription>> GetPushSubscriptionsForAdmin(System.Guid tenantId, int adminId);
        Task<AdministratorPushSubscription> GetPushSubscription(System.Guid tenantId, int subscriptionId);
        Task DeletePushSubscription(System.Guid tenantId, int adminId, int subscriptionId);
    }
}

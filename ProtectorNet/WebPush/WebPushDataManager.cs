/*
 * Reads administrators and push subscriptions for a tenant. Repeated reads are served from the
 * tenant cache for ten minutes, and a cache miss falls back to the tenant's database. Every method
 * first locates the tenant's MainDatabaseContext, then checks a "WebPush::"-prefixed key. Null
 * results are not cached, so they are queried again on the next call. DeletePushSubscription
 * clears every key that might hold the deleted subscription before removing it from the database,
 * keeping the cached lists in step with the send path that reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Database.SQL;
using ProtectorNet.CacheTools;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.WebPush
{
    public class WebPushDataManager : IWebPushDataManager
    {
        readonly ITenantCacheClient _tenantCacheClient;
        readonly ITenantDatabaseLocator _dbLocator;
        readonly IDatabaseOperations _dbOperations;
        /// <summary>
        /// Lifetime of every cached entry: ten minutes.
        /// </summary>
        readonly TimeSpan EXPIRE_VALUES_IN = new TimeSpan(0, 10, 0);

        public WebPushDataManager(ITenantCacheClient tenantCacheClient, ITenantDatabaseLocator dbLocator, IDatabaseOperations dbOperations)
        {
            _tenantCacheClient = tenantCacheClient;
            _dbOperations = dbOperations;
            _dbLocator = dbLocator;
        }

        /// <summary>
        /// Return a collection of subscriptions for administrators associated with webpush for a given
        /// tenant database
        /// </summary>
        public async Task<IEnumerable<int>> GetWebPushAdministrators(Guid tenantId, int partitionId)
        {
            using MainDatabaseContext db = await _dbLocator.LocateDatabase(tenantId);
            
            string uniqueKey = "WebPush::AdminList";

            IEnumerable<int> cachedResult = _tenantCacheClient.Get<IEnumerable<int>>(tenantId, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            IEnumerable<int> adminList = await _dbOperations.QueryWebPushAdministrators(db.Database.GetDbConnection(), partitionId);

            // A null list is not stored. An empty list is stored and returned for the full ten
            // minutes.
            if (adminList != null)
                _tenantCacheClient.Set<IEnumerable<int>>(tenantId, uniqueKey, adminList, EXPIRE_VALUES_IN);

            return adminList;
        }

        /// <summary>
        /// Return all push subscriptions associated with a web push partition within a given environment/tenant
        /// </summary>
        public async Task<IEnumerable<AdministratorPushSubscription>> GetPushSubscriptions(Guid tenantId, int partitionId)
        {
            using MainDatabaseContext db = await _dbLocator.LocateDatabase(tenantId);
            
            // Example: partition 4 gives "WebPush::Subscriptions::Partition::4".
            // DeletePushSubscription clears all keys of this form by prefix.
            string uniqueKey = "WebPush::Subscriptions::Partition::" + partitionId;

            List<AdministratorPushSubscription> cachedResult = _tenantCacheClient.Get<List<AdministratorPushSubscription>>(tenantId, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            IEnumerable<AdministratorPushSubscription> subscriptions = await _dbOperations.QueryPushSubscriptions(db.Database.GetDbConnection(), partitionId);

            if (subscriptions != null)
                _tenantCacheClient.Set<IEnumerable<AdministratorPushSubscription>>(tenantId, uniqueKey, subscriptions, EXPIRE_VALUES_IN);

            return subscriptions;
        }
        
        /// <summary>
        /// Return all push subscriptions for an admin within an environment/tenant.
        /// </summary>
        public async Task<IEnumerable<AdministratorPushSubscription>> GetPushSubscriptionsForAdmin(Guid tenantId, int adminId)
        {
            using MainDatabaseContext db = await _dbLocator.LocateDatabase(tenantId);
            
            string uniqueKey = "WebPush::Subscriptions::Admin::" + adminId;

            List<AdministratorPushSubscription> cachedResult = _tenantCacheClient.Get<List<AdministratorPushSubscription>>(tenantId, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            // Unlike the other reads, this goes through EF Core directly. It keeps only
            // subscriptions that are not soft-deleted and not disabled, and whose administrator
            // has no DeletedOn date.
            List<AdministratorPushSubscription> subscriptions = await db.PushSubscriptions
                .FilterSoftDeleted()
                .Where(e => e.AdministratorId == adminId && !e.Disabled && e.Administrator.DeletedOn == null)
                .ToListAsync();

            // ToListAsync always returns a list, possibly empty, so this result is always cached.
            if (subscriptions != null)
                _tenantCacheClient.Set<List<AdministratorPushSubscription>>(tenantId, uniqueKey, subscriptions, EXPIRE_VALUES_IN);
            
            return subscriptions;
        }


        /// <summary>
        /// Return all push subscriptions for an admin within a given partition on a given tenant/environment.
        /// </summary>
        public async Task<IEnumerable<AdministratorPushSubscription>> GetPushSubscriptions(Guid tenantId, int partitionId, int adminId)
        {
            using MainDatabaseContext db = await _dbLocator.LocateDatabase(tenantId);
            
            // Example: admin 7 in partition 4 gives "WebPush::Subscriptions::Admin::7::4". That
            // key shares the "...Admin::7" prefix that DeletePushSubscription clears.
            string uniqueKey = "WebPush::Subscriptions::Admin::" + adminId + "::" + partitionId;

            List<AdministratorPushSubscription> cachedResult = _tenantCacheClient.Get<List<AdministratorPushSubscription>>(tenantId, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            IEnumerable<AdministratorPushSubscription> subscriptions =
                await _dbOperations.QueryPushSubscriptionsByAdministrator(
                    db.Database.GetDbConnection(),
                    partitionId,
                    adminId);

            if (subscriptions != null)
                _tenantCacheClient.Set<IEnumerable<AdministratorPushSubscription>>(tenantId, uniqueKey, subscriptions, EXPIRE_VALUES_IN);
            
            return subscriptions;
        }

        /// <summary>
        /// Return the push subscription details for a given subscription
        /// </summary>
        public async Task<AdministratorPushSubscription> GetPushSubscription(Guid tenantId, int subscriptionId)
        {
            using MainDatabaseContext db = await _dbLocator.LocateDatabase(tenantId);
            
            string uniqueKey = "WebPush::Subscriptions::Subscription::" + subscriptionId;

            AdministratorPushSubscription cachedResult = _tenantCacheClient.Get<AdministratorPushSubscription>(tenantId, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            AdministratorPushSubscription subscription = await _dbOperations.QueryPushSubscription(db.Database.GetDbConnection(), subscriptionId);

            // A subscription that is not found yields null, which is not cached, so each later
            // lookup queries again.
            if (subscription != null)
                _tenantCacheClient.Set<AdministratorPushSubscription>(tenantId, uniqueKey, subscription, EXPIRE_VALUES_IN);
            
            return subscription;
        }
        
        public async Task DeletePushSubscription(Guid tenantId, int adminId, int subscriptionId)
        {
            using MainDatabaseContext db = await _dbLocator.LocateDatabase(tenantId);
            
            // One prefix removal clears both the per-admin key "...Admin::7" and the
            // per-admin-and-partition keys such as "...Admin::7::4".
            _tenantCacheClient.RemoveStartingWith(tenantId, "WebPush::Subscriptions::Admin::" + adminId);
            // Every partition list for the tenant is cleared, because the deleted subscription's
            // partition is not known here.
            _tenantCacheClient.RemoveStartingWith(tenantId, "WebPush::Subscriptions::Partition::");
            _tenantCacheClient.Remove(tenantId, "WebPush::Subscriptions::Subscription::" + subscriptionId);
            _tenantCacheClient.Remove(tenantId, "WebPush::AdminList");

            
            // The cache entries above are already gone when this runs. If this call throws, the
            // next read simply reloads the lists from the database.
            await _dbOperations.DeletePushSubscription(db.Database.GetDbConnection(), adminId, subscriptionId);
        }
    }
}

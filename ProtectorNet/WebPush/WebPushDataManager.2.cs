/*
 * Reads and deletes a tenant's web push data, caching read results per tenant for ten minutes.
 * Each getter locates the tenant database and returns a cached value if present. Otherwise it
 * queries and caches a non-null result under a key built from the ids. A null result is never
 * cached, so it is fetched again on each call. DeletePushSubscription clears the cache keys a
 * deletion can affect, then deletes the row.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CacheTools;
using ProtectorNet.Db;
using ProtectorNet.Database.SQL;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebPush
{
    public class WebPushDataManager : IWebPushDataManager
    {
        /// <summary>
        /// Ten minutes; changes made other than through DeletePushSubscription can stay hidden by
        /// the cache for up to this long.
        /// </summary>
        private readonly TimeSpan EXPIRE_VALUES_IN = new TimeSpan(0, 10, 0);

        readonly ITenantCacheClient _tenantCacheClient;
        readonly ITenantDatabaseLocator _dbLocator;
        readonly IDatabaseOperations _dbOperations;

        public WebPushDataManager(ITenantCacheClient tenantCacheClient, ITenantDatabaseLocator dbLocator, IDatabaseOperations dbOperations)
        {
            _tenantCacheClient = tenantCacheClient;
            _dbOperations = dbOperations;
            _dbLocator = dbLocator;
        }

        public async Task<IEnumerable<int>> GetWebPushAdministrators(Guid tenantId, int partitionId)
        {
            // The database is located before the cache check, so a cache hit still costs this
            // lookup.
            var db = await _dbLocator.LocateDatabase(tenantId);

            var uniqueKey = "WebPush::AdminList";
            var cachedResult = _tenantCacheClient.Get<IEnumerable<int>>(tenantId, uniqueKey);
            if (cachedResult != null)
                return cachedResult;

            var adminList = await _dbOperations.QueryWebPushAdministrators(db.Database.GetDbConnection(), partitionId);
            
            if(adminList != null)
                _tenantCacheClient.Set(tenantId, uniqueKey, adminList, EXPIRE_VALUES_IN);

            return adminList;
        }

        public async Task<IEnumerable<AdministratorPushSubscription>> GetPushSubscriptions(Guid tenantId, int partitionId)
        {
            var db = await _dbLocator.LocateDatabase(tenantId);

            // One entry per partition; any subscription deletion drops every one of them.
            var uniqueKey = $"WebPush::Subscriptions::Partition::{partitionId}";
            var cachedResult = _tenantCacheClient.Get<List<AdministratorPushSubscription>>(tenantId, uniqueKey);
            if (cachedResult != null)
                return cachedResult;

            var subscriptions = await _dbOperations.QueryPushSubscriptions(db.Database.GetDbConnection(), partitionId);

            if(subscriptions != null)
                _tenantCacheClient.Set(tenantId, uniqueKey, subscriptions, EXPIRE_VALUES_IN);

            return subscriptions;
        }
        
        public async Task<IEnumerable<AdministratorPushSubscription>> GetPushSubscriptionsForAdmin(Guid tenantId, int adminId)
        {
            var db = await _dbLocator.LocateDatabase(tenantId);

            // Also the prefix of the admin-and-partition keys below, so DeletePushSubscription
            // clears both with one prefix call.
            var uniqueKey = $"WebPush::Subscriptions::Admin::{adminId}";
            var cachedResult = _tenantCacheClient.Get<List<AdministratorPushSubscription>>(tenantId, uniqueKey);
            if (cachedResult != null)
                return cachedResult;

            // Enabled subscriptions of this administrator whose administrator has no DeletedOn,
            // after FilterSoftDeleted. ToListAsync never returns null, so an empty list is cached
            // too.
            var subscriptions = await db.PushSubscriptions.FilterSoftDeleted()
                .Where(e => e.AdministratorId == adminId && !e.Disabled && e.Administrator.DeletedOn == null).ToListAsync();

            if(subscriptions != null)
                _tenantCacheClient.Set(tenantId, uniqueKey, subscriptions, EXPIRE_VALUES_IN);

            return subscriptions;
        }

        public async Task<IEnumerable<AdministratorPushSubscription>> GetPushSubscriptions(Guid tenantId, int partitionId, int adminId)
        {
            var db = await _dbLocator.LocateDatabase(tenantId);

            var uniqueKey = $"WebPush::Subscriptions::Admin::{adminId}::{partitionId}";
            var cachedResult = _tenantCacheClient.Get<List<AdministratorPushSubscription>>(tenantId, uniqueKey);
            if (cachedResult != null)
                return cachedResult;

            var subscriptions = await _dbOperations.QueryPushSubscriptionsByAdministrator(db.Database.GetDbConnection(), partitionId, adminId);

            if(subscriptions != null)
                _tenantCacheClient.Set(tenantId, uniqueKey, subscriptions, EXPIRE_VALUES_IN);

            return subscriptions;
        }

        public async Task<AdministratorPushSubscription> GetPushSubscription(Guid tenantId, int subscriptionId)
        {
            var db = await _dbLocator.LocateDatabase(tenantId);

            // Single-subscription entry, removed by id when that subscription is deleted.
            var uniqueKey = $"WebPush::Subscriptions::Subscription::{subscriptionId}";
            var cachedResult = _tenantCacheClient.Get<AdministratorPushSubscription>(tenantId, uniqueKey);
            if (cachedResult != null)
                return cachedResult;

            var subscription = await _dbOperations.QueryPushSubscription(db.Database.GetDbConnection(), subscriptionId);

            if(subscription != null)
                _tenantCacheClient.Set(tenantId, uniqueKey, subscription, EXPIRE_VALUES_IN);

            return subscription;
        }

        public async Task DeletePushSubscription(Guid tenantId, int adminId, int subscriptionId)
        {
            var db = await _dbLocator.LocateDatabase(tenantId);

            // The deleted subscription's partition is not known here, so the admin prefix and
            // every partition list are cleared, along with the single entry and the administrator
            // list.
            _tenantCacheClient.RemoveStartingWith(tenantId, $"WebPush::Subscriptions::Admin::{adminId}");
            _tenantCacheClient.RemoveStartingWith(tenantId, $"WebPush::Subscriptions::Partition::");
            _tenantCacheClient.Remove(tenantId, $"WebPush::Subscriptions::Subscription::{subscriptionId}");
            _tenantCacheClient.Remove(tenantId, $"WebPush::AdminList");

            await _dbOperations.DeletePushSubscription(db.Database.GetDbConnection(), adminId, subscriptionId);
        }
    }
}

/*
 * Answers the sink's customer and administrator lookups from a per-tenant cache, falling back to
 * the tenant's database. Each method builds a key from a fixed prefix and the id and returns a
 * cached hit if there is one. Otherwise it locates the tenant database, queries it, disposes the
 * context and caches a non-null result.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CacheTools;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Notifications
{
    public class NotificationDataManager : INotificationDataManager
    {
        private readonly ITenantCacheClient _cacheClient;
        /// <summary>
        /// Lifetime of every cache entry written here: ten minutes, so a changed address or
        /// partition membership can take that long to reach notifications.
        /// </summary>
        private readonly TimeSpan EXPIRE_VALUES_IN = new TimeSpan(0, 10, 0);
        private readonly IDatabaseOperations _databaseOperations;
        private readonly ITenantDatabaseLocator _dbLocator;

        public NotificationDataManager(ITenantCacheClient cacheClient, ITenantDatabaseLocator dbLocator, IDatabaseOperations databaseOperations)
        {
            _cacheClient = cacheClient;
            _dbLocator = dbLocator;
            _databaseOperations = databaseOperations;
        }

        public async Task<Customer> GetCustomer(Guid tenantId, int customerId)
        {
            // Distinct prefixes keep customer 5, administrator 5 and partition 5 in separate cache
            // entries within the same tenant.
            var uniqueKey = "Notification::Customer::" + customerId;
            var cachedResult = _cacheClient.Get<Customer>(tenantId, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using var db = await _dbLocator.LocateDatabase(tenantId);
            var customer = await _databaseOperations.QueryCustomer(db.Database.GetDbConnection(), customerId);

            // A null result is not cached, so a missing record is queried from the database on
            // every call.
            if (customer != null)
                _cacheClient.Set(tenantId, uniqueKey, customer, EXPIRE_VALUES_IN);

            return customer;
        }

        public async Task<Administrator> GetAdmin(Guid tenantId, int administratorId)
        {
            var uniqueKey = "Notification::Admin::" + administratorId;
            var cachedResult = _cacheClient.Get<Administrator>(tenantId, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using var db = await _dbLocator.LocateDatabase(tenantId);
            var admin = await _databaseOperations.QueryAdministrator(db.Database.GetDbConnection(), administratorId);

            if (admin != null)
                _cacheClient.Set(tenantId, uniqueKey, admin, EXPIRE_VALUES_IN);

            return admin;
        }

        public async Task<IEnumerable<Administrator>> GetAdminsByPartition(Guid tenantId, int partitionId)
        {
            // One entry holds the whole administrator list for a partition, so a new member is
            // left out until the entry expires.
            var uniqueKey = "Notification::Admins::" + partitionId;
            var cachedResult = _cacheClient.Get<List<Administrator>>(tenantId, uniqueKey);

            if (cachedResult != null)
                return cachedResult;

            using var db = await _dbLocator.LocateDatabase(tenantId);
            var admins = await _databaseOperations.QueryAdminsitratorsByPartition(db.Database.GetDbConnection(), partitionId);

            if (admins != null)
                _cacheClient.Set(tenantId, uniqueKey, admins, EXPIRE_VALUES_IN);

            return admins;
        }
    }
}

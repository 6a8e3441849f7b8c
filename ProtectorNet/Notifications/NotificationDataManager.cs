/*
 * Provides per-tenant cached lookups of customers and administrators for the e-mail sink. Each
 * method first checks the tenant cache under a fixed key. On a miss it opens the tenant's
 * database, runs the query and caches a non-null result for ten minutes. Null results are not
 * cached, so a missing record is queried again on every call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CacheTools;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Notifications
{
    public class NotificationDataManager: INotificationDataManager
    {
        private readonly ITenantCacheClient _cacheClient;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly ITenantDatabaseLocator _dbLocator;
        /// <summary>
        /// Ten-minute lifetime for every cached value, so a changed e-mail address can take up to
        /// that long to be used.
        /// </summary>
        private readonly TimeSpan EXPIRE_VALUES_IN = new TimeSpan(0, 10, 00);

        public NotificationDataManager(ITenantCacheClient cacheClient, ITenantDatabaseLocator dbLocator, IDatabaseOperations databaseOperations)
        {
            _cacheClient = cacheClient;
            _dbLocator = dbLocator;
            _databaseOperations = databaseOperations;
        }

        public async Task<Customer> GetCustomer(Guid tenantId, int customerId)
        {
            var uniqueKey = $@"Notification::Customer::{customerId}";
            var cachedResult = _cacheClient.Get<Customer>(tenantId, uniqueKey);
            if (cachedResult != null)
                return cachedResult;

            // The database context is disposed as soon as the query returns. Only the loaded
            // entity is kept and cached.
            using (var db = await _dbLocator.LocateDatabase(tenantId))
            {
                var customer = await _databaseOperations.QueryCustomer(db.Database.GetDbConnection(), customerId);
                    if (customer != null)
                        _cacheClient.Set(tenantId, uniqueKey, customer, EXPIRE_VALUES_IN);

                    return customer;
            }
        }

        public async Task<Administrator> GetAdmin(Guid tenantId, int administratorId)
        {
            var uniqueKey = $@"Notification::Admin::{administratorId}";
            var cachedResult = _cacheClient.Get<Administrator>(tenantId, uniqueKey);
            if (cachedResult != null)
                return cachedResult;

            using (var db = await _dbLocator.LocateDatabase(tenantId))
            {
                var admin = await _databaseOperations.QueryAdministrator(db.Database.GetDbConnection(), administratorId);
                if (admin != null)
                    _cacheClient.Set(tenantId, uniqueKey, admin, EXPIRE_VALUES_IN);

                return admin;
            }
        }

        public async Task<IEnumerable<Administrator>> GetAdminsByPartition(Guid tenantId, int partitionId)
        {
            // The cache client scopes keys by tenant, and the key text adds the partition id, so
            // partitions in different tenants never share an entry.
            var uniqueKey = $@"Notification::Admins::{partitionId}";
            var cachedResult = _cacheClient.Get<List<Administrator>>(tenantId, uniqueKey);
            if (cachedResult != null)
                return cachedResult;

            using (var db = await _dbLocator.LocateDatabase(tenantId))
            {
                var admins = await _databaseOperations.QueryAdminsitratorsByPartition(db.Database.GetDbConnection(), partitionId);
                if (admins != null)
                    _cacheClient.Set(tenantId, uniqueKey, admins, EXPIRE_VALUES_IN);

                return admins;
            }
        }
    }
}

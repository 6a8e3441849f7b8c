/*
 * Lookups the email sink uses to turn tenant-scoped customer, administrator and partition ids into
 * records.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.Db;

namespace ProtectorNet.Notifications
{
    public interface INotificationDataManager
    {
        Task<Customer> GetCustomer(Guid tenantId, int customerId);
        Task<Administrator> GetAdmin(Guid tenantId, int administratorId);
        Task<IEnumerable<Administrator>> GetAdminsByPartition(Guid tenantId, int partitionId);
    }
}

/*
 * Contract for fetching email settings per tenant and customer, and clearing a tenant's cached
 * settings.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.EmailConfig;

namespace ProtectorNet.EmailConfig
{
    public interface IEmailConfigManager
    {
        Task<EmailConfig> GetEmailConfiguration(Guid tenantId, int customerId);
        void ClearCache(Guid tenantId);
    }
}

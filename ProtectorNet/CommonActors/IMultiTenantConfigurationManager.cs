/*
 * Declares the tenant store contract: lookups by Guid or string id, by endpoint, MAC address or
 * integration id, plus add, update and remove operations that each return a TenantConfig and take
 * a save flag defaulting to true. It also exposes server address and dealer contact settings,
 * enumeration of all or only enabled tenants, an explicit Save, and a removal event.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.CommonActors
{
    public interface IMultiTenantConfigurationManager
    {
        string ServerAddress { get; set; }
        bool MultiTenantMode { get; }
        string DealerName { get; set; }
        string DealerPhone { get; set; }
        string DealerSite { get; set; }
        string DealerEmail { get; set; }
        void StartMonitor();
        Task<TenantConfig> FindTenant(string tenantId);
        Task<TenantConfig> FindTenant(Guid tenantId);
        Task Refresh(ICustomerInfo customer);
        Task<TenantConfig> AddTenant(TenantConfig tenant, bool save = true);
        Task<TenantConfig> UpdateTenant(TenantConfig updated, bool save = true);
        Task<TenantConfig> RemoveTenant(Guid id, bool save = true);
        /// <summary>
        /// Each lookup returns one TenantConfig for a key matched against its EndPoints,
        /// AssociatedMacAddresses or RENBELIXIntegrationIds.
        /// </summary>
        TenantConfig GetTenantConfigByEndpoint(string endpoint);
        TenantConfig GetTenantConfigByMAC(string panelMAC);
        TenantConfig GetTenantConfigByRENBELIXIntegrationId(string integrationId);
        TenantConfig GetDefaulTenant(ICustomerInfo customer);
        IEnumerable<TenantConfig> GetEnabledTenants();
        IEnumerable<TenantConfig> GetAllTenants();
        Task Save();
        /// <summary>
        /// Carries a Guid, the same key type RemoveTenant takes.
        /// </summary>
        event EventHandler<Guid> OnTenantRemove;
    }
}

/*
 * Caches one authentication config per tenant in a concurrent map, loaded from and saved to the
 * tenant's database. LoadTenant decrypts and deserialises the customer's stored key, or builds a
 * default with prohibited passwords when that key is empty. TryGetConfig only reads the map, so a
 * tenant has no config until LoadTenant has run for it. UpdateTenant encrypts a new config, stores
 * it on the customer row and swaps it into the map, but only for tenants already loaded.
 */
using System.Collections.Concurrent;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Auth
{
    public class AuthConfigManager : IAuthConfigManager
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogger<AuthConfigManager> _logger;
        private readonly ConcurrentDictionary<Guid, AuthConfig> _authConfig = new ConcurrentDictionary<Guid, AuthConfig>();

        public AuthConfigManager(IServiceScopeFactory serviceScopeFactory, ILogger<AuthConfigManager> logger)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
        }

        public bool TryGetConfig(Guid tenantId, out AuthConfig authConfig) => _authConfig.TryGetValue(tenantId, out authConfig);

        public async Task LoadTenant(Guid tenantId)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            // A new scope per call lets this singleton resolve scoped services such as the tenant
            // database locator.
            ITenantDatabaseLocator tenantDbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

            using MainDatabaseContext db = await tenantDbLocator.LocateDatabase(tenantId);
            {
                // With no customer row nothing is cached, and any earlier entry for the tenant
                // stays as it was.
                Customer customer = await db.Customers.FirstOrDefaultAsync();
        
                if (customer is Customer)
                {
                    AuthConfig config = new AuthConfig();

                    try
                    {
                        if (!string.IsNullOrEmpty(customer.AUKey))
                        {
                            config = JsonConvert.DeserializeObject<AuthConfig>(RijndaelEncrypter.Decrypt(customer.AUKey));
        
                            _logger.LogDebug("Loaded existing auth config from DB for tenant {0}", tenantId);
                        }
                        else
                        {
                            _logger.LogDebug("Loaded default auth config for tenant {0}", tenantId);
        
                            //password prohibited values
                            config.Local.ProhibitedPasswords = new List<string>()
                            {
                                "12345", "123456", "1234567", "12345678", "123456789", "123123", "password", "password1", "test123", "abc123",
                                "admin", "qwerty", "qwerty123", "demo", "demoadmin", Vendor.ProductName, Vendor.CompanyName, "admin"
                            };
        
                        }
                    }
                    catch (Exception ex)
                    {
                        // The default config is still cached here, but after a parse failure it
                        // lacks the prohibited password list, which is only set on the empty-key
                        // path.
                        _logger.LogError("Failed to parse auth config for tenant {0}, using default config: {1}", tenantId, ex.Message);
                    }

                    // Replaces any earlier entry, so a later LoadTenant refreshes the cache from
                    // the database.
                    _authConfig.AddOrUpdate(tenantId, config, (a, b) => config);
        
                }
            }
        }

        /// <summary>
        /// Does nothing, not even log, unless the tenant is already in the map.
        /// </summary>
        public async Task UpdateTenant(Guid tenantId, AuthConfig authConfig)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            ITenantDatabaseLocator tenantDbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using MainDatabaseContext db = await tenantDbLocator.LocateDatabase(tenantId);
            {
                if (_authConfig.TryGetValue(tenantId, out AuthConfig config))
                {
                    // SingleOrDefaultAsync throws if the tenant database holds more than one
                    // customer row.
                    Customer customer = await db.Customers.SingleOrDefaultAsync();
        
                    if (customer is Customer)
                    {
                        customer.AUKey = RijndaelEncrypter.Encrypt(JsonConvert.SerializeObject(authConfig));
        
                        // Swaps in the new config only if the cached value is still the one read
                        // above. Otherwise the map keeps that other value while the database still
                        // gets this one.
                        _authConfig.TryUpdate(tenantId, authConfig, config);
        
                        await db.SaveChangesAsync();
        
                        _logger.LogDebug("Successfully updated the auth config for tenant {0}", tenantId);
                    }
                }
            }

        }
    }
}

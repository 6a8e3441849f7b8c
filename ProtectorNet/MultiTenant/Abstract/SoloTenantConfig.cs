/*
 * Builds a single catch-all tenant from application configuration, with the MainDatabaseContext
 * connection string, Guid.Empty as its Id, and both flags set to true. Name and dealer details
 * come from the customer.
 */
using Microsoft.Extensions.Configuration;
using ProtectorNet.CommonActors;
using System;

namespace ProtectorNet.MultiTenant.Abstract
{
    public class SoloTenantConfig : TenantConfig
    {
        public SoloTenantConfig(IConfiguration config, ICustomerInfo customer)
        {
            ConnectionString = config.GetConnectionString("MainDatabaseContext");
            Id = Guid.Empty;
            Enabled = true;
            Activated = true;
            // With a null customer, Name, ServerAddress and the dealer fields stay null.
            if (customer != null)
            {
                Name = customer.Name;
                ServerAddress = customer.ServerAddress;
                DealerEmail = customer.DealerEmail;
                DealerName = customer.DealerName;
                DealerPhone = customer.DealerPhoneNumber;
                DealerSite = customer.DealerWebsite;
            }
            // Each of the three lists gets a single "*" entry instead of real values.
            AddEndpoint("*");
            AddMacAddress("*");
            AddIntegrationId("*");
        }
    }
}

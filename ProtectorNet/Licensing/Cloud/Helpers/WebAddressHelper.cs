/*
 * Sets the web address of the first customer in a tenant's own database, built from the tenant's
 * first endpoint and the configured hosted domain; it saves only when a customer exists.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.MultiTenant.Database;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Licensing.Cloud.Helpers
{
    public class WebAddressHelper : IWebAddressHelper
    {
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly CloudOptions _cloudOptions;

        public WebAddressHelper(CloudOptions cloudOptions, ITenantDatabaseLocator dbLocator)
        {
            _dbLocator = dbLocator;
            _cloudOptions = cloudOptions;
        }

        public async Task SetWebAddress(TenantConfig tenant)
        {
            using var context = await _dbLocator.LocateDatabase(tenant.Id);
            var customer = await context.Customers.FirstOrDefaultAsync();

            if (customer != null)
            {
                // The endpoint and HostedDomain are joined with no separator between them; an
                // empty EndPoints makes the index throw ArgumentOutOfRangeException.
                customer.WebAddress = $"https://{tenant.EndPoints.ToList()[0]}{_cloudOptions.HostedDomain}";
                await context.SaveChangesAsync();
            }
        }
    }

    public interface IWebAddressHelper
    {
        Task SetWebAddress(TenantConfig tenant);
    }
}

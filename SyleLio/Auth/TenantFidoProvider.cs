/*
 * Builds a Fido2 instance for one customer of a tenant, or returns null when that customer isn't
 * in the tenant database. The customer's WebAddress is used as the web address, or, if it is
 * empty, one is built from ServerAddress and the configured port. That address is the only allowed
 * origin, and its host is the server domain.
 */
using Fido2NetLib;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using System.Threading.Tasks;

namespace ProtectorNet.Auth;
public class TenantFidoProvider : ITenantFidoProvider
{
    private readonly IMetadataService _metadataService;
    private readonly ITenantDatabaseLocator _tenantDatabaseLocator;
    private readonly IPathLocator _pathLocator;
    private readonly WebServerOptions _webServerOptions;

    public TenantFidoProvider(IMetadataService metadataService, ITenantDatabaseLocator tenantDatabaseLocator, IPathLocator pathLocator, WebServerOptions webServerOptions)
    {
        _metadataService = metadataService;
        _tenantDatabaseLocator = tenantDatabaseLocator;
        _pathLocator = pathLocator;
        _webServerOptions = webServerOptions;
    }

    public async Task<IFido2?> GetFidoProvider(Guid tenantId, int customerId)
    {
        // The tenant database context is disposed when the method returns, after the customer has
        // been read.
        using var db = await _tenantDatabaseLocator.LocateDatabase(tenantId);

        var customer = await db.Customers.FirstOrDefaultAsync(e => e.Id == customerId);
        if (customer is null)
            return null;

        var webAddress = customer.WebAddress;
        if (string.IsNullOrEmpty(webAddress))
            webAddress = $"https://{customer.ServerAddress}:{_webServerOptions.Port}";

        // The Uri constructor throws UriFormatException if the address isn't an absolute URI.
        var uri = new Uri(webAddress);

        var config = new Fido2Configuration
        {
            ServerName = Vendor.ProductName,
            ServerIcon = webAddress + "/content/images/icon.png",
            ServerDomain = uri.Host,
            Origins = new HashSet<string> { webAddress },
            MDSCacheDirPath = _pathLocator.WebServerPath,
            TimestampDriftTolerance = 5000,
        };

        // A new Fido2 is created on each call, and each one shares the injected metadata service.
        return new Fido2(config, _metadataService);
    }
}

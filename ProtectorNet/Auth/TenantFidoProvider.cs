/*
 * Builds a WebAuthn (Fido2) server object for one customer of one tenant. The customer's web
 * address serves as the relying-party origin and its host as the relying-party domain. Returns
 * null when the customer does not exist.
 */
using Fido2NetLib;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Auth;

public class TenantFidoProvider : ITenantFidoProvider
{
    private readonly IMetadataService _metadataService;
    private readonly ITenantDatabaseLocator _tenantDatabaseLocator;
    private readonly IPathLocator _pathLocator;
    private readonly WebServerOptions _webServerOptions;

    public TenantFidoProvider(
        IMetadataService metadataService,
        ITenantDatabaseLocator tenantDatabaseLocator,
        IPathLocator pathLocator,
        WebServerOptions webServerOptions)
    {
        _metadataService = metadataService;
        _tenantDatabaseLocator = tenantDatabaseLocator;
        _pathLocator = pathLocator;
        _webServerOptions = webServerOptions;
    }

    public async Task<IFido2?> GetFidoProvider(Guid tenantId, int customerId)
    {
        // The context is only needed for the lookup; the values copied into the configuration stay
        // usable after it is disposed.
        using var db = await _tenantDatabaseLocator.LocateDatabase(tenantId);
        var customer = await db.Customers.FirstOrDefaultAsync(e => e.Id == customerId);
        if(customer == null)
            return null;

        var webAddress = customer.WebAddress;
        // With no stored web address, the origin is built from the customer's server address and
        // the configured web server port, always with the https scheme.
        if (string.IsNullOrEmpty(webAddress))
            webAddress = $"https://{customer.ServerAddress}:{_webServerOptions.Port}";

        // Uri throws if the address is not an absolute URI, so a malformed stored address fails
        // here rather than returning null.
        var uri = new Uri(webAddress);

        // ServerDomain takes only the host, without scheme or port, while Origins holds the full
        // address, so a browser origin must equal it including the port.
        var config = new Fido2Configuration()
        {
            ServerName = Vendor.ProductName,
            ServerIcon = webAddress + "/content/images/icon.png",
         
            ServerDomain = uri.Host,
            Origins = new HashSet<string> { webAddress },

            MDSCacheDirPath = _pathLocator.WebServerPath,
            TimestampDriftTolerance = 5000
            
        };
        return new Fido2(config, _metadataService);
    }
}

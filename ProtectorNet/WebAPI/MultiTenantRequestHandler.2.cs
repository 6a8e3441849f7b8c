using Microsoft.AspNetCore.Http.Extensions;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.WebAPI;

/// <summary>
/// This class is responsible for processing http context and determining if the request is addressed to a tenant,
/// and determines the tenant specific headers and populates the http context with them. 
/// 
/// addresses to tenants are represented by their html subdomains.
/// E.g. tenant1.example.com,
///      tenant2.example.com
/// 
/// where tenant1 and tenant2 are subdomains.
/// 
/// The following http context items and response headers are added.
/// - TenantId  :       contains TenantId guid determined by the subdomain, and is made available to all controllers.
/// - Subdomain :       subdomain of the tenant.
/// - Cache-Control:    Cache control header is set to no-cache to disable caching in all requests.
/// 
/// 
/// When multi tenant mode is not enabled, subdomains are not processed, and 
/// subdomain in http headers are ignored.
/// Instead the first tenant configuration is uset as the default configured tenant.
/// 
/// This is useful for single tenant deployment or when building single tenant installation.
/// </summary>
public class MultiTenantRequestHandler
{
    private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
    private readonly RequestDelegate _requestDelegate;

    public MultiTenantRequestHandler(IMultiTenantConfigurationManager multiTenantConfigurationManager, RequestDelegate next)
    {
        _multiTenantConfigurationManager = multiTenantConfigurationManager;
        _requestDelegate = next;        
    }

    public async Task Invoke(HttpContext ctxt)
    {
        ctxt.Response.Headers.Add("Cache-Control", "no-cache");

        var url = new Uri(ctxt.Request.GetDisplayUrl());

       
        if (_multiTenantConfigurationManager.MultiTenantMode)
        {
            int subdomainLocation = url.Host.IndexOf(".", StringComparison.CurrentCultureIgnoreCase);
            var subdomain =  subdomainLocation > 0 ? url.Host.Substring(0, subdomainLocation) : null;

            if(string.IsNullOrEmpty(subdomain))
            {
              throw new InvalidTenantException("Multi tenant mode enabled, you must provide subdomain.");
            }

            var tenant = _multiTenantConfigurationManager.GetTenantConfigByEndpoint(subdomain);

            if (tenant == null)
                throw new InvalidTenantException("Subdomain provided is not associated to a tenant.");

            ctxt.Items.Add("TenantId", tenant.Id);
            ctxt.Items.Add("Subdomain", subdomain);

        }
        else
        {
            var tenant = _multiTenantConfigurationManager.GetEnabledTenants().FirstOrDefault();

            if (tenant == null)
                throw new InvalidTenantException("Default Tenant Not Found");

            ctxt.Items.Add("TenantId", tenant.Id);
        }

        await _requestDelegate(ctxt);


        
    }
   

}

/*
 * ASP.NET Core middleware that works out which tenant a request belongs to. It stores the tenant's
 * Guid in HttpContext.Items under "TenantId", then runs the rest of the pipeline inside a logging
 * scope tagged with that id. In multi-tenant mode the tenant comes from the first label of the
 * request host; otherwise the first enabled tenant is used. If no tenant is found, it throws
 * InvalidTenantException before the next delegate runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.WebAPI;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.WebAPI
{
   public class MultiTenantRequestHandler
   {
      private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
      private readonly RequestDelegate _requestDelegate;
      private readonly ILogger<MultiTenantRequestHandler> _logger;

      public MultiTenantRequestHandler(IMultiTenantConfigurationManager multiTenantConfigurationManager,
       ILogger<MultiTenantRequestHandler> logger, RequestDelegate next)
      {
         _multiTenantConfigurationManager = multiTenantConfigurationManager;
         _logger = logger;
         _requestDelegate = next;
      }

      public async Task Invoke(HttpContext ctxt)
      {
         ctxt.Response.Headers.Add("Cache-Control", "no-cache");
         Guid tenantId = Guid.Empty;
         Uri domainUri = new Uri(ctxt.Request.GetDisplayUrl());
         if (_multiTenantConfigurationManager.MultiTenantMode)
         {
            // The subdomain is the host text before the first dot, so "acme.example.com" gives
            // "acme". A host with no dot (index -1) or a leading dot (index 0) yields null and
            // throws.
            int subdomainLocation = domainUri.Host.IndexOf(".", StringComparison.CurrentCultureIgnoreCase);

            string subdomain = subdomainLocation > 0 ?
                  domainUri.Host.Substring(0, subdomainLocation) : null;
            if (string.IsNullOrEmpty(subdomain))
            {
               throw new InvalidTenantException("Multi tenant mode enabled, you must provide subdomain.");
            }

            var tenant = _multiTenantConfigurationManager.GetTenantConfigByEndpoint(subdomain);
            if (tenant == null) throw new InvalidTenantException("Subdomain provided is not associated to a tenant.");

            tenantId = tenant.Id;
            ctxt.Items.Add("Subdomain", subdomain);
         }
         else
         {
            // Takes the first enabled tenant in whatever order the manager returns them.
            TenantConfig defaultTenant = _multiTenantConfigurationManager.GetEnabledTenants().FirstOrDefault();

            if (defaultTenant == null) throw new InvalidTenantException("Default Tenant Not Found");

            tenantId = defaultTenant.Id;
         }

         // Items.Add throws if "TenantId" is already set on this context.
         ctxt.Items.Add("TenantId", tenantId);

         // Wrapping the await means log entries from every later middleware carry the "tenant"
         // value.
         using (_logger.BeginScope(new[] { new KeyValuePair<string, object>("tenant", tenantId) }))
         {
            await _requestDelegate.Invoke(ctxt);
         }
      }
   }

}

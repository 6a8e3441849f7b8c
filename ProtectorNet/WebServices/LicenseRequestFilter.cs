/*
 * Reads the licence markers of the actions. Once a tenant's licence has expired (past trial and grace,
 * or unreadable), a signed-in administrator's request fails with ProductNotLicensedException, which the
 * exception middleware answers with 400 and its message; a GET still runs unless its action carries
 * [LiceningBlockedGetRequestFilter], and an action with [IgnoreLicenseRequestFilter] always runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.WebServices;

public class LicenseRequestFilter : IAsyncActionFilter
{
    private readonly ITenantDatabaseLocator _dbLocator;
    private readonly ILicenseDirector _licenseDirector;

    public LicenseRequestFilter(ITenantDatabaseLocator dbLocator, ILicenseDirector licenseDirector)
    {
        _dbLocator = dbLocator;
        _licenseDirector = licenseDirector;
    }

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var metadata = context.ActionDescriptor.EndpointMetadata;
        var checks = !metadata.OfType<IgnoreLicenseRequestFilterAttribute>().Any()
            && (!HttpMethods.IsGet(context.HttpContext.Request.Method) || metadata.OfType<LiceningBlockedGetRequestFilterAttribute>().Any());
        // Sign-in and the first run come with no session, so no customer to read the licence of.
        if (checks && context.HttpContext.Items["TenantId"] is Guid tenantId
            && int.TryParse(context.HttpContext.User.FindFirst("CustomerId")?.Value, out var customerId))
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);
            var customer = await db.Customers.AsNoTracking().FirstOrDefaultAsync(a => a.Id == customerId);
            var status = customer == null ? (LicenseStatus?)null : (await _licenseDirector.GetLicense(tenantId, customer)).Status;
            if (status == LicenseStatus.Expired || status == LicenseStatus.Error)
                throw new ProductNotLicensedException(Lang.Enums.LicenseStatus_Expired);
        }
        await next();
    }
}

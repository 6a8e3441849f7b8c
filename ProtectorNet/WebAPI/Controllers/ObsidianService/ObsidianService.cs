/*
 * Registers and removes per-administrator device tokens as rows in the tenant database's
 * PushSubscriptions set, for callers authenticated by cookie, API key or the odysseykey scheme.
 * Both endpoints take the administrator and tenant from the current admin session. After a change
 * is saved, they drop the tenant cache entries keyed under WebPush::Subscriptions and
 * WebPush::AdminList, so those entries are gone once the database holds the new state. Neither
 * endpoint reports whether anything changed: both return Ok whether or not a row was written.
 */
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using ProtectorNet.WebAPI.Controllers;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Auth;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Licensing;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.NCE.Common;
using ProtectorNet.Obsidian;
using ProtectorNet.Obsidian.Features.OpenAI;
using ProtectorNet.WebServices;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Server;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebAPI.Controllers.ObsidianService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class ObsidianService : SydeRo
    {
        private readonly ILicenseManager _licenseManager;
        private readonly WebServerOptions _webServerOptions;
        private readonly ITimeProvider _timeProvider;
        private readonly ITenantCacheClient _tenantCacheClient;

        public ObsidianService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, 
            ILinkingManager linkingManager, ITimeProvider  timeProvider, IAdminActivityFactory adminActivityFactory, 
            ILicenseManager licenseManager, WebServerOptions webServerOptions, IPrivilegeCache privilegeCache, ITenantCacheClient tenantCacheClient)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _licenseManager = licenseManager;
            _webServerOptions = webServerOptions;
            _timeProvider = timeProvider;
            _tenantCacheClient = tenantCacheClient;
        }

        /// <summary>
        /// The lookup matches on Auth alone. If the token already exists under any administrator,
        /// nothing is written, the cache is untouched and Ok is still returned.
        /// </summary>
        [HttpPost("api/Obsidian/AddDeviceToken/{deviceToken}/{deviceName}")]
        public async Task<IActionResult> AddDeviceToken([FromRoute]string deviceToken, [FromRoute]string deviceName)
        {
            await using var db = await GetDb();
            var session = await GetAdminSession();
            var adminEmail = session.Email;

            var pushSubscription = await db.PushSubscriptions.Where(e => e.Auth == deviceToken).FirstOrDefaultAsync();
            if (pushSubscription == null)
            {
                // Endpoint is the fixed string "Obsidian" and PublicKey repeats the token. Auth
                // holds the token and is the column that both endpoints match on.
                AdministratorPushSubscription newSubscriptions = new()
                {
                    Auth = deviceToken,
                    Device = deviceName,
                    Endpoint = "Obsidian",
                    PublicKey = deviceToken,
                    CreatedOn = _timeProvider.UtcNow(), 
                    AdministratorId = session.AdministratorId
                };
                db.PushSubscriptions.Add(newSubscriptions);
                await db.SaveChangesAsync();
                // Invalidation runs after SaveChangesAsync, so the entries are removed only once
                // the new row is committed. The partition prefix carries no ID, so the
                // subscription entries for every partition of the tenant are dropped, not just
                // this administrator's.
                _tenantCacheClient.RemoveStartingWith(session.TenantId,
                    $"WebPush::Subscriptions::Admin::{session.AdministratorId}");
                _tenantCacheClient.RemoveStartingWith(session.TenantId,
                    $"WebPush::Subscriptions::Partition::");
                _tenantCacheClient.Remove(session.TenantId, "WebPush::AdminList");
            }

            return Ok();
        }

        [HttpPost("api/Obsidian/RemoveDeviceToken/{deviceToken}")]
        public async Task<IActionResult> RemoveDeviceToken([FromRoute]string deviceToken)
        {
            await using var db = await GetDb();
            var session = await GetAdminSession();
            var adminEmail = session.Email;

            // Unlike the add path, this match also requires the session's AdministratorId. A token
            // registered to another administrator is not found, and the call does nothing and
            // returns Ok.
            var pushSubscription = await db.PushSubscriptions
                .Where(e => e.Auth == deviceToken && e.AdministratorId == session.AdministratorId)
                .FirstOrDefaultAsync();
            if (pushSubscription != null)
            {
                db.PushSubscriptions.Remove(pushSubscription);
                await db.SaveChangesAsync();
                _tenantCacheClient.RemoveStartingWith(session.TenantId,
                    $"WebPush::Subscriptions::Admin::{session.AdministratorId}");
                _tenantCacheClient.RemoveStartingWith(session.TenantId,
                    $"WebPush::Subscriptions::Partition::");
                // Besides the keys cleared on add, this removes the entry for the single
                // subscription, using the Id of the row just deleted.
                _tenantCacheClient.Remove(session.TenantId, 
                    $"WebPush::Subscriptions::Subscription::{pushSubscription.Id}");
                _tenantCacheClient.Remove(session.TenantId, "WebPush::AdminList");
            }

            return Ok();
        }
    }
}

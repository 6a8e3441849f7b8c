/*
 * Base controller that holds the injected tenant configuration, database locator, linking,
 * activity and privilege services shared by the service controllers. Both the tenant and the
 * database are found through a "TenantId" entry in HttpContext.Items, and both lookups return null
 * when that entry is absent. It also builds the admin session from claims, maps recording-server
 * results to HTTP results, checks partition selections against a permission, and finds tracked
 * entities by a selected value.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Threading.Tasks;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Auth.Abstract;
using System.Linq.Expressions;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.ACE.Server;
using Microsoft.AspNetCore.Http;
using System.Linq;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using ProtectorNet.AdminActivity;

namespace ProtectorNet.WebServices
{
    [Produces("application/json")]
    [ApiController]
    public class SydeRo : WebAPI.Common.BaseController
    {
        protected readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        protected readonly ITenantDatabaseLocator _dbLocator;
        protected readonly ILinkingManager _linkingManager;
        protected readonly IAdminActivityFactory _adminActivityFactory;
        protected readonly IPrivilegeCache _privilegeCache;
        /// <summary>
        /// The same three scheme names are tested one by one in GetAdminSession, so the two places
        /// must agree.
        /// </summary>
        public const string AuthSchemes = "Cookies,apikey,odysseykey";
        public SydeRo(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache)
        {
            _linkingManager = linkingManager;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _dbLocator = dbLocator;
            _adminActivityFactory = adminActivityFactory;
            _privilegeCache = privilegeCache;
        }
        protected async Task<MainDatabaseContext> GetDb()
        {
            // Keys are compared by their ToString text. A value that is not a Guid becomes null
            // through the "as" cast, and no matching item also gives null.
            var tenantId = Request?.HttpContext?.Items
                .Where(a => a.Key.ToString() == "TenantId")
                .Select(a => a.Value as Guid?)
                .FirstOrDefault();
            if (tenantId == null)
                return null;
            return await _dbLocator.LocateDatabase(tenantId.Value);
        }
        /// <summary>
        /// The session is built synchronously and wrapped in a completed task.
        /// </summary>
        protected Task<HCCustomSession> GetAdminSession()
        {
            HCCustomSession result;
            // A user authenticated by any other scheme still receives a not-authenticated session.
            if (User?.Identity != null && User.Identity.IsAuthenticated &&
                (User.Identity.AuthenticationType == "Cookies" || User.Identity.AuthenticationType == "apikey" || User.Identity.AuthenticationType == "odysseykey"))
            {
                result = HCCustomSession.FromClaims(User, HttpContext.Request, _privilegeCache);
            }
            else
            {
                result = HCCustomSession.NotAuthenticated();
            }
            return Task.FromResult(result);
        }
        protected async Task<TenantConfig> GetTenant()
        {
            var tenantId = Request?.HttpContext?.Items
                .Where(a => a.Key.ToString() == "TenantId")
                .Select(a => a.Value as Guid?)
                .FirstOrDefault();
            if (tenantId == null)
                return null;
            return await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
        }
        protected IActionResult AsActionResult(RecordingServerResult result)
        {
            if (result == null) return ReturnNotFoundError(nameof(result), result);
            if (result.Result == CommandResult.Successful) return Ok();
            // The error body has the form { Error: { ErrorCode, Message } }, with the command
            // result as the code.
            return BadRequest(new { Error = new { ErrorCode = result.Result, Message = result.Message } });
        }
        protected async Task<bool> ValidatePartitionSelection(object request, IAdminSession session, int[] partitionIds, Permissions permission)
        {
            // A null or empty selection is always rejected.
            if (partitionIds == null || partitionIds.Length == 0) return false;
            var permResult = new PermissionResult(session, permission);
            foreach (var partitionId in partitionIds)
            {
                // A deny on a partition wins even when GlobalAllow is set.
                if (permResult.PartitionDeny.Contains(partitionId)) return false;
                // Without a global allow, every selected partition must appear in PartitionAllow.
                if (!permResult.GlobalAllow && !permResult.PartitionAllow.Contains(partitionId))
                    return false;
            }
            // This point is reached only with a non-empty array, so the result is true.
            return permResult.GlobalAllow || partitionIds.Count() > 0;
        }
        protected EntityEntry<TEntity> FindChanges<TEntity, TVal>(MainDatabaseContext db, TVal value, Expression<Func<EntityEntry<TEntity>, TVal>> selector) where TEntity : class
        {
            // Change detection runs first, so entries reflect property edits made since the last
            // scan.
            db.ChangeTracker.DetectChanges();
            // Builds entry => selector(entry) == value. For example, the selector e => e.Entity.Id
            // with value 5 becomes e => e.Entity.Id == 5.
            var exp = Expression.Lambda<Func<EntityEntry<TEntity>, bool>>(Expression.Equal(selector.Body, Expression.Constant(value)), selector.Parameters);
            // The filter runs in memory over the tracked entries only, and returns null when none
            // matches.
            return db.ChangeTracker.Entries<TEntity>().AsQueryable().Where(exp).FirstOrDefault();
        }
    }
}

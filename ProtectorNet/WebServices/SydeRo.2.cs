/*
 * Protected helpers for derived API controllers that give each request access to tenant data and
 * the caller's session. The tenant id comes from the request's HttpContext.Items entry keyed
 * "TenantId". GetDb turns it into a tenant database and GetTenant into its configuration, and both
 * return null when no Guid is found. GetAdminSession builds a session from claims only for
 * authenticated cookie or API key identities. ValidatePartitionSelection checks requested
 * partitions against a permission result, and FindChanges searches tracked entity entries after
 * forcing change detection.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Server;
using ProtectorNet.ACESAdmin;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools.Abstract;
using ProtectorNet.CacheTools.Internals;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Health.ViewModels;
using ProtectorNet.HealthStatuses;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.Panels;
using ProtectorNet.RealTime;
using ProtectorNet.Transactions;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.WebServices;
using ProtectorNet.WebAPI.Documentation.Abstract.Models;
using ProtectorNet.WebServices.ReportsService;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices
{
    [Microsoft.AspNetCore.Mvc.Produces("application/json")]
    [Microsoft.AspNetCore.Mvc.ApiController]
    public class SydeRo : WebAPI.Common.BaseController
    {
        /// <summary>
        /// Comma-separated scheme names that match the two authentication types GetAdminSession
        /// accepts.
        /// </summary>
        public const string AuthSchemes = "Cookies,apikey";

        #region private fields
        protected readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        protected readonly ITenantDatabaseLocator _dbLocator;
        protected readonly ILinkingManager _linkingManager;
        protected readonly IAdminActivityFactory _adminActivityFactory;
        protected readonly IPrivilegeCache _privilegeCache;
        #endregion

        public SydeRo(
              IMultiTenantConfigurationManager multiTenantConfigurationManager
            , ITenantDatabaseLocator dbLocator
            , ILinkingManager linkingManager
            , IAdminActivityFactory adminActivityFactory
            , IPrivilegeCache privilegeCache
            )
        {
            _linkingManager = linkingManager;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _dbLocator = dbLocator;
            _adminActivityFactory = adminActivityFactory;
            _privilegeCache = privilegeCache;
        }

        protected async Task<MainDatabaseContext> GetDb()
        {
            // Item keys are compared by their string form, and a value that is not a Guid becomes
            // null through "as Guid?". A missing or wrongly typed entry therefore yields null
            // rather than throwing.
            var tenantId = Request?.HttpContext?.Items?.Where(a => a.Key.ToString() == "TenantId")?.Select(a => a.Value as Guid?)?.FirstOrDefault();
            if (tenantId == null) return null;
            return await _dbLocator.LocateDatabase(tenantId.Value);
        }

        protected Task<HCCustomSession> GetAdminSession()
        {
            HCCustomSession session;
            // An authenticated identity from any other scheme falls through to a not-authenticated
            // session.
            if (User?.Identity != null && User.Identity.IsAuthenticated && (User.Identity.AuthenticationType == "Cookies" || User.Identity.AuthenticationType == "apikey"))
            {
                session = HCCustomSession.FromClaims(User, base.HttpContext.Request, _privilegeCache);
            }
            else
            {
                session = HCCustomSession.NotAuthenticated();
            }
            // The work is synchronous; Task.FromResult wraps it to keep an awaitable signature.
            return Task.FromResult(session);
        }

        protected async Task<TenantConfig> GetTenant()
        {
            var tenantId = Request?.HttpContext?.Items?.Where(a => a.Key.ToString() == "TenantId")?.Select(a => a.Value as Guid?)?.FirstOrDefault();
            if (tenantId == null) return null;
            return await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
        }

        protected async Task<bool> ValidatePartitionSelection(object request, IAdminSession session, int[] partitionIds, Permissions permission)
        {
            // A null or empty selection is rejected, so the caller must name at least one
            // partition.
            if (partitionIds == null || partitionIds.Length == 0)
                return false;

            var permResult = new PermissionResult(session, permission);
            foreach (var partitionId in partitionIds)
            {
                // A deny wins over any allow: one denied partition fails the whole selection, even
                // under global allow.
                if (permResult.PartitionDeny.Contains(partitionId)) return false;
                // Without global allow, every partition must be explicitly allowed. For example,
                // with allowed partitions {1, 2}, the request [1, 3] returns false at 3.
                if (!permResult.GlobalAllow && !permResult.PartitionAllow.Contains(partitionId)) return false;
            }

            // This is reached only with a non-empty array, so it returns true once every partition
            // has passed the loop.
            return permResult.GlobalAllow || partitionIds.Count() > 0;
        }

        protected EntityEntry<TEntity> FindChanges<TEntity, TVal>(MainDatabaseContext db, TVal value, Expression<Func<EntityEntry<TEntity>, TVal>> selector)
            where TEntity : class
        {
            // Change detection runs first so the entry states reflect edits made to tracked
            // entities since the last scan.
            db.ChangeTracker.DetectChanges();
            // Builds "selector body == value". For example, the selector e => e.Entity.Id with
            // value 5 becomes e => e.Entity.Id == 5, reusing the selector's parameter so the new
            // lambda binds to it.
            var equality = Expression.Equal(selector.Body, Expression.Constant(value));
            var lambda = Expression.Lambda<Func<EntityEntry<TEntity>, bool>>(equality, selector.Parameters);
            // The filter runs in memory over the tracked entries and returns the first match, or
            // null when none matches.
            var entry = db.ChangeTracker.Entries<TEntity>().AsQueryable().Where(lambda).FirstOrDefault();
            return entry;
        }

    }
}

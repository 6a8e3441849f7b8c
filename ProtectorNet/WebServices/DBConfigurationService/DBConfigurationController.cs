/*
 * Exposes HTTP endpoints for a tenant's database: a login-time check of whether the database
 * exists and has customers, counts of administrative log and notification records, the customer's
 * database size notification settings, and age-based purges of notifications and administrative
 * activity. Each action first resolves the tenant's database context through GetDb, and all but
 * the existence check also load the admin session for its tenant and customer ids. Each purge
 * computes a cutoff from AgeInDays, deletes through an injected service, records an admin activity
 * entry, saves, and then returns the remaining record count read over the context's connection.
 * The classes after the controller carry the request bodies and results of these actions.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.DBConfigurationService
{
    using ProtectorNet.DbSizeNotifier;
    using ProtectorNet.Hosting;
    using ProtectorNet.MultiTenant.Database;
    using ProtectorNet.Notifications.Helpers;

    /// <summary>
    /// Every action declares an absolute route, so the class has no route prefix, and responses are
    /// produced as JSON.
    /// </summary>
    [ServiceDescription("Database Service", "Perform database level operations")]
    [Produces("application/json")]
    public class DBConfigurationController : SydeRo
    {
        /// <summary>
        /// Runs the count and purge queries against the DbConnection taken from the tenant context,
        /// not through EF entity sets.
        /// </summary>
        private readonly Database.SQL.IDatabaseOperations _dbOperations;
        private readonly IDbSizeNotifier _dbSizeNotifier;
        /// <summary>
        /// Read only by the administrative log purge to get the current UTC time.
        /// </summary>
        private readonly DateHelpers.ITimeProvider _timeProvider;
        /// <summary>
        /// Called with the tenant id and a cutoff date to purge notifications; it is not given this
        /// controller's context.
        /// </summary>
        private readonly NotificationPurger _notificationPurger;

        /// <summary>
        /// The first and the fifth through eighth dependencies go to the base class; the other four
        /// are stored for the actions below.
        /// </summary>
        public DBConfigurationController(
                IMultiTenantConfigurationManager multiTenantConfigurationManager, 
                DateHelpers.ITimeProvider timeProvider, 
                Database.SQL.IDatabaseOperations dbOperations, 
                IDbSizeNotifier dbSizeNotifier, 
                ITenantDatabaseLocator dbLocator, 
                ILinkingManager linkingManager, 
                IAdminActivityFactory adminActivityFactory, 
                IPrivilegeCache privilegeCache, 
                NotificationPurger notificationPurger
        ) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            this._dbSizeNotifier = dbSizeNotifier;
            this._dbOperations = dbOperations;
            this._timeProvider = timeProvider;
            this._notificationPurger = notificationPurger;
        }

        /// <summary>
        /// Carries no Authorize attribute and skips the license request filter, so it can be called
        /// before sign-in.
        /// </summary>
        [HttpGet("/api/Database")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<ExistsResponse>> Get()
        {
            var db = await this.GetDb();

            // This is used at login to determine if this app database has been deployed or is being deployed
            // Database won't exist (or customer wont exist)
            if (db == null || db.Database == null || !(db.Database.GetService<Microsoft.EntityFrameworkCore.Storage.IDatabaseCreator>() as Microsoft.EntityFrameworkCore.Storage.RelationalDatabaseCreator).Exists())
            {
                // Exists is false when the context is missing or the relational database has not
                // been created; both returns send Deployed as the deployment type.
                return new OkObjectResult(new ExistsResponse(false, ExistsResponse.DeploymentType.Deployed));
            }

            // Once the database exists, Exists reports whether any customer row is present, so a
            // created but empty database also yields false.
            var hasCustomers = await db.Customers.AnyAsync();

            return new OkObjectResult(new ExistsResponse(hasCustomers, ExistsResponse.DeploymentType.Deployed));
        }
        [Authorize(AuthenticationSchemes = "Cookies,apikey")]
        [RequiresAccessToAnyPartition(Db.Permissions.Manage_Database)]
        [HttpGet("/api/Database/AdminLog")]
        public async Task<ActionResult<AdministrativeLogInfoResponse>> GetDatabaseAdminLogCount()
        {
            var db = await this.GetDb();
            var session = await this.GetAdminSession();
            AdministrativeLogInfoResponse result = new AdministrativeLogInfoResponse();
            // Counted with a raw query over the tenant context's DbConnection rather than an EF
            // query.
            result.Records = await this._dbOperations.QueryAdminLogCount(db.Database.GetDbConnection());

            return new OkObjectResult(result);
        }

        [Authorize(AuthenticationSchemes = "Cookies,apikey")]
        [RequiresAccessToAnyPartition(Db.Permissions.Manage_Database)]
        [HttpGet("/api/Database/Notifications")]
        public async Task<ActionResult<NotificationInfoResponse>> GetDatabaseNotificationCount()
        {
            var db = await this.GetDb();
            var session = await this.GetAdminSession();
            NotificationInfoResponse result = new NotificationInfoResponse();
            // Same approach as the admin log count, using the notification count query.
            result.Records = await this._dbOperations.QueryNotificationCount(db.Database.GetDbConnection());

            return new OkObjectResult(result);
        }
        [Authorize(AuthenticationSchemes = "Cookies,apikey")]
        [RequiresAccessToAnyPartition(Db.Permissions.Manage_Database)]
        [HttpGet("/api/Database/Notify")]
        public async Task<ActionResult<GetDBNotifySettingsResponse>> Get([FromQuery] GetDBNotifySettings request)
        {
            var db = await this.GetDb();
            var session = await this.GetAdminSession();

            // SingleOrDefaultAsync returns null on an empty table and throws if more than one
            // customer row exists, so this expects one customer per tenant database.
            var customer = await db.Customers.SingleOrDefaultAsync();
            // Size information comes from the size notifier for the session's tenant, not from
            // this context.
            var database = await _dbSizeNotifier.GetDatabaseInfo(session.TenantId, true);
            // Either piece missing yields a validation error against Id with the
            // customer-not-found message.
            if (customer == null || database == null)
            {
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Lang.Validation.CustomerNotFound, new[] { "Id" }));
            }

            // Settings are copied field by field from the customer row and paired with the size
            // information.
            return new OkObjectResult(new GetDBNotifySettingsResponse { Database = database, ShowDatabaseSizeBanner = customer.ShowDatabaseSizeBanner, NotifySystemAdminOfDatabaseSize = customer.NotifySystemAdminOfDatabaseSize, NotifyDealerOfDatabaseSize = customer.NotifyDealerOfDatabaseSize, DatabaseNotifyPercent = customer.DatabaseNotifyPercent, DatabaseNotifyFrequency = customer.DatabaseNotifyFrequency, LastDatabaseNotify = customer.LastDatabaseNotify });
        }       

        [ServiceReturnType(typeof(PurgeNotificationsResponse))]
        [Authorize(AuthenticationSchemes = "Cookies,apikey")]
        [RequiresAccessToAnyPartition(Db.Permissions.Manage_Database)]
        [HttpDelete("/api/Database/Notifications")]
        public async Task<ActionResult<PurgeNotificationsResponse>> Delete([FromBody] PurgeNotifications request)
        {
            var db = await this.GetDb();
            var session = await this.GetAdminSession();

            // FirstAsync throws if no customer matches the session's customer id; this runs before
            // the purge, so a missing customer stops the action before anything is deleted.
            var customer = await db.Customers.FirstAsync(e => e.Id == session.CustomerId);

            // AgeInDays of 0 or -1 leaves the cutoff at now; for example, 30 moves it back to now
            // minus 30 days.
            var cutoffDate = DateTime.UtcNow;
            if (request.AgeInDays > 0)
                cutoffDate = cutoffDate.AddDays(request.AgeInDays * -1);

            await _notificationPurger.PerformDatePurge(session.TenantId, cutoffDate);

            // The activity stores the requested age as text and is written by the SaveChangesAsync
            // that follows.
            _adminActivityFactory.Create(db, customer, ActivityType.PurgedNotifications, request.AgeInDays.ToString());
            await db.SaveChangesAsync();

            PurgeNotificationsResponse result = new PurgeNotificationsResponse();
            // Counted after the purge and the save, so Records reports what remains.
            result.Records = await this._dbOperations.QueryNotificationCount(db.Database.GetDbConnection());

            return new OkObjectResult(result);
        }

        [Authorize(AuthenticationSchemes = "Cookies,apikey")]
        [RequiresAccessToAnyPartition(Db.Permissions.Manage_Database)]
        [HttpDelete("/api/Database/AdminLog")]
        public async Task<ActionResult<PurgeAdministrativeLogResponse>> Delete([FromBody] PurgeAdministrativeLog request)
        {
            var db = await this.GetDb();
            var session = await this.GetAdminSession();

            // Same cutoff rule as the notification purge, but the current time comes from the
            // injected time provider.
            var cutoffDate = _timeProvider.UtcNow();
            if (request.AgeInDays > 0)
                cutoffDate = cutoffDate.AddDays(request.AgeInDays * -1);
            db.Database.SetCommandTimeout(0); // disable command timeout
            // The purge runs before the activity entry is created, so the new PurgedAdminActivity
            // entry is not removed by it.
            await this._dbOperations.PurgeAdminActivityByAge(db.Database.GetDbConnection(), cutoffDate);

            // Here the customer is looked up after the deletion, so if none matches, FirstAsync
            // throws after the records are already gone.
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstAsync();

            _adminActivityFactory.Create(db, customer, ActivityType.PurgedAdminActivity, request.AgeInDays.ToString());

            await db.SaveChangesAsync();

            PurgeAdministrativeLogResponse result = new PurgeAdministrativeLogResponse();
            // Read after the save, over the same connection the purge used.
            result.Records = await this._dbOperations.QueryAdminLogCount(db.Database.GetDbConnection());

            return new OkObjectResult(result);
        }
    }

    /// <summary>
    /// Range accepts -1 through 3650, and any value at or below 0 purges up to the current time.
    /// </summary>
    public class PurgeNotifications
    {
        [Description("Records at or above this day will be deleted")]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(-1, 3650)]
        public int AgeInDays { get; set; }
    }
    /// <summary>
    /// Records holds the notification count read after the purge.
    /// </summary>
    public class PurgeNotificationsResponse
    {
        public WebAPI.Common.DTOs.ResponseStatus ResponseStatus { get; set; }
        [Description("Number of Records Remaining")]
        public int Records { get; set; }
    }
    public class NotificationInfo { }

    public class NotificationInfoResponse
    {
        public WebAPI.Common.DTOs.ResponseStatus ResponseStatus { get; set; }
        [Description("Number of Records")]
        public int Records { get; set; }
    }

    /// <summary>
    /// Same bounds and cutoff rule as the notification purge request.
    /// </summary>
    public class PurgeAdministrativeLog
    {
        [Description("Records at or above this day will be deleted")]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(-1, 3650)]
        public int AgeInDays { get; set; }
    }
    /// <summary>
    /// Records holds the administrative log count read after the purge.
    /// </summary>
    public class PurgeAdministrativeLogResponse
    {
        public WebAPI.Common.DTOs.ResponseStatus ResponseStatus { get; set; }
        [Description("Number of Records Remaining")]
        public int Records { get; set; }
    }

    public class AdministrativeLogInfo { }

    public class AdministrativeLogInfoResponse
    {
        public WebAPI.Common.DTOs.ResponseStatus ResponseStatus { get; set; }
        [Description("Number of Records")]
        public int Records { get; set; }
    }

    public class Exists { }
    /// <summary>
    /// Returned by the existence check, which always fills both Exists and Deployment through the
    /// first constructor.
    /// </summary>
    public class ExistsResponse
    {

        public ExistsResponse(bool exists, DeploymentType deploymentType = DeploymentType.Deployed)
        {
            Exists = exists;
            Deployment = deploymentType;
        }

        /// <summary>
        /// Leaves Exists at its default of false.
        /// </summary>
        public ExistsResponse(DeploymentType deploymentType = DeploymentType.Deployed)
        {
            Deployment = deploymentType;
        }

        [Description("Value indicating whether db exists or not")]
        public bool Exists { get; set; }

        [Description("Value indicating what type of deployment this is")]
        public DeploymentType Deployment { get; set; }

        public WebAPI.Common.DTOs.ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Deployed is the zero value and the default for both constructors; the existence check
        /// only sends Deployed.
        /// </summary>
        public enum DeploymentType
        {
            Deployed,
            Cloud,
        }
    }

    /// <summary>
    /// Has no properties; it is bound from the query and passed to ReturnValidationError when the
    /// customer or size information is missing.
    /// </summary>
    public class GetDBNotifySettings { }
    /// <summary>
    /// Mirrors the customer's size notification columns, plus the size information from the
    /// notifier.
    /// </summary>
    public class GetDBNotifySettingsResponse
    {
        public WebAPI.Common.DTOs.ResponseStatus ResponseStatus { get; set; }
        public DatabaseInformation Database { get; set; }
        public bool ShowDatabaseSizeBanner { get; set; }
        public bool NotifySystemAdminOfDatabaseSize { get; set; }
        public bool NotifyDealerOfDatabaseSize { get; set; }
        public int DatabaseNotifyPercent { get; set; }
        public int DatabaseNotifyFrequency { get; set; }
        public DateTime? LastDatabaseNotify { get; set; }
    }
}

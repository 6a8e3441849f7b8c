/*
 * Exposes over HTTP the database setup status, notification and admin-log counts, database-size
 * alert settings, and purges of old notifications and admin log entries. Every action opens a
 * context through GetDb from the base class and disposes it when the action ends. All actions
 * except the setup check also load the admin session, whose TenantId or CustomerId picks the
 * tenant and customer row. Counts and the admin-log purge run through IDatabaseOperations on the
 * context's connection, while notifications are purged through NotificationPurger by tenant id.
 * Each purge then adds an admin activity entry with the requested age, saves it, and counts again,
 * so the response reports what remains.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Obsidian;
using ProtectorNet.WebAPI;
using Microsoft.AspNetCore.Mvc;
using System;
using ProtectorNet.Lang;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ProtectorNet.Database.SQL;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using System.Data;
using ProtectorNet.CommonActors;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.DbSizeNotifier;
using ProtectorNet.Notifications;
using ProtectorNet.DateHelpers;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Linq.Expressions;

namespace ProtectorNet.WebServices.DBConfigurationService
{
    [Produces("application/json")]
    public class DBConfigurationController : SydeRo
    {
        /// <summary>
        /// Runs the raw count queries and the admin-log purge against a connection that each action
        /// passes in.
        /// </summary>
        private readonly IDatabaseOperations _dbOperations;
        private readonly IDbSizeNotifier _dbSizeNotifier;
        /// <summary>
        /// Used only for the admin-log purge cutoff.
        /// </summary>
        private readonly ITimeProvider _timeProvider;
        private readonly NotificationPurger _notificationPurger;

        /// <summary>
        /// The tenant, database-locator, linking, admin-activity and privilege dependencies go to
        /// the base class. The admin-activity factory is later reached through the base field
        /// _adminActivityFactory.
        /// </summary>
        public DBConfigurationController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITimeProvider timeProvider, IDatabaseOperations dbOperations, IDbSizeNotifier dbSizeNotifier,
            MultiTenant.Database.ITenantDatabaseLocator dbLocator,
            ACE.Server.ILinkingManager linkingManager, AdminActivity.IAdminActivityFactory adminActivityFactory,
            Auth.Abstract.IPrivilegeCache privilegeCache, NotificationPurger notificationPurger) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _dbSizeNotifier = dbSizeNotifier;
            _dbOperations = dbOperations;
            _timeProvider = timeProvider;
            _notificationPurger = notificationPurger;
        }

        /// <summary>
        /// Tells whether there are any customers (indicating whether the db exists and has been initialized with stuff).
        /// </summary>
        [HttpGet("/api/Database")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<ExistsResponse>> Get()
        {
            // The null checks below let an unset or missing database answer false instead of
            // throwing.
            using var db = await GetDb();
            // Exists() asks the provider whether the physical database is there, so a configured
            // but uncreated database reports false without querying Customers.
            if (db == null || db.Database == null ||
                (db.Database.GetService<IDatabaseCreator>() as RelationalDatabaseCreator).Exists() == false)
                return new OkObjectResult(new ExistsResponse(false, ExistsResponse.DeploymentType.Deployed));
            else
            {
                // A created but empty database still reports false, because only a Customers row
                // counts as initialized.
                bool customersExist = await db.Customers.AnyAsync();
                return new OkObjectResult(new ExistsResponse(customersExist, ExistsResponse.DeploymentType.Deployed));
            }
        }

        /// <summary>
        /// Gets the administrative log count for an instance
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [RequiresAccessToAnyPartition(Permissions.Manage_Database)]
        [HttpGet("/api/Database/AdminLog")]
        public async Task<ActionResult<AdministrativeLogInfoResponse>> GetDatabaseAdminLogCount()
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            AdministrativeLogInfoResponse response = new AdministrativeLogInfoResponse();
            // The connection is taken from the context, which still owns it and releases it when
            // disposed.
            response.Records = await _dbOperations.QueryAdminLogCount(db.Database.GetDbConnection());
            return new OkObjectResult(response);
        }

        /// <summary>
        /// Gets the notification count for an instance
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [RequiresAccessToAnyPartition(Permissions.Manage_Database)]
        [HttpGet("/api/Database/Notifications")]
        public async Task<ActionResult<NotificationInfoResponse>> GetDatabaseNotificationCount()
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            NotificationInfoResponse response = new NotificationInfoResponse();
            response.Records = await _dbOperations.QueryNotificationCount(db.Database.GetDbConnection());
            return new OkObjectResult(response);
        }

        /// <summary>
        /// Gets the database Notification Info
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [RequiresAccessToAnyPartition(Permissions.Manage_Database)]
        [HttpGet("/api/Database/Notify")]
        public async Task<ActionResult<GetDBNotifySettingsResponse>> Get([FromQuery] GetDBNotifySettings request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var dbSizeNotifier = _dbSizeNotifier;
            // SingleOrDefaultAsync expects at most one customer in this database: it yields null
            // when there is none and throws when there are several.
            var customer = await db.Customers.SingleOrDefaultAsync();
            var info = await dbSizeNotifier.GetDatabaseInfo(session.TenantId, true);
            // A missing customer or missing size info produces a CustomerNotFound validation error
            // tied to the Id member, never a partial response.
            if (customer == null || info == null)
            {
                var validationResult = await ReturnValidationError(request,
                                            new[]
                                            {
                                                new ValidationResult(ProtectorNet.Lang.Validation.CustomerNotFound,
                                                    new[] { "Id" })
                                            });
                return validationResult;
            }
            // Size details come from the notifier, while the banner, recipient, threshold percent,
            // frequency and last-notify values are copied from the customer row.
            return new OkObjectResult(new GetDBNotifySettingsResponse()
            {
                Database = info,
                ShowDatabaseSizeBanner = customer.ShowDatabaseSizeBanner,
                NotifySystemAdminOfDatabaseSize = customer.NotifySystemAdminOfDatabaseSize,
                NotifyDealerOfDatabaseSize = customer.NotifyDealerOfDatabaseSize,
                DatabaseNotifyPercent = customer.DatabaseNotifyPercent,
                DatabaseNotifyFrequency = customer.DatabaseNotifyFrequency,
                LastDatabaseNotify = customer.LastDatabaseNotify
            });
        }

        /// <summary>
        /// Deletes notifications in a DB based on age
        /// </summary>
        [ServiceReturnType(typeof(PurgeNotificationsResponse))]
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [RequiresAccessToAnyPartition(Permissions.Manage_Database)]
        [HttpDelete("/api/Database/Notifications")]
        public async Task<ActionResult<PurgeNotificationsResponse>> Delete([FromBody] PurgeNotifications request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // FirstAsync throws if the session's customer row is missing, so nothing is purged in
            // that case.
            var customer = await db.Customers.FirstAsync(e => e.Id == session.CustomerId);
            // Example: AgeInDays 30 sets the cutoff to now minus 30 days, while 0 or -1 leave it
            // at the current time.
            var cutoffDate = DateTime.UtcNow;
            if (request.AgeInDays > 0)
                cutoffDate = cutoffDate.AddDays(request.AgeInDays * -1);
            // The purge comes first, so if it throws, no activity entry is added or saved.
            await _notificationPurger.PerformDatePurge(session.TenantId, cutoffDate);
            _adminActivityFactory.Create(db, customer, ActivityType.PurgedNotifications, request.AgeInDays.ToString());
            await db.SaveChangesAsync();
            PurgeNotificationsResponse response = new PurgeNotificationsResponse();
            // Counted after the save, so Records reflects the purge.
            response.Records = await _dbOperations.QueryNotificationCount(db.Database.GetDbConnection());
            return new OkObjectResult(response);
        }

        /// <summary>
        /// Deletes administrative log in a DB based on age
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [RequiresAccessToAnyPartition(Permissions.Manage_Database)]
        [HttpDelete("/api/Database/AdminLog")]
        public async Task<ActionResult<PurgeAdministrativeLogResponse>> Delete([FromBody] PurgeAdministrativeLog request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Same cutoff rule as the notification purge, but the current time comes from
            // ITimeProvider.
            var cutoffDate = _timeProvider.UtcNow();
            if (request.AgeInDays > 0)
                cutoffDate = cutoffDate.AddDays(request.AgeInDays * -1);
            // A command timeout of 0 means no limit for commands issued through this context, so a
            // long-running purge is not cut off.
            db.Database.SetCommandTimeout(0);
            // Deleting before the activity entry is created means this purge can never remove the
            // entry that records it.
            await _dbOperations.PurgeAdminActivityByAge(db.Database.GetDbConnection(), cutoffDate);
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstAsync();
            _adminActivityFactory.Create(db, customer, ActivityType.PurgedAdminActivity, request.AgeInDays.ToString());
            await db.SaveChangesAsync();
            PurgeAdministrativeLogResponse response = new PurgeAdministrativeLogResponse();
            response.Records = await _dbOperations.QueryAdminLogCount(db.Database.GetDbConnection());
            return new OkObjectResult(response);
        }
    }

    public class PurgeNotifications
    {
        /// <summary>
        /// Validated to the range -1 through 3650, and the controller shifts the cutoff only when
        /// the value is positive.
        /// </summary>
        [Description("Records at or above this day will be deleted")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [Range(-1, 3650)]
        public int AgeInDays { get; set; }
    }

    public class PurgeNotificationsResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        [Description("Number of Records Remaining")]
        public int Records { get; set; }
    }

    public class NotificationInfo
    {
    }

    public class NotificationInfoResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        [Description("Number of Records")]
        public int Records { get; set; }
    }

    public class PurgeAdministrativeLog
    {
        [Description("Records at or above this day will be deleted")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [Range(-1, 3650)]
        public int AgeInDays { get; set; }
    }

    public class PurgeAdministrativeLogResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        [Description("Number of Records Remaining")]
        public int Records { get; set; }
    }

    public class AdministrativeLogInfo
    {
    }

    public class AdministrativeLogInfoResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        [Description("Number of Records")]
        public int Records { get; set; }
    }

    public class Exists
    {
    }

    /// <summary>
    /// The one-argument constructor leaves Exists at its default of false. The controller always
    /// passes Deployed, so Cloud is never set here.
    /// </summary>
    public class ExistsResponse
    {
        public ExistsResponse(bool exists, DeploymentType deploymentType = DeploymentType.Deployed)
        {
            this.Exists = exists;
            this.Deployment = deploymentType;
        }
        public ExistsResponse(DeploymentType deploymentType = DeploymentType.Deployed)
        {
            this.Deployment = deploymentType;
        }
        [Description("Value indicating whether db exists or not")]
        public bool Exists { get; set; }
        [Description("Value indicating what type of deployment this is")]
        public DeploymentType Deployment { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
        public enum DeploymentType { Deployed, Cloud }
    }

    /// <summary>
    /// Has no fields; the settings action binds it from the query only to pass it to
    /// ReturnValidationError.
    /// </summary>
    public class GetDBNotifySettings
    {
    }

    /// <summary>
    /// Combines the notifier's DatabaseInformation with the customer's database-size alert
    /// settings.
    /// </summary>
    public class GetDBNotifySettingsResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public DatabaseInformation Database { get; set; }
        public bool ShowDatabaseSizeBanner { get; set; }
        public bool NotifySystemAdminOfDatabaseSize { get; set; }
        public bool NotifyDealerOfDatabaseSize { get; set; }
        public int DatabaseNotifyPercent { get; set; }
        public int DatabaseNotifyFrequency { get; set; }
        public DateTime? LastDatabaseNotify { get; set; }
    }
}

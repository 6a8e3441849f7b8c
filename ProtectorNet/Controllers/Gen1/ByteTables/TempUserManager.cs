/*
 * Tracks in memory how many temporary users each panel holds and how much space it has left, and
 * uses this to decide which panels may receive visitor and duplicate-PIN credentials. A panel gets
 * an entry, keyed by tenant and panel id, when UpdateTempUserInfo is called with its figures or
 * when ClearTemporaryUsers wipes and reloads it. The add and delete methods look up credentials in
 * the tenant database and check that entry, the supported model list and the live panel session.
 * They then send one command per credential and adjust the counters. Results are returned per
 * panel or per credential.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.ByteTable;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.CommServer.Commands;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using System.Collections.Concurrent;

namespace ProtectorNet.Controllers.Gen1.ByteTables
{
    public class TempUserManager : ITempUserManager
    {
        private readonly ILogger<TempUserManager> _logger;
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly IPanelStateManager _panelStateManager;

        private readonly DuplicatePINTableProcessor _duplicatePINTableProcessor;

        /// <summary>
        /// Only panels whose recorded FirmwareType is in this list can be given temporary
        /// credentials. All other panels get UnsupportedModel.
        /// </summary>
        private static List<FirmwareDeviceType>? _supportedModels = new List<FirmwareDeviceType>
        { 
            FirmwareDeviceType.A1000,
            FirmwareDeviceType.C610, 
            FirmwareDeviceType.DLSnapP10_P30_P50, 
            FirmwareDeviceType.DLSnapP20
        };

        /// <summary>
        /// Shared across all tenants and sessions and keyed as "tenantId::panelId"; for tenant T
        /// and panel 12 the key is "T::12". This class never removes entries, and it changes the
        /// info objects in place.
        /// </summary>
        private readonly ConcurrentDictionary<string, PanelTempUserInfo> _panelTempUserCount = new ConcurrentDictionary<string, PanelTempUserInfo>();
        public TempUserManager(
            ILogger<TempUserManager> logger,
            ITenantDatabaseLocator dbLocator,
            IDatabaseOperations databaseOperations,
            IPanelStateManager panelStateManager,
            DuplicatePINTableProcessor duplicatePINTableProcessor
        )
        {
            _logger = logger;
            _dbLocator = dbLocator;
            _databaseOperations = databaseOperations;
            _panelStateManager = panelStateManager;
            _duplicatePINTableProcessor = duplicatePINTableProcessor;
        }

        /// <summary>
        /// Only sends the query. The reply is not awaited or read here, so the cache changes only
        /// when UpdateTempUserInfo is called.
        /// </summary>
        public async Task RequestTempUserInfo(IPanelSession session)
        {
            var cmd = new UserControlQueryTempInfoCommand(session.PanelId);
            await session.Send(cmd);
        }

        /// <summary>
        /// Creates the panel's entry on its first report, or overwrites the existing one. The
        /// empty-space figure becomes Capacity, and the session's firmware type is stored so the
        /// add methods can check it against the supported list.
        /// </summary>
        public void UpdateTempUserInfo(IPanelSession session, int numOfUsers, int numOfEmptyUserSpace)
        {
            var panelKey = $"{session.TenantId}::{session.PanelId}";
            var info = _panelTempUserCount.GetOrAdd(panelKey, new PanelTempUserInfo());

            info.TempUserCount = numOfUsers;
            info.Capacity = numOfEmptyUserSpace;
            info.FirmwareType = session.FirmwareDeviceType;
            
            _logger.LogDebug("Temp User Manager reports panel {0} has {1} temp users with {2} remaining capacity", session.MacAddress, info.TempUserCount, info.Capacity);
        }

        public async Task ClearTemporaryUsers(IPanelSession session)
        {
            // Panels of these three firmware types never receive the clear command, and their
            // cache entry is left untouched.
            if (session.FirmwareDeviceType == FirmwareDeviceType.Snap_B50 ||
                session.FirmwareDeviceType == FirmwareDeviceType.Snap_CX ||
                session.FirmwareDeviceType == FirmwareDeviceType.Snap_C1)
                return;

            var cmd = new UserControlClearTempTableCommand(session.PanelId);
            await session.Send(cmd);

            // The entry is reset before the reload, so the capacity checks in AddTempUser pass and
            // the counters count only what is re-added. Capacity is set to 100 locally without
            // waiting for a panel reply. An entry created here keeps the default FirmwareType
            // until UpdateTempUserInfo sets it.
            var panelKey = $"{session.TenantId}::{session.PanelId}";
            var info = _panelTempUserCount.GetOrAdd(panelKey, new PanelTempUserInfo());
            info.TempUserCount = 0;
            info.Capacity = 100;

            using var db = await _dbLocator.LocateDatabase(session.TenantId);

            // Loads every TempAPGUsers row of the tenant with its Visit, then re-sends each user's
            // credentials for that visit's start and end times to this session's panel only.
            var records = await db.TempAPGUsers
                .Include(a => a.Visit)
                .ToListAsync();

            foreach (var record in records)
            {
                var userInfo = await _databaseOperations.QueryTempUser(db.Database.GetDbConnection(), record.UserId, record.Visit.UtcStartTime, record.Visit.UtcEndTime);
                foreach (var cred in userInfo.Where(e => e.PanelId == (int)session.PanelId))
                    await AddTempUser(session.TenantId, (int)session.PanelId, new List<TempUserEntry> { cred });
            }

            // FirstAsync throws if no customer row matches the session's CustomerId, so the
            // duplicate-PIN step needs that row to exist.
            var allowDuplicatePINs = await db.Customers
                .Where(a => a.Id == session.CustomerId)
                .Select(a => a.AllowDuplicatePINs)
                .FirstAsync();

            if (allowDuplicatePINs)
            {
                // Duplicate-PIN credentials go only to this session's panel, through the list
                // overload, which returns one result per credential.
                var credentials = await _duplicatePINTableProcessor.GenerateTempDuplicatePINs(db, session);
                await AddTempUser(session.TenantId, (int)session.PanelId, credentials);
            }

            _logger.LogDebug("Temp User Manager clearing panel {0} temp users", session.MacAddress);
        }

        /// <summary>
        /// Sends credentials one panel at a time, working through the query rows grouped by panel.
        /// The checks run in this order: cached entry, supported model, enough Capacity for the group, live
        /// session, then the excluded Snap types. The first check that fails records that panel's
        /// result and skips the panel. Capacity is checked once per panel, before its group is
        /// sent.
        /// </summary>
        public async Task<Dictionary<int, TempUserResult>> AddTempUser(Guid tenantId, int userId, DateTime? startTime = null, DateTime? endTime = null)
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);

            var retval = new Dictionary<int, TempUserResult>();
            var userInfo = await _databaseOperations.QueryTempUser(db.Database.GetDbConnection(), userId, startTime, endTime);

            // Rows are grouped by PanelId, so a user found on three panels produces three
            // dictionary entries. Each panel appears once in the grouping, so Add never meets a
            // duplicate key.
            foreach (var group in userInfo.GroupBy(e => e.PanelId))
            {
                var panelKey = $"{tenantId}::{group.Key}";

                if (_panelTempUserCount.TryGetValue(panelKey, out var info) == false)
                {
                    //add panel failure
                    retval.Add(group.Key, TempUserResult.UnregisteredPanel);
                    continue;
                }

                if (_supportedModels!.Contains(info.FirmwareType) == false)
                {
                    retval.Add(group.Key, TempUserResult.UnsupportedModel);
                    continue;
                }

                if (info.Capacity < group.Count())
                {
                    //add panel feedback that no space is available
                    retval.Add(group.Key, TempUserResult.InsufficientSpace);
                    continue;
                }

                // A cached entry alone is not enough: the panel must also have a live session, or
                // it gets UnregisteredPanel.
                var panel = await _panelStateManager.FindPanel<IPanelSession>(tenantId, (uint)group.Key);
                if (panel == null)
                {
                    //add panel faulure
                    retval.Add(group.Key, TempUserResult.UnregisteredPanel);
                    continue;
                }

                // Panels of these types are skipped without adding any result, so callers will
                // find no key for them.
                if (panel.FirmwareDeviceType == FirmwareDeviceType.Snap_B50 ||
                  panel.FirmwareDeviceType == FirmwareDeviceType.Snap_CX ||
                  panel.FirmwareDeviceType == FirmwareDeviceType.Snap_C1)
                    continue;

                foreach (var cred in group)
                {
                    var command = new UserControlAddTempCommand(cred);
                    await panel.Send(command);

                    // The counters follow commands sent, not panel replies. Each credential sent
                    // adds one user and takes one unit of capacity.
                    lock (info)
                    {
                        info.TempUserCount++;
                        info.Capacity--;
                    }
                }

                retval.Add(group.Key, TempUserResult.Success);
            }

            return retval;  
        }
        /// <summary>
        /// Per-credential variant for a single panel, used for duplicate-PIN entries. Results are
        /// keyed "userId::pin", so user 42 with PIN 1234 gives "42::1234". Two credentials with the
        /// same pair make Dictionary.Add throw.
        /// </summary>
        public async Task<Dictionary<string, TempUserResult>> AddTempUser(Guid tenantId, int panelId, List<TempUserEntry> creds)
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);
            var retval = new Dictionary<string, TempUserResult>();

            var panelKey = $"{tenantId}::{panelId}";

            foreach (var cred in creds)
            {
                var credKey = $"{cred.UserId}::{cred.UserPinNumber}";
                // The panel checks are repeated for every credential. With Capacity 1 and three
                // credentials, the first gets Success and the next two get InsufficientSpace,
                // because Capacity drops to 0 after the first send.
                if (_panelTempUserCount.TryGetValue(panelKey, out var info) == false)
                {
                    //add panel failure
                    retval.Add(credKey, TempUserResult.UnregisteredPanel);
                    continue;
                }

                if (_supportedModels!.Contains(info.FirmwareType) == false)
                {
                    retval.Add(credKey, TempUserResult.UnsupportedModel);
                    continue;
                }

                if (info.Capacity == 0)
                {
                    //add panel feedback that no space is available
                    retval.Add(credKey, TempUserResult.InsufficientSpace);
                    continue;
                }

                var panel = await _panelStateManager.FindPanel<IPanelSession>(tenantId, (uint)panelId);
                if (panel == null)
                {
                    //add panel faulure
                    retval.Add(credKey, TempUserResult.UnregisteredPanel);
                    continue;
                }

                if (panel.FirmwareDeviceType == FirmwareDeviceType.Snap_B50 ||
                  panel.FirmwareDeviceType == FirmwareDeviceType.Snap_CX ||
                  panel.FirmwareDeviceType == FirmwareDeviceType.Snap_C1)
                    continue;

                var command = new UserControlAddTempCommand(cred);
                await panel.Send(command);

                lock (info)
                {
                    info.TempUserCount++;
                    info.Capacity--;
                }

                retval.Add(credKey, TempUserResult.Success);
            }

            return retval;
        }

       

        /// <summary>
        /// Removes a user's temporary credentials from each panel that QueryTempUser lists; here it
        /// is called without a start or end time. Only the cached entry and the live session are
        /// checked, so the model and capacity checks do not apply.
        /// </summary>
        public async Task<Dictionary<int, TempUserResult>> DeleteTempUser(Guid tenantId, int userId)
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);

            var retval = new Dictionary<int, TempUserResult>();
            var userInfo = await _databaseOperations.QueryTempUser(db.Database.GetDbConnection(), userId);
            foreach (var group in userInfo.GroupBy(e => e.PanelId))
            {
                var panelKey = $"{tenantId}::{group.Key}";

                if (_panelTempUserCount.TryGetValue(panelKey, out var info) == false)
                {
                    //add panel failure
                    retval.Add(group.Key, TempUserResult.UnregisteredPanel);
                    continue;
                }

                var panel = await _panelStateManager.FindPanel<IPanelSession>(tenantId, (uint)group.Key);
                if (panel == null)
                {
                    //add failure to return no panel found
                    retval.Add(group.Key, TempUserResult.UnregisteredPanel);
                    continue;
                }

                if (panel.FirmwareDeviceType == FirmwareDeviceType.Snap_B50 ||
                  panel.FirmwareDeviceType == FirmwareDeviceType.Snap_CX ||
                  panel.FirmwareDeviceType == FirmwareDeviceType.Snap_C1)
                    continue;

                foreach (var cred in group)
                {
                    // SiteCode and CardNumber are read with .Value, so a row missing either one
                    // throws InvalidOperationException.
                    var delCommand = new UserControlRemoveTempCommand((uint)group.Key, (ushort)cred.SiteCode.Value, (uint)cred.UnsignedCardNumber.Value);
                    await panel.Send(delCommand);

                    // Credentials not tied to an existing user are also disabled on the panel
                    // after their temporary entry is removed. Existing users get only the remove
                    // command.
                    if (cred.IsExistingUser == false)
                        await panel.Send(new UserDisableCommand(panel.PanelId, (ushort)cred.SiteCode.Value, (uint)cred.UnsignedCardNumber.Value));

                    lock (info)
                    {
                        info.TempUserCount--;
                        info.Capacity++;
                    }
                }

                retval.Add(group.Key, TempUserResult.Success);
            }

            return retval;
        }
    }

    /// <summary>
    /// Cached figures for one panel. TempUserCount and Capacity are set from reports or reset on
    /// clear, then changed by one for each credential sent.
    /// </summary>
    public class PanelTempUserInfo
    {
        public FirmwareDeviceType FirmwareType { get; set; }
        public int TempUserCount { get; set; }
        public int Capacity { get; set; }
    }
}

/*
 * Keeps each tenant's access control database in step with Microsoft Graph. Linked directory
 * groups map to access privilege groups, and their members are imported as users with mapped
 * custom fields, card and PIN credentials, and profile photos. A per-tenant System.Timers.Timer
 * calls DoSync, which reads group membership deltas and applies all additions before any removal.
 * It then saves the new delta links, adds credentials, imports photos and applies the tenant-wide
 * user attribute delta. ForceRefresh rebuilds memberships from full member lists instead. A
 * per-tenant busy flag keeps a sync and a refresh from running at the same time for one tenant.
 */
using ProtectorNet.EntraID.DTO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Azure.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.Security.Cryptography;
using ProtectorNet.Db;
using ProtectorNet.Db.EntraID;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Database.SQL;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Graph.Users.Item;
using Microsoft.Kiota.Abstractions;
using SkiaSharp;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Storage;
using ProtectorNet.CommonActors;
using Microsoft.Graph.Models.ODataErrors;
using ProtectorNet.Lang;
using Microsoft.FeatureManagement;
using User = Microsoft.Graph.Models.User;

namespace ProtectorNet.EntraID
{
    public partial class EntraIDServer : IEntraID
    {
        /// <summary>
        /// Opens the database context of a tenant. Each public entry point, CreateSyncContext,
        /// GetDeltaUsersInternal and RemoveAccessPrivilegeGroup open and dispose their own context
        /// through it. Tracked entities therefore belong to the context of the method that loaded
        /// them, and changes only reach the database through that context's SaveChangesAsync.
        /// </summary>
        private readonly ITenantDatabaseLocator _databaseLocator;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly ILogger<EntraIDServer> _logger;
        /// <summary>
        /// Decrypts the stored client secret in CreateSyncContext, with the client id passed as the
        /// second argument. A null result aborts the context build with an exception.
        /// </summary>
        private readonly ICredentialConverter _credentialConverter;
        private readonly IDatabaseOperations _dbOperations;
        /// <summary>
        /// Holds profile photos as image files. The user record keeps only the file path
        /// returned by SaveFileAsync, plus the photo version fingerprint in EntraPhotoEtag.
        /// </summary>
        private readonly IFileStorage _fileStorage;
        /// <summary>
        /// Checked on every photo import for the ProfilePictures vendor feature. The tenant's own
        /// ImportProfilePictures setting only takes effect when this gate is open as well.
        /// </summary>
        private readonly IFeatureManager _featureManager;
        /// <summary>
        /// The "EntraID" settings: the authority and Graph hosts that take the place of the cloud's own where set.
        /// </summary>
        private readonly EntraIDOptions _options;
        /// <summary>
        /// Trigger labels used only in log messages. SyncTriggerManual is also the default trigger
        /// argument of DoSync.
        /// </summary>
        private const string SyncTriggerTimer = "Timer";
        private const string SyncTriggerManual = "Manual";
        /// <summary>
        /// One polling timer per tenant id. AddOrUpdateTimer replaces an entry and disposes the old
        /// timer. DeleteTimer removes an entry and leaves stopping the timer to the caller.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Timer> _entraIdTimers = new ConcurrentDictionary<Guid, Timer>();
        /// <summary>
        /// Per-tenant sync flag shared by DoSync and ForceRefresh. A tenant without an entry counts
        /// as idle, because TryBeginSync seeds the entry with false before the compare-and-swap.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, bool> _isBusy = new ConcurrentDictionary<Guid, bool>();
        /// <summary>
        /// Time of the last full photo sweep per tenant. A missing entry reads as DateTime.MinValue
        /// in ShouldRunPhotoSweep, so the first eligible sync of a tenant always sweeps.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DateTime> _lastPhotoSweep = new ConcurrentDictionary<Guid, DateTime>();

        public EntraIDServer(ITenantDatabaseLocator databaseLocator, IMultiTenantConfigurationManager multiTenantConfigurationManager, 
            ILogger<EntraIDServer> logger, ICredentialConverter credentialConverter, IDatabaseOperations dbOperations, 
            IFileStorage fileStorage, IFeatureManager featureManager, IOptions<EntraIDOptions> options)
        {
            _options = options.Value;
            _databaseLocator = databaseLocator;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _logger = logger;
            _credentialConverter = credentialConverter;
            _dbOperations = dbOperations;
            _fileStorage = fileStorage;
            _featureManager = featureManager;
        }

		public async Task Start()
		{
            _logger.LogInformation("Starting EntraID Timer");
			// In single-tenant mode the default tenant is the only entry, so the loop below runs
			// exactly once.
			var tenants = _multiTenantConfigurationManager.MultiTenantMode
				? _multiTenantConfigurationManager.GetEnabledTenants().ToList()
				: new List<TenantConfig>() { _multiTenantConfigurationManager.GetDefaulTenant(null) };

			foreach (var tenant in tenants)
			{
				// Each tenant is started separately, so one failing tenant doesn't stop the timers
				// of the others. For example, a PollingTime of 0 gives an Interval of 0, which
				// System.Timers.Timer rejects with an ArgumentException. That exception is logged
				// here and the loop moves on.
				try
				{
					await StartTenantTimer(tenant.Id);
				}
				catch (Exception e)
				{
                    _logger.LogError(e, "EntraID: could not start the polling timer for tenant {TenantId}", tenant.Id);
				}
			}
		}

        /// <summary>
        /// Returns the current polling timer for a tenant, if one exists.
        /// </summary>
        /// <param name="tenantId">The tenant id</param>
        /// <returns>The polling timer, or null when the tenant has no timer</returns>
        private Timer GetTimer(Guid tenantId)
        {
            var contain = _entraIdTimers.ContainsKey(tenantId);
            if (contain)
                return _entraIdTimers[tenantId];
            return null;
        }

        /// <summary>
        /// Removes and returns the polling timer of a tenant, if one exists.
        /// </summary>
        /// <param name="tenantId">The tenant id</param>
        /// <returns>The removed polling timer, or null when the tenant has no timer</returns>
        private Timer DeleteTimer(Guid tenantId)
        {
            _entraIdTimers.TryRemove(tenantId, out var timer);
            return timer;
        }

        /// <summary>
        /// Adds the polling timer of a tenant. An already running timer of the tenant is stopped and disposed first.
        /// </summary>
        /// <param name="tenantId">The tenant id</param>
        /// <param name="timer">The new polling timer</param>
        /// <returns>True when the timer is stored, false otherwise</returns>
        private bool AddOrUpdateTimer(Guid tenantId, Timer timer)
        {
            // Any previous timer is stopped and disposed before the swap, so the old and new
            // timers never both fire syncs. TryUpdate swaps only while the stored value is still
            // the disposed timer. Its result is returned, and StartTenantTimer doesn't use it.
            Timer tempTimer = GetTimer(tenantId);
            if (tempTimer != null)
            {
                tempTimer.Stop();
                tempTimer.Dispose();
                return _entraIdTimers.TryUpdate(tenantId, timer, tempTimer);
            }
            return _entraIdTimers.TryAdd(tenantId, timer);
        }

        /// <summary>
        /// Tries to take the sync in progress flag of a tenant. Only one sync per tenant is allowed at the same time.
        /// </summary>
        /// <param name="tenantId">The tenant id</param>
        /// <returns>True when the caller is the only running sync of the tenant, false otherwise</returns>
        private bool TryBeginSync(Guid tenantId)
        {
            // Works as an atomic test-and-set. TryAdd only creates the entry when it is missing,
            // and TryUpdate flips false to true only if the current value is false. When a timer
            // tick and a manual sync arrive together, exactly one TryUpdate succeeds and the other
            // caller gets false and returns EntraSyncInProgress.
            _isBusy.TryAdd(tenantId, false);
            return _isBusy.TryUpdate(tenantId, true, false);
        }

        /// <summary>
        /// Releases the sync in progress flag of a tenant.
        /// </summary>
        /// <param name="tenantId">The tenant id</param>
        private void EndSync(Guid tenantId)
        {
            // Called from the finally blocks of DoSync and ForceRefresh, so the flag is released
            // after success, after a caught failure, and after an exception thrown while recording
            // the error.
            _isBusy[tenantId] = false;
        }

        /// <summary>
        /// Reads the EntraID configuration of a tenant and starts its polling timer.
        /// Does nothing when the tenant has no complete configuration or no ready AccessPrivilegeGroups.
        /// </summary>
        /// <param name="tenantId">The tenant id</param>
        public async Task StartTenantTimer(Guid tenantId)
        {
            using (var db = await _databaseLocator.LocateDatabase(tenantId))
            {
                if (db == null)
                    return;
                var entraConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
                if (entraConfig == null)
                    return;
                // Only groups that aren't soft deleted, with EntraId source and a group id, count.
                // With none, no timer is created, and any timer the tenant already has keeps
                // running.
                int accessPrivilegeGroups = await db.AccessPrivilegeGroups.FilterSoftDeleted().Where(e => e.GroupSource == ObjectSource.EntraId && e.EntraID != null).CountAsync();
                if (accessPrivilegeGroups == 0)
                    return;

                // PollingTime is in minutes. For example, 15 minutes gives 15 × 60 000 = 900 000
                // ms.
                var pollingTime = TimeSpan.FromMinutes(entraConfig.PollingTime).TotalMilliseconds;
                var timer = new Timer();
                timer.Interval = pollingTime;
                // The handler is an async void lambda. An exception escaping it would be rethrown
                // on the thread pool and end the process, so DoSync failures are caught and logged
                // here. DoSync normally returns failures as results instead.
                timer.Elapsed += async (sender, e) =>
                {
                    try
                    {
                        await DoSync(tenantId, SyncTriggerTimer);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "EntraID: timer sync failed unexpectedly for tenant {TenantId}", tenantId);
                    }
                };
                // With AutoReset the timer fires every interval even while a previous sync is
                // still running. Such overlapping ticks are turned away by TryBeginSync inside
                // DoSync.
                timer.AutoReset = true;
                timer.Enabled = true;
                // Storing the timer disposes any timer the tenant already had. Calling
                // StartTenantTimer again, as AddGroup does, restarts the countdown from zero.
                AddOrUpdateTimer(tenantId, timer);
                _logger.LogInformation("EntraID: polling timer started for tenant {TenantId} with a {PollingMinutes} minute interval", tenantId, entraConfig.PollingTime);
            }
        }

        /// <summary>
        /// The DoSync collects all groups and finds and adds users to the database that belong to that group.
        /// </summary>
        /// <param name="tenantId">The tenant id</param>
        /// <param name="trigger">What started the sync: "Timer" for a scheduled pass, anything else for a manual trigger</param>
        public async Task<EntraResponse<bool>> DoSync(Guid tenantId, string trigger = SyncTriggerManual)
        {
            using (var db = await _databaseLocator.LocateDatabase(tenantId))
            {
                if (db == null)
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = Validation.DbNotFound };
                var entraConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
                if (entraConfig == null)
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = Validation.NoEntraConfigExists };
                // The checks run before the busy flag is taken, so these early returns need no
                // EndSync. A tenant with no linked group gets APGNotFound rather than a no-op
                // success.
                var accessPrivilegeGroups = await db.AccessPrivilegeGroups.FilterSoftDeleted().Where(e => e.GroupSource == ObjectSource.EntraId && e.EntraID != null).ToListAsync();
                if (accessPrivilegeGroups.Count == 0)
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = Validation.APGNotFound };

                if (!TryBeginSync(tenantId))
                {
                    _logger.LogInformation("EntraID: sync ({Trigger}) skipped for tenant {TenantId} because another sync is already running", trigger, tenantId);
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = Validation.EntraSyncInProgress };
                }
                try
                {
                    var stopwatch = Stopwatch.StartNew();
                    _logger.LogInformation("EntraID: sync ({Trigger}) starting for tenant {TenantId} across {GroupCount} linked groups", trigger, tenantId, accessPrivilegeGroups.Count);
                    // The customer lookup sits inside the try block, so a missing customer is
                    // recorded as the sync error on the configuration like any other failure.
                    var customer = await db.Customers.Include(e => e.SecurityLevels).FirstOrDefaultAsync();
                    if (customer == null)
                        throw new Exception(Validation.CustomerNotFound);
                    // New users get the security level with the lowest Level value. FirstOrDefault
                    // yields 0 when the customer has no security levels.
                    int slId = customer.SecurityLevels.OrderBy(a => a.Level).Select(e => e.Id).FirstOrDefault();
                    // Builds the Graph client, the select list and the credential configurations
                    // once. Every phase below reuses that single context.
                    var context = await CreateSyncContext(tenantId);

                    //PHASE 1: fetch the membership delta of every linked group.
                    var groupDeltas = new List<GroupDelta>();
                    // Every linked group's delta is fetched before anything is written. A Graph
                    // failure here throws into the catch block with the database untouched and the
                    // stored delta links unchanged, so the next sync reads the same changes again.
                    foreach (var apg in accessPrivilegeGroups)
                        groupDeltas.Add(await FetchGroupDelta(context, apg));

                    //PHASE 2: apply every membership addition first, so a group removal can never
                    //revoke an access privilege group another group only just granted.
                    var createdUsers = new Dictionary<User, ProtectorNet.Db.User>();
                    // processedEntraIds is shared across all groups of this pass, together with
                    // createdUsers. The same directory user reached through two linked groups is
                    // then handled against one shared set.
                    var processedEntraIds = new HashSet<string>();
                    // Additions are applied in the order of the group list, passing the customer
                    // id and default security level used when a user has to be created.
                    foreach (var groupDelta in groupDeltas)
                        await ApplyGroupAdditions(db, context, groupDelta, customer.Id, slId, createdUsers, processedEntraIds);

                    //PHASE 3: apply membership removals only after every addition is in place.
                    foreach (var groupDelta in groupDeltas)
                        foreach (var deltaUser in groupDelta.Removed)
                            await RemoveUser(db, deltaUser.Id, groupDelta.Group);

                    //PHASE 4: advance the group delta links in the same context as the changes, so a
                    //failure in any phase above leaves the link untouched and the next sync re-reads them.
                    foreach (var groupDelta in groupDeltas)
                    {
                        // NewDeltaLink is the deltaLink of the last page fetched for that group.
                        // Storing it marks every membership event read so far as consumed.
                        groupDelta.Group.EntraDeltaLink = groupDelta.NewDeltaLink;
                        groupDelta.Group.LastEntraSync = DateTime.UtcNow;
                    }
                    // This single save commits additions, removals, delta links and LastEntraSync
                    // together. It also gives newly created users their database ids, which the
                    // credential step uses as user ids in the conflict cache and conflict records.
                    await db.SaveChangesAsync();

                    //PHASE 5: add the credentials of the created users, then import the profile photos
                    await AddCredentialsForUsers(db, context, createdUsers);
                    // By default photos are imported only for users created or touched by
                    // membership additions in this pass.
                    IReadOnlyCollection<ProtectorNet.Db.User> photoUsers = createdUsers.Values.ToList();
                    // ShouldRunPhotoSweep is evaluated only when photos are enabled, because &&
                    // short-circuits. Tenants with photos disabled never use up their 24 hour
                    // sweep window. A sweep replaces the user list with every EntraID sourced user
                    // that isn't soft deleted.
                    if (context.ImportProfilePictures && ShouldRunPhotoSweep(tenantId))
                    {
                        //Idle timer pass: re-read the photo of every EntraID user so photos changed
                        //without any group membership change are picked up as well.
                        photoUsers = await db.Users.FilterSoftDeleted().Where(e => e.UserSource == ObjectSource.EntraId && e.EntraId != null).ToListAsync();
                        _logger.LogInformation("EntraID: running the daily profile photo sweep for tenant {TenantId} across {UserCount} users", tenantId, photoUsers.Count);
                    }
                    // Photo failures are logged inside ImportProfilePicturesAsync and never
                    // rethrown, so they can't fail the sync.
                    await ImportProfilePicturesAsync(db, context, tenantId, photoUsers);

                    //PHASE 6: add or delete user attributes (userDeltaLink stays a tenant wide link here)
                    var deltaUserResult = await GetDeltaUsersInternal(tenantId, context);
                    if (!deltaUserResult.IsSuccessful)
                        throw new Exception(deltaUserResult.ErrorMessage);

                    // LastSync advances and the stored error message is cleared only when every
                    // earlier phase succeeded.
                    entraConfig.LastSync = DateTime.UtcNow;
                    entraConfig.SyncErrorMessage = null;
                    await db.SaveChangesAsync();

                    //PHASE 7: adapt the polling timer to the configured polling time
                    var pollingTime = TimeSpan.FromMinutes(entraConfig.PollingTime).TotalMilliseconds;
                    // Setting Interval on a running System.Timers.Timer restarts its countdown, so
                    // a changed PollingTime takes effect from the end of this sync. With no timer,
                    // for example after a manual sync for a tenant whose start failed,
                    // StartTenantTimer creates one.
                    var timer = GetTimer(tenantId);
                    if (timer != null)
                        timer.Interval = pollingTime;
                    else
                        await StartTenantTimer(tenantId);

                    stopwatch.Stop();
                    _logger.LogInformation("EntraID: sync ({Trigger}) finished for tenant {TenantId} in {ElapsedMs} ms with {AddedCount} membership additions and {RemovedCount} membership removals", trigger, tenantId, stopwatch.ElapsedMilliseconds, groupDeltas.Sum(g => g.Added.Count), groupDeltas.Sum(g => g.Removed.Count));
                    return new EntraResponse<bool>() { IsSuccessful = true, Result = true };
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "EntraID: sync ({Trigger}) failed for tenant {TenantId}", trigger, tenantId);
                    try
                    {
                        //Unflushed Local additions must not surface as spurious Tracked users on the error save.
                        db.ChangeTracker.Clear();
                        // The configuration is read again because ChangeTracker.Clear detached the
                        // instance loaded at the start of the sync.
                        var failedConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
                        if (failedConfig != null)
                        {
                            // A Graph failure whose message contains the text "Invalid client
                            // secret" is stored as the localized EntraInvalidClientSecret message.
                            // Every other failure stores the raw exception message.
                            failedConfig.SyncErrorMessage = ex.Message.Contains("Invalid client secret") ? Validation.EntraInvalidClientSecret : ex.Message;
                            await db.SaveChangesAsync();
                        }
                    }
                    catch (Exception saveEx)
                    {
                        _logger.LogError(saveEx, "EntraID: could not record the sync error for tenant {TenantId}", tenantId);
                    }
                    // The caller always gets the raw exception message, even when a localized
                    // message was stored on the configuration.
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = ex.Message };
                }
                finally
                {
                    EndSync(tenantId);
                }
            }
        }

        /// <summary>
        /// Force refreshes the Access Privilaged Group users of all linked EntraID groups.
        /// Every membership found in EntraID receives the EntraID priviliges again and everything else receives the EntraID priviliges removed.
        /// Full membership sync - used by DoSync and whenever an APG is linked.
        /// Missing users are created with a soft delete filter - meaning a previously deleted user will be restored.
        /// </summary>
        /// <param name="tenantId">The tenant id</param>
        public async Task<EntraResponse<bool>> ForceRefresh(Guid tenantId)
        {
            using (var db = await _databaseLocator.LocateDatabase(tenantId))
            {
                if (db == null)
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = Validation.DbNotFound };
                var customer = await db.Customers.Include(e => e.SecurityLevels).FirstOrDefaultAsync();
                if (customer == null)
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = Validation.CustomerNotFound };
                int customerId = customer.Id;
                int slId = customer.SecurityLevels.OrderBy(a => a.Level).Select(e => e.Id).FirstOrDefault();
                var entraConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
                if (entraConfig == null)
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = Validation.NoEntraConfigExists };
                // The same group filter as StartTenantTimer and DoSync. These ids also decide
                // which memberships phase 2 may treat as stale.
                var accessPrivilegeGroups = await db.AccessPrivilegeGroups.FilterSoftDeleted().Where(e => e.GroupSource == ObjectSource.EntraId && e.EntraID != null).ToListAsync();
                if (accessPrivilegeGroups.Count == 0)
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = Validation.APGNotFound };

                if (!TryBeginSync(tenantId))
                {
                    _logger.LogInformation("EntraID: refresh skipped for tenant {TenantId} because another sync is already running", tenantId);
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = Validation.EntraSyncInProgress };
                }
                try
                {
                    _logger.LogInformation("EntraID: refresh starting for tenant {TenantId} across {GroupCount} linked groups", tenantId, accessPrivilegeGroups.Count);
                    var stopwatch = Stopwatch.StartNew();
                    // The sync context opens and disposes its own database context, so only the
                    // Graph client and configuration lists carry over into this method.
                    var context = await CreateSyncContext(tenantId);

                    //Resolve the members of all linked groups first, so any failure here leaves the database untouched.
                    var groupMembers = new Dictionary<ProtectorNet.Db.AccessPrivilegeGroup, List<User>>();
                    foreach (var apg in accessPrivilegeGroups)
                    {
                        // GetUsersForGroupLong reports failures as results instead of throwing.
                        // They are turned into exceptions here so the catch block handles every
                        // failure the same way.
                        var res = await GetUsersForGroupLong(context, apg.EntraID);
                        if (!res.IsSuccessful)
                            throw new Exception(res.ErrorMessage);
                        // A successful response with a null list is rejected too, so an empty
                        // Graph answer can't be mistaken for an empty group and strip every
                        // membership.
                        if (res.Result == null)
                            throw new Exception(Validation.EntraGroupReturnedNullMembers);
                        groupMembers.Add(apg, res.Result);
                        _logger.LogInformation("EntraID: refresh found {MemberCount} members in group '{GroupName}' (APG {ApgId})", res.Result.Count, apg.Name, apg.Id);
                    }

                    //The EntraId based memberships the linked groups grant - everything else is stale.
                    var desiredMemberships = new Dictionary<string, HashSet<int>>();
                    // Builds EntraId to set of APG ids. For example, a user returned by the groups
                    // of APG 3 and APG 7 maps to {3, 7}. Any EntraID membership outside that set
                    // is treated as stale below.
                    foreach (var pair in groupMembers)
                        foreach (var member in pair.Value)
                        {
                            // Members that aren't users become null in GetUsersForGroupLong and
                            // are skipped here, as are users without an id.
                            if (member?.Id == null)
                                continue;
                            if (!desiredMemberships.TryGetValue(member.Id, out var groupIds))
                            {
                                groupIds = new HashSet<int>();
                                desiredMemberships.Add(member.Id, groupIds);
                            }
                            groupIds.Add(pair.Key.Id);
                        }

                    //PHASE 1: collect created users first, then process AccessPrivillegeGroup users
                    var createdUsers = new Dictionary<User, ProtectorNet.Db.User>();
                    var processedEntraIds = new HashSet<string>();
                    foreach (var pair in groupMembers)
                    {
                        foreach (var member in pair.Value)
                        {
                            if (member == null)
                                continue;
                            // AddUser runs for every group and member pair so each membership and
                            // partition link is created. For a user in two groups, the second call
                            // finds the first call's unsaved user through the Local fallback in
                            // AddUser. Only the first pair per EntraId enters createdUsers, so
                            // credentials and photos are processed once per user.
                            var addedUser = await AddUser(db, context, member, pair.Key, customerId, slId);
                            if (member.Id != null && processedEntraIds.Add(member.Id))
                                createdUsers.Add(member, addedUser);
                        }
                    }
                    //PHASE 2: soft delete users which no longer belong to a linked EntraID group. The db round trip
                    //joins every EntraID user with the privilege groups (no AsNoTracking - the removals are tracked changes).
                    var entraApgIds = accessPrivilegeGroups.Select(e => e.Id).ToHashSet();
                    // The query doesn't filter soft deleted users, so users deleted earlier are
                    // visited as well. Their leftover memberships are cleaned, but the Deleted
                    // check below keeps them from being deleted again.
                    var usersInSystem = await db.Users.Include(e => e.Cards).Include(e => e.AccessPrivillegeGroups).ThenInclude(a => a.AccessPrivilegeGroup).Where(e => e.UserSource == ObjectSource.EntraId && e.EntraId != null).ToListAsync();
                    foreach (var user in usersInSystem)
                    {
                        // desired stays null when the user appears in no linked group. Then every
                        // membership in a linked group is stale.
                        desiredMemberships.TryGetValue(user.EntraId, out var desired);
                        var staleMemberships = user.AccessPrivillegeGroups.Where(e => entraApgIds.Contains(e.AccessPrivilegeGroupId) && (desired == null || !desired.Contains(e.AccessPrivilegeGroupId))).ToList();
                        foreach (var stale in staleMemberships)
                        {
                            user.AccessPrivillegeGroups.Remove(stale);
                            _logger.LogInformation("EntraID: refresh removed stale membership of user {FirstName} {LastName} (Id {UserId}, EntraId {EntraId}) in APG {ApgId}", user.FirstName, user.LastName, user.Id, user.EntraId, stale.AccessPrivilegeGroupId);
                        }
                        // The Deleted check keeps an already deleted user from being stamped
                        // again. A new DeletedOn would no longer match the stamp on the cards
                        // deleted with the user, and AddUser restores exactly the cards whose
                        // DeletedOn equals the user's.
                        if ((desired == null || desired.Count == 0) && !user.Deleted)
                            SoftDeleteUserWithCards(user);
                    }

                    // One save commits the created users, new links, stale removals and soft
                    // deletes, and gives new users their ids before the credential step.
                    await db.SaveChangesAsync();

                    //PHASE 3: add the credentials of the created users, then import the profile photos
                    await AddCredentialsForUsers(db, context, createdUsers);
                    await ImportProfilePicturesAsync(db, context, tenantId, createdUsers.Values.ToList());
                    // Recording the sweep time here makes the next DoSync passes skip the full
                    // photo sweep for 24 hours. Only photos of the users collected in createdUsers
                    // were imported just now.
                    if (context.ImportProfilePictures)
                        _lastPhotoSweep[tenantId] = DateTime.UtcNow;
                    stopwatch.Stop();
                    _logger.LogInformation("EntraID: refresh finished for tenant {TenantId} in {ElapsedMs} ms", tenantId, stopwatch.ElapsedMilliseconds);
                    return new EntraResponse<bool>() { IsSuccessful = true, Result = true };
                }
                catch (Exception ex)
                {
                    // Discards unsaved tracked changes so a partly applied refresh isn't written
                    // by a later save in this context. Unlike DoSync, no error message is stored
                    // on the configuration.
                    db.ChangeTracker.Clear();
                    _logger.LogError(ex, "EntraID: refresh failed for tenant {TenantId}", tenantId);
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = ex.Message };
                }
                finally
                {
                    EndSync(tenantId);
                }
            }
        }

        /// <summary>
        /// Deletes the EntraID configuration of the tenant. Also removes the AccessPrivilegeGroup.
        /// </summary>
        /// <param name="tenantId">The tenant id</param>
        public async Task<EntraResponse<bool>> DeleteEntraConfig(Guid tenantId)
        {
            using (var db = await _databaseLocator.LocateDatabase(tenantId))
            {
                if (db == null)
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = Validation.DbNotFound };

                var entraConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
                if (entraConfig == null)
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = Validation.NoEntraConfigExists };

                try
                {
                    //Remove every linked AccessPrivilegeGroup - this unlinks the users and soft deletes their cards no longer granted by anything else.
                    var accessPrivilegeGroups = await db.AccessPrivilegeGroups.FilterSoftDeleted().Where(e => e.GroupSource == ObjectSource.EntraId && e.EntraID != null).ToListAsync();
                    // RemoveAccessPrivilegeGroup works in its own database context and logs and
                    // swallows its own failures. A group that fails to unlink doesn't stop the
                    // configuration from being deleted below.
                    foreach (var accessPrivilegeGroup in accessPrivilegeGroups)
                    {
                        await RemoveAccessPrivilegeGroup(tenantId, accessPrivilegeGroup.Id);
                    }

                    // The configuration row is removed only after every linked group was
                    // processed. From then on DoSync, ForceRefresh and StartTenantTimer return
                    // early for this tenant.
                    db.EntraIDConfigs.Remove(entraConfig);
                    await db.SaveChangesAsync();

                    //Stop the polling timer of the tenant.
                    var timer = DeleteTimer(tenantId);
                    // Stopping and disposing the removed timer ends the scheduled ticks.
                    // StartTenantTimer would not recreate it, because the configuration no longer
                    // exists.
                    if (timer != null)
                    {
                        timer.Stop();
                        timer.Dispose();
                    }

                    _logger.LogInformation("EntraID: configuration deleted for tenant {TenantId}", tenantId);
                    return new EntraResponse<bool>() { IsSuccessful = true, Result = true };
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "EntraID: deleting the configuration failed for tenant {TenantId}", tenantId);
                    return new EntraResponse<bool>() { IsSuccessful = false, ErrorMessage = ex.Message };
                }
            }
        }

        /// <summary>
        /// Validates the credentials by fetching the users of the EntraID tenant.
        /// </summary>
        public async Task<bool> ValidateEntraIDCredentials(string tenantId, string clientId, string clientSecret, EntraIDCloud cloud)
        {
            try
            {
                // Builds a client from the entered values without touching any tenant database, so
                // credentials can be checked before a configuration is stored.
                var graphClient = CreateGraphClient(tenantId, clientId, clientSecret, cloud);
                // Reading the first page of users proves that the token request and directory read
                // permission work. The returned users are discarded.
                var users = await graphClient.Users.GetAsync();
                return true;
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception carrying only the original message,
                // so callers see the text without the Graph error type.
                throw new Exception(e.Message);
            }
        }
        #region Helper Functions
        private async Task<SyncContext> CreateSyncContext(Guid tenantId)
        {
            // The database context lives only while the configuration is read and is disposed
            // before return. The returned SyncContext holds only lists, the select array and the
            // Graph client.
            using (var db = await _databaseLocator.LocateDatabase(tenantId))
            {
                if (db == null)
                    throw new Exception(Validation.DbNotFound);
                var config = await db.EntraIDConfigs.FirstOrDefaultAsync();
                if (config == null)
                    throw new Exception(Validation.NoEntraConfigExists);
                // Every credential configuration row applies to every user. Their attribute names
                // also widen the Graph select list below.
                var credentialConfigurations = await db.EntraIDCredentialConfigurations.ToListAsync() ?? new List<EntraIDCredentialConfiguration>();
                var infoMapping = new List<EntraMapping>();
                // UserMapping holds a JSON list of EntraMapping entries. A null or empty string,
                // or a JSON null, leaves the mapping list empty.
                if (!string.IsNullOrEmpty(config.UserMapping))
                    infoMapping = JsonConvert.DeserializeObject<List<EntraMapping>>(config.UserMapping) ?? new List<EntraMapping>();
                //Select all required fields for Microsoft graph to reduce space.
                var selectFields = new List<string>() { "displayName", "id", "mail", "givenName", "surname" };
                // Mapped attribute names are added exactly as stored, for example "jobTitle".
                // UpdateUser, AddUser and AddOrUpdateCredential later turn them into .NET property
                // names by uppercasing the first letter.
                foreach (var item in infoMapping)
                {
                    selectFields.Add(item.EntraAttribute);
                }
                foreach (var item in credentialConfigurations)
                {
                    if (item.PinField != null)
                        selectFields.Add(item.PinField);
                    if (item.CardField != null)
                        selectFields.Add(item.CardField);
                    if (item.SiteCodeField != null)
                        selectFields.Add(item.SiteCodeField);
                }

                // The stored secret is decrypted with the client id as the second argument. A null
                // result means the secret can't be used, and building the context fails with
                // EntraClientSecretDecrytionError.
                var decryptedSecret = _credentialConverter.DecryptString(config.ClientSecret, config.ClientId);
                if (decryptedSecret == null)
                    throw new Exception(Validation.EntraClientSecretDecrytionError);

                // Distinct removes repeated names, for example "mail" from the base list and again
                // from a mapping, so each attribute appears once in $select.
                return new SyncContext
                {
                    GraphClient = CreateGraphClient(config.TenantId, config.ClientId, decryptedSecret, config.Cloud),
                    InfoMapping = infoMapping,
                    CredentialConfigurations = credentialConfigurations,
                    SelectFields = selectFields.Distinct().ToArray(),
                    ImportProfilePictures = config.ImportProfilePictures,
                };
            }
        }

        /// <summary>
        /// Creates a Graph client on top of the cloud specific endpoints.
        /// </summary>
        private GraphServiceClient CreateGraphClient(string tenantId, string clientId, string clientSecret, EntraIDCloud cloud)
        {
            // The cloud selects the authority host, the Graph scope and the Graph base URL
            // together, so the token and the requests always target the same national cloud.
            // An authority host from the settings is not one of the clouds' own, so it is asked
            // directly, without the cloud's instance discovery.
            var endpoints = EntraCloudEndpoints.For(cloud, _options);
            var options = new ClientSecretCredentialOptions { AuthorityHost = endpoints.AuthorityHost, DisableInstanceDiscovery = !string.IsNullOrEmpty(_options.OverrideAuthorityHost) };
            var clientSecretCredential = new ClientSecretCredential(tenantId, clientId, clientSecret, options);
            // The SDK sends its tokens to the clouds' own Graph hosts only: a Graph host from the
            // settings is named to it as the one host that gets them.
            if (!string.IsNullOrEmpty(_options.OverrideGraphHost))
                return new GraphServiceClient(new Microsoft.Graph.Authentication.AzureIdentityAuthenticationProvider(clientSecretCredential,
                    new[] { new Uri(endpoints.GraphBaseUrl).Host }, null, true, endpoints.GraphScope), endpoints.GraphBaseUrl);
            return new GraphServiceClient(clientSecretCredential, new[] { endpoints.GraphScope }, endpoints.GraphBaseUrl);
        }

        public async Task<EntraResponse<EntraIdGroup>> GetGroup(Guid tenantId, string groupId)
        {
            try
            {
                // A full sync context is built only to obtain an authenticated Graph client for
                // this tenant.
                var context = await CreateSyncContext(tenantId);
                var group = await context.GraphClient.Groups[groupId].GetAsync((requestConfiguration) =>
                {
                    requestConfiguration.QueryParameters.Select = new string[] { "displayName", "id", "givenName", "surname" };
                    requestConfiguration.Headers.Add("Prefer", "return=minimal");
                });
                // A null group yields a failure with a fixed English message. Graph errors such as
                // an unknown id arrive as exceptions and return the exception message from the
                // catch block instead.
                if (group == null)
                    return new EntraResponse<EntraIdGroup>()
                    {
                        IsSuccessful = false,
                        ErrorMessage = "EntraID Group Does Not Exist"
                    };

                return new EntraResponse<EntraIdGroup>()
                {
                    IsSuccessful = true,
                    Result = new EntraIdGroup
                    {
                        DisplayName = group.DisplayName,
                        Id = group.Id
                    }
                };
            }
            catch (Exception ex)
            {
                return new EntraResponse<EntraIdGroup>()
                {
                    IsSuccessful = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        public async Task<EntraResponse<List<EntraIdGroup>>> GetGroups(Guid tenantId, string name)
        {
            try
            {
                var context = await CreateSyncContext(tenantId);
                var groups = await context.GraphClient.Groups.GetAsync((requestConfiguration) =>
                {
                    // An empty name sends an empty filter. Any other name becomes a startsWith
                    // filter with single quotes doubled for OData, so O'Neil becomes
                    // startsWith(displayName, 'O''Neil'). A null name interpolates as empty and
                    // gives startsWith(displayName, '').
                    requestConfiguration.QueryParameters.Filter = name == "" ? "" : $"startsWith(displayName, '{name?.Replace("'", "''")}')";
                    requestConfiguration.QueryParameters.Select = new string[] { "displayName", "id" };
                    requestConfiguration.Headers.Add("Prefer", "return=minimal");
                });
                if (groups == null)
                    return new EntraResponse<List<EntraIdGroup>>()
                    {
                        IsSuccessful = false,
                        ErrorMessage = "Empty Response From Graph API"
                    };

                // A response without a value list counts as success with no groups. Only a null
                // response counts as an error.
                if (groups.Value == null)
                    return new EntraResponse<List<EntraIdGroup>>()
                    {
                        IsSuccessful = true,
                        Result = new List<EntraIdGroup>()
                    };
                var entraGroups = groups.Value.Select(e => new EntraIdGroup
                {
                    DisplayName = e.DisplayName,
                    Id = e.Id
                }).ToList();

                return new EntraResponse<List<EntraIdGroup>>()
                {
                    IsSuccessful = true,
                    Result = entraGroups
                };
            }
            catch (Exception ex)
            {
                return new EntraResponse<List<EntraIdGroup>>()
                {
                    IsSuccessful = false,
                    ErrorMessage = ex.Message
                };
            }
        }


        public async Task<EntraResponse<List<EntraIdDelta>>> GetDeltaGroup(Guid tenantId, string id)
        {
            try
            {
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {
                    if (db == null)
                        return new EntraResponse<List<EntraIdDelta>>() { IsSuccessful = false, ErrorMessage = Validation.DbNotFound };
                    var customer = await db.Customers.Include(e => e.SecurityLevels).FirstOrDefaultAsync();
                    if (customer == null)
                        return new EntraResponse<List<EntraIdDelta>>() { IsSuccessful = false, ErrorMessage = Validation.CustomerNotFound };
                    // The group is matched by directory group id alone, without the GroupSource
                    // check the timer paths use.
                    var apg = await db.AccessPrivilegeGroups.FilterSoftDeleted().FirstOrDefaultAsync(e => e.EntraID == id);
                    if (apg == null)
                        return new EntraResponse<List<EntraIdDelta>>() { IsSuccessful = false, ErrorMessage = Validation.APGNotFound };

                    var context = await CreateSyncContext(tenantId);
                    int slId = customer.SecurityLevels.OrderBy(a => a.Level).Select(e => e.Id).FirstOrDefault();
                    var groupDelta = await FetchGroupDelta(context, apg);

                    var createdUsers = new Dictionary<User, ProtectorNet.Db.User>();
                    // A fresh processed set means this single-group pass doesn't share duplicate
                    // tracking with any other group pass.
                    await ApplyGroupAdditions(db, context, groupDelta, customer.Id, slId, createdUsers, new HashSet<string>());
                    foreach (var deltaUser in groupDelta.Removed)
                        await RemoveUser(db, deltaUser.Id, apg);
                    // The delta link and sync time are saved together with the membership changes
                    // in one save. A failure before that save leaves the link unchanged, so the
                    // events are read again next time.
                    apg.EntraDeltaLink = groupDelta.NewDeltaLink;
                    apg.LastEntraSync = DateTime.UtcNow;
                    await db.SaveChangesAsync();
                    await AddCredentialsForUsers(db, context, createdUsers);
                    await ImportProfilePicturesAsync(db, context, tenantId, createdUsers.Values.ToList());
                    // Returns the raw membership events, additions first, then removals.
                    return new EntraResponse<List<EntraIdDelta>>() { IsSuccessful = true, Result = groupDelta.Added.Concat(groupDelta.Removed).ToList() };
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EntraID: group delta sync failed for tenant {TenantId}, group {EntraGroupId}", tenantId, id);
                return new EntraResponse<List<EntraIdDelta>>()
                {
                    IsSuccessful = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        public async Task<EntraResponse<AddGroupResponse>> AddGroup(Guid tenantId, string groupId, ProtectorNet.Db.AccessPrivilegeGroup newApg)
        {
            try
            {
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {
                    if (db == null)
                        return new EntraResponse<AddGroupResponse>() { IsSuccessful = false, ErrorMessage = Validation.DbNotFound };
                    var customer = await db.Customers.Include(e => e.SecurityLevels).FirstOrDefaultAsync();
                    if (customer == null)
                        return new EntraResponse<AddGroupResponse>() { IsSuccessful = false, ErrorMessage = Validation.CustomerNotFound };
                    var stopwatch = Stopwatch.StartNew();
                    var context = await CreateSyncContext(tenantId);
                    // The full member list, not a delta, is read for a newly linked group. Every
                    // member is imported whatever the group's stored delta link is.
                    var newMembersResponse = await GetUsersForGroupLong(context, groupId);
                    if (!newMembersResponse.IsSuccessful)
                        return new EntraResponse<AddGroupResponse>() { IsSuccessful = false, ErrorMessage = newMembersResponse.ErrorMessage };
                    var newMembers = newMembersResponse.Result;
                    if (newMembers == null)
                        return new EntraResponse<AddGroupResponse>() { IsSuccessful = false, ErrorMessage = Validation.EntraGroupReturnedNullMembers };
                    var createdUsers = new Dictionary<User, ProtectorNet.Db.User>();
                    var users = new List<ProtectorNet.Db.User>();
                    int customerId = customer.Id;
                    int slId = customer.SecurityLevels.OrderBy(a => a.Level).Select(e => e.Id).FirstOrDefault();
                    foreach (var newUser in newMembers)
                    {
                        if (newUser == null)
                            continue;
                        // newApg supplies the membership id and partition. Its Id is used
                        // directly, so it should already carry its database id.
                        var user = await AddUser(db, context, newUser, newApg, customerId, slId);
                        users.Add(user);
                        createdUsers.Add(newUser, user);
                    }
                    // Saving before the credential step gives new users their ids, which the
                    // conflict cache and conflict records need.
                    await db.SaveChangesAsync();
                    await AddCredentialsForUsers(db, context, createdUsers);
                    await ImportProfilePicturesAsync(db, context, tenantId, createdUsers.Values.ToList());
                    // Starts or restarts the tenant's polling timer now that another group is
                    // linked, so its countdown begins again from this point.
                    await StartTenantTimer(tenantId);
                    var resp = new AddGroupResponse();
                    resp.AccessGroup = newApg;
                    resp.Users = users;
                    stopwatch.Stop();
                    _logger.LogInformation("EntraID: linked group {EntraGroupId} to APG {ApgId} and imported {UserCount} users in {ElapsedMs} ms", groupId, newApg.Id, users.Count, stopwatch.ElapsedMilliseconds);
                    return new EntraResponse<AddGroupResponse>() { IsSuccessful = true, Result = resp };
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EntraID: linking group {EntraGroupId} failed for tenant {TenantId}", groupId, tenantId);
                return new EntraResponse<AddGroupResponse>()
                {
                    IsSuccessful = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        //Removes the privilege group settings of a single EntraID user. Also removes the user when
        //the user belongs to no other EntraID login privilege group of any source.
        //The EntraId filter is applied in process as well, since Local exposes entities
        //not yet flushed to the database.
        private async Task RemoveUser(ProtectorNet.Db.MainDatabaseContext db, string entraUserId, ProtectorNet.Db.AccessPrivilegeGroup apg)
        {
            //Full membership load - the cards are required for soft deleting the user further down.
            var user = await db.Users.Include(e => e.Partitions).Include(e => e.Cards).Include(e => e.AccessPrivillegeGroups).ThenInclude(a => a.AccessPrivilegeGroup)
                .Where(e => e.EntraId == entraUserId && e.UserSource == ObjectSource.EntraId).FirstOrDefaultAsync();
            // The database query can't see users added to this context but not yet saved, for
            // example a user created by an earlier addition in the same DoSync pass. The Local set
            // covers those.
            if (user == null)
                user = db.Users.Local.FirstOrDefault(e => e.EntraId == entraUserId && e.UserSource == ObjectSource.EntraId);
            if (user == null)
            {
                // The event is still treated as handled. The caller advances the delta link, so an
                // unmatched removal isn't read again.
                _logger.LogWarning("EntraID: removal event for EntraId {EntraUserId} in APG {ApgId} matched no user; the event has been consumed", entraUserId, apg.Id);
                return;
            }
            var accessGroup = user.AccessPrivillegeGroups.Where(e => e.AccessPrivilegeGroupId == apg.Id).FirstOrDefault();
            if (accessGroup != null)
            {
                user.AccessPrivillegeGroups.Remove(accessGroup);
                _logger.LogInformation("EntraID: removed membership of user {FirstName} {LastName} (Id {UserId}, EntraId {EntraId}) in APG {ApgId}", user.FirstName, user.LastName, user.Id, user.EntraId, apg.Id);
            }
            // A remaining membership counts as another EntraID group when its group has a
            // directory id, or when its group navigation isn't loaded. For example, a user leaving
            // APG 4 who is still in linked APG 9 keeps their account. A user whose only other
            // membership is a group without a directory id is soft deleted.
            bool hasOtherEntraGroups = user.AccessPrivillegeGroups.Any(e => e.AccessPrivilegeGroupId != apg.Id && (e.AccessPrivilegeGroup == null || e.AccessPrivilegeGroup.EntraID != null));
            // The Deleted check keeps an already deleted user's DeletedOn unchanged, so the cards
            // stamped with it can still be restored together.
            if (!hasOtherEntraGroups && !user.Deleted)
            {
                SoftDeleteUserWithCards(user);
            }
        }

        /// <summary>
        /// Soft deletes a user and all of its not already soft deleted card audits.
        /// Manually added cards keep their SiteCode and CardNumber, so a later re-import restores
        /// their access for that enrollment.
        /// </summary>
        /// <param name="user">The user to soft delete. The cards must be loaded.</param>
        private void SoftDeleteUserWithCards(ProtectorNet.Db.User user)
        {
            // One timestamp is shared by the user and every card deleted here. AddUser later
            // restores exactly the cards whose DeletedOn equals the user's DeletedOn, which leaves
            // out cards deleted at any other time.
            var now = DateTime.UtcNow;
            // Cards that were already deleted keep their older timestamp. They therefore stay
            // deleted when the user is restored.
            var activeCards = user.Cards.Where(e => e.DeletedOn == null).ToList();
            foreach (var card in activeCards)
                card.DeletedOn = now;
            user.DeletedOn = now;

            // Manual cards are counted only to choose a warning over an information log. They are
            // soft deleted exactly like EntraID sourced cards.
            int manualCards = activeCards.Count(e => e.CardSource != ObjectSource.EntraId);
            if (manualCards > 0)
                _logger.LogWarning("EntraID: soft deleted user {FirstName} {LastName} (Id {UserId}, EntraId {EntraId}) with {CardCount} cards, {ManualCardCount} of them manually added; the cards will be restored if the user is re-imported", user.FirstName, user.LastName, user.Id, user.EntraId, activeCards.Count, manualCards);
            else
                _logger.LogInformation("EntraID: soft deleted user {FirstName} {LastName} (Id {UserId}, EntraId {EntraId}) with {CardCount} cards", user.FirstName, user.LastName, user.Id, user.EntraId, activeCards.Count);
        }

        /// <summary>
        /// The JSON text of a members@delta value: the Graph SDK keeps it as an untyped node (UntypedArray),
        /// whose ToString is only its type name.
        /// </summary>
        private static async Task<string> MembersDeltaJson(object value) => value is Microsoft.Kiota.Abstractions.Serialization.UntypedNode node
            ? await Microsoft.Kiota.Abstractions.Serialization.KiotaJsonSerializer.SerializeAsStringAsync(node) : value.ToString();

        /// <summary>
        /// Fetches the membership delta of a linked group. Resolving the deltagroup query with one APG id yields one entry.
        /// </summary>
        /// <param name="context">The sync context</param>
        /// <param name="apg">The linked access privilege group</param>
        private async Task<GroupDelta> FetchGroupDelta(SyncContext context, ProtectorNet.Db.AccessPrivilegeGroup apg)
        {
            // An empty stored link is treated like no link, so the group starts a new initial
            // delta instead of calling an empty URL.
            string deltaLink = apg.EntraDeltaLink;
            if (deltaLink == "")
                deltaLink = null;
            bool initialDelta = deltaLink == null;

            // A stored link replays only the changes since the last sync. Without one, the initial
            // query filters on the group id and selects members, so the whole current membership
            // arrives as additions.
            var deltaGroups = deltaLink != null
            ? await new Microsoft.Graph.Groups.Delta.DeltaRequestBuilder(deltaLink, context.GraphClient.RequestAdapter).GetAsDeltaGetResponseAsync()
            : await context.GraphClient.Groups.Delta.GetAsDeltaGetResponseAsync((requestConfiguration) =>
            {
                requestConfiguration.QueryParameters.Filter = $"id eq '{apg.EntraID}'";
                requestConfiguration.QueryParameters.Select = new string[] { "displayName", "id", "members" };
                requestConfiguration.Headers.Add("Prefer", "return=minimal");
            });

            // A null first response is an error that throws before any change is made. Later pages
            // are checked again inside the loop.
            if (deltaGroups == null || deltaGroups.Value == null)
                throw new Exception(Validation.EntraGraphApiReturnedEmpty);

            //Collecting the group updates first. A failure might happen during the fetch, in which case the group shouldn't be touched
            var deltaGroupUsers = new List<EntraIdDelta>();
            // The filter targets one group, so only the first group of each page is read. Its
            // members@delta entry holds the membership events.
            if (deltaGroups.Value?.Count > 0)
            {
                var group = deltaGroups.Value.First();
                if (group != null && group.AdditionalData != null && group.AdditionalData.ContainsKey("members@delta"))
                {
                    // The additional data value is turned into JSON text and read into
                    // EntraIdDelta entries. A JSON null adds nothing.
                    var events = JsonConvert.DeserializeObject<List<EntraIdDelta>>(await MembersDeltaJson(group.AdditionalData["members@delta"]));
                    if (events != null)
                        deltaGroupUsers.AddRange(events);
                }
            }

            // Events from every page are collected before the result is built. A failing page
            // throws and discards the whole delta, so the stored link stays unchanged.
            while (deltaGroups.OdataNextLink != null)
            {
                var deltaRequestBuilder = new Microsoft.Graph.Groups.Delta.DeltaRequestBuilder(deltaGroups.OdataNextLink, context.GraphClient.RequestAdapter);
                deltaGroups = await deltaRequestBuilder.GetAsDeltaGetResponseAsync();

                if (deltaGroups == null)
                    throw new Exception(Validation.EntraGraphApiReturnedEmpty);

                if (deltaGroups.Value?.Count > 0)
                {
                    var group = deltaGroups.Value.First();
                    if (group != null && group.AdditionalData != null && group.AdditionalData.ContainsKey("members@delta"))
                    {
                        var events = JsonConvert.DeserializeObject<List<EntraIdDelta>>(await MembersDeltaJson(group.AdditionalData["members@delta"]));
                        if (events != null)
                            deltaGroupUsers.AddRange(events);
                    }
                }
            }

            // Only the last page carries a deltaLink, so NewDeltaLink comes from the final
            // response. An event with a non-null Removed value is a removal and every other event
            // is an addition.
            var result = new GroupDelta
            {
                Group = apg,
                IsInitialDelta = initialDelta,
                NewDeltaLink = deltaGroups.OdataDeltaLink,
                Added = deltaGroupUsers.Where(e => e != null && e.Removed == null).ToList(),
                Removed = deltaGroupUsers.Where(e => e != null && e.Removed != null).ToList(),
            };
            _logger.LogInformation("EntraID: group delta for '{GroupName}' (APG {ApgId}, {DeltaKind}) returned {AddedCount} additions and {RemovedCount} removals", apg.Name, apg.Id, initialDelta ? "initial" : "incremental", result.Added.Count, result.Removed.Count);
            return result;
        }

        /// <summary>
        /// Imports the members a group delta added: each added directory user is read from Graph with the
        /// pass's select list and added to the group's access privilege group. Members that aren't users
        /// are skipped. Only the first addition per EntraId in the pass enters createdUsers, so credentials
        /// and photos are processed once per user.
        /// </summary>
        private async Task ApplyGroupAdditions(ProtectorNet.Db.MainDatabaseContext db, SyncContext context, GroupDelta groupDelta, int customerId, int slId, Dictionary<User, ProtectorNet.Db.User> createdUsers, HashSet<string> processedEntraIds)
        {
            foreach (var deltaUser in groupDelta.Added)
            {
                if (deltaUser.Id == null || (deltaUser.ODataType != null && deltaUser.ODataType != "#microsoft.graph.user"))
                    continue;
                var member = await context.GraphClient.Users[deltaUser.Id].GetAsync(requestConfiguration => requestConfiguration.QueryParameters.Select = context.SelectFields);
                if (member == null)
                    continue;
                var addedUser = await AddUser(db, context, member, groupDelta.Group, customerId, slId);
                if (member.Id != null && processedEntraIds.Add(member.Id))
                    createdUsers.Add(member, addedUser);
            }
        }

        /// <summary>
        /// Updates an already imported user. Returns null when the user is not (or no longer) imported.
        /// </summary>
        private async Task<ProtectorNet.Db.User> UpdateUser(ProtectorNet.Db.MainDatabaseContext db, SyncContext context, User entraUser)
        {
			//Globally fetch database data to remover local object usage
			var user = await db.Users.FilterSoftDeleted().Include(e => e.Partitions).Include(e => e.CustomFieldValues).Include(e => e.AccessPrivillegeGroups).ThenInclude(a => a.AccessPrivilegeGroup).Where(e => e.EntraId == entraUser.Id && e.UserSource == ObjectSource.EntraId).FirstOrDefaultAsync();
            // Soft deleted users are filtered out, so attribute changes of removed users are
            // ignored until a membership addition restores them. Directory users never imported
            // also return null here.
            if (user == null)
                return null;

            // Names change only when the directory sends a value, so a missing given name or
            // surname keeps the stored one.
            if (entraUser.GivenName != null)
                user.FirstName = entraUser.GivenName;
            if (entraUser.Surname != null)
                user.LastName = entraUser.Surname;
            // Email, unlike the names, is always overwritten, so a user without mail in the
            // directory loses the stored address.
            user.Email = entraUser.Mail;

            //Update fields according to field mapping
            foreach (var mapping in context.InfoMapping)
            {
                int customId = mapping.CustomId;
                // One database query per mapping per user. A mapping whose custom field was
                // deleted is skipped.
                var customField = await db.UserDescriptionFields.FilterSoftDeleted().Where(e => e.Id == customId).FirstOrDefaultAsync();
                if (customField == null)
                    continue;
                // The attribute name becomes a .NET property name by uppercasing its first letter,
                // so "jobTitle" looks up JobTitle on the Graph User model. Names without a
                // matching property are skipped.
                string entraUserPropName = mapping.EntraAttribute[0].ToString().ToUpper() + mapping.EntraAttribute.Substring(1);
                var entraProp = entraUser.GetType().GetProperty(entraUserPropName);
                if (entraProp == null)
                    continue;

                var existing = user.CustomFieldValues.Where(a => a.DescriptionFieldId == customId).FirstOrDefault();
                object newProp = entraProp.GetValue(entraUser, null);
                // A value is stored as its ToString text. A null value removes any stored custom
                // field value, so clearing an attribute in the directory clears the field too.
                if (newProp != null)
                {
                    var newVal = newProp.ToString();
                    if (existing != null)
                        existing.Value = newVal;
                    else if (existing == null)
                        user.CustomFieldValues.Add(new ProtectorNet.Db.UserDescriptionFieldValue()
                        {
                            UserId = user.Id,
                            DescriptionFieldId = customField.Id,
                            Value = newVal
                        });
                }
                else
                {
                    if (existing != null)
                        user.CustomFieldValues.Remove(existing);
                }
            }
            return user;
        }
        private async Task<ProtectorNet.Db.User> AddUser(ProtectorNet.Db.MainDatabaseContext db, SyncContext context, User entraUser, ProtectorNet.Db.AccessPrivilegeGroup accessPrivilegeGroup, int customerId, int slId)
        {
            bool createdUser = false;
			//Globally fetch database data to remover local object usage
			var user = await db.Users.Include(e => e.Cards).Include(e => e.CustomFieldValues).Include(e => e.Partitions).Include(e => e.AccessPrivillegeGroups).ThenInclude(a => a.AccessPrivilegeGroup).Where(e => e.EntraId == entraUser.Id && e.UserSource == ObjectSource.EntraId).FirstOrDefaultAsync();
            // The query ignores soft deletion, so a returning member reuses their old record.
            // Unsaved users created earlier in the same context are found only through the Local
            // fallback.
            if (user == null)
                user = db.Users.Local.FirstOrDefault(e => e.EntraId == entraUser.Id && e.UserSource == ObjectSource.EntraId);
            // A soft deleted user is restored before any update below. A user who left and came
            // back keeps their id, cards and history.
            if (user != null && user.Deleted)
            {
                //The member is back in EntraID, restore the soft deleted user and the cards soft deleted with it.
                //Only cards which were deleted together with the user were EntraID sourced, manually added cards keep their own deleted state.
                var deletedOn = user.DeletedOn;
                user.DeletedOn = null;
                // Matches by exact timestamp. For example, a user deleted at 09:00 gets back the
                // cards stamped 09:00, while a manual card deleted at 08:30 stays deleted.
                var restoredCards = user.Cards.Where(e => e.DeletedOn == deletedOn).ToList();
                foreach (var card in restoredCards)
                    card.DeletedOn = null;
                _logger.LogInformation("EntraID: restored soft deleted user {FirstName} {LastName} (Id {UserId}, EntraId {EntraId}) and {CardCount} of their cards", user.FirstName, user.LastName, user.Id, user.EntraId, restoredCards.Count);
            }
			// Creates a new user with EntraId source and the default security level. When
			// GivenName or Surname is missing, Generic.NotSet is stored in its place.
			if (user == null)
			{
                user = new ProtectorNet.Db.User(customerId, entraUser.GivenName ?? Generic.NotSet, entraUser.Surname ?? Generic.NotSet)
                {
                    SecurityLevelId = slId,
                    UserSource = ObjectSource.EntraId,
                    EntraId = entraUser.Id
                };
                createdUser = true;
                _logger.LogDebug("EntraID: creating user {FirstName} {LastName} (EntraId {EntraId})", user.FirstName, user.LastName, user.EntraId);
            }
            //Cache file stores sometimes the user name in the first name property. Quick patch
            if (entraUser.GivenName == null && entraUser.DisplayName != null)
                user.FirstName = entraUser.DisplayName.Split(" ")[0];

            // When GivenName is missing and DisplayName is present, FirstName has just become the
            // first word of DisplayName, for example "Ana" from "Ana Ruiz". Email is then
            // overwritten unconditionally, as in UpdateUser.
            user.Email = entraUser.Mail;

            //Update fields according to field mapping
            foreach (var mapping in context.InfoMapping)
            {
                // Same mapping rules as UpdateUser: each mapped attribute is read by reflection,
                // stored as text, or removed when the value is null.
                int customId = mapping.CustomId;
                var customField = await db.UserDescriptionFields.FilterSoftDeleted().Where(e => e.Id == customId).FirstOrDefaultAsync();
                if (customField == null)
                    continue;
                string entraUserPropName = mapping.EntraAttribute[0].ToString().ToUpper() + mapping.EntraAttribute.Substring(1);
                var entraProp = entraUser.GetType().GetProperty(entraUserPropName);
                if (entraProp == null)
                    continue;
                var existing = user.CustomFieldValues.Where(a => a.DescriptionFieldId == customId).FirstOrDefault();
                object newProp = entraProp.GetValue(entraUser, null);
                if (newProp != null)
                {
                    var newVal = newProp.ToString();
                    if (existing != null)
                        existing.Value = newVal;
                    else if (existing == null)
                        user.CustomFieldValues.Add(new ProtectorNet.Db.UserDescriptionFieldValue()
                        {
                            UserId = user.Id,
                            DescriptionFieldId = customField.Id,
                            Value = newVal
                        });
                }
                else
                {
                    if (existing != null)
                        user.CustomFieldValues.Remove(existing);
                }
            }

            //Binding of the temporary user to the AccessPrivilegeGroup
            if (!user.AccessPrivillegeGroups.Any(e => e.AccessPrivilegeGroupId == accessPrivilegeGroup.Id))
            {
				// The membership link is added only once per group, so running AddUser again for
				// the same user and group changes nothing.
				user.AccessPrivillegeGroups.Add(new ProtectorNet.Db.AccessPrivilegeGroupUsers
				{
					AccessPrivilegeGroupId = accessPrivilegeGroup.Id,
					UserId = user.Id
				});
                _logger.LogDebug("EntraID: added user (EntraId {EntraId}) to APG {ApgId}", user.EntraId, accessPrivilegeGroup.Id);
            }
            // The user joins the group's partition if not already in it, which puts their cards in
            // that partition's conflict checks.
            if (!user.Partitions.Any(e => e.PartitionId == accessPrivilegeGroup.PartitionId))
                user.Partitions.Add(new ProtectorNet.Db.UserPartitions
                {
                    PartitionId = accessPrivilegeGroup.PartitionId,
                    UserId = user.Id
                });
            // Only new users are added to the context, and only after all links are attached.
            // Existing and restored users are already tracked through the query or the Local set.
            if (createdUser)
            {
                //In memory addition. Credentials of this user are built from the tracked entity instead of a database read.
                db.Users.Add(user);
            }
            return user;
        }

        /// <summary>
        /// Adds credentials of multiple users. The cards of the partitions are read once for the whole user set and the
        /// conflict cache collects the newly added records, so every user is checked against the credentials of earlier
        /// users of the set without a database round trip. The new credential records are saved in a single save.
        /// </summary>
        /// <param name="db">Database connection</param>
        /// <param name="context">The sync context</param>
        /// <param name="createdUsers">The EntraID users and their imported database users</param>
        private async Task AddCredentialsForUsers(ProtectorNet.Db.MainDatabaseContext db, SyncContext context, Dictionary<User, ProtectorNet.Db.User> createdUsers)
        {
            //Edge case when there are no users created, no need to run the logic.
            if (createdUsers.Count == 0 || context.CredentialConfigurations.Count == 0)
                return;

            try
            {
                // Maps "siteCode:cardNumber" to the ids of users who received that credential
                // earlier in this batch. It is passed as cache, which also makes
                // AddOrUpdateCredential skip its own save.
                Dictionary<string, List<int>>? newDict = new Dictionary<string, List<int>>();

                //Single database read of every card of the partitions of the not deleted users.
                var userPartitions = await db.Users.FilterSoftDeleted().SelectMany(e => e.Partitions).Include(e => e.User).ThenInclude(e => e.Cards).ToListAsync();

                // The partition rows of all users that aren't soft deleted, with their users'
                // cards, are read in one query shared by every user of the set.
                foreach (var item in createdUsers)
                {
                    var user = item.Value;
                    var entraUser = item.Key;
                    var partitions = user.Partitions.Select(e => e.PartitionId).ToList();
                    // For example, a user in partitions 1 and 2 is checked against all cards of
                    // every non-deleted user in those partitions, the user's own cards included.
                    // The per-card check skips cards with the user's own id.
                    var cardsInPartition = userPartitions.Where(e => partitions.Contains(e.PartitionId)).SelectMany(e => e.User.Cards).ToList();
                    await AddOrUpdateCredential(db, context, entraUser, user, cardsInPartition, newDict);
                }

                // One save commits every user's new and changed credentials and conflict records.
                await db.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the calling sync continues. A
                // non-numeric attribute value, for example, makes a Parse call throw and lands
                // here, which skips this save.
                _logger.LogError(ex, "EntraID: adding credentials for imported users failed");
            }
        }

        /// <summary>
        /// Imports profile photos of the given users. Does nothing when the tenant has photos disabled or
        /// when the vendor license does not grant the ProfilePictures feature. A failure of a single image
        /// does not abort the rest of the sync.
        /// </summary>
        /// <param name="db">Database connection</param>
        /// <param name="context">The sync context</param>
        /// <param name="tenantId">The tenant id</param>
        /// <param name="users">The users</param>
        private async Task ImportProfilePicturesAsync(ProtectorNet.Db.MainDatabaseContext db, SyncContext context, Guid tenantId, IReadOnlyCollection<ProtectorNet.Db.User> users)
        {
			//Early return
			if (!context.ImportProfilePictures || users.Count == 0)
                return;
            try
            {
                //The license has to grant the feature as well - the tenant setting never upgrades past the license ceiling.
                if (!await _featureManager.IsEnabledAsync(VendorFeatureFlags.ProfilePictures.ToString()))
                {
                    // The tenant setting is enabled but the vendor feature isn't, so nothing is
                    // downloaded and no user is changed.
                    _logger.LogDebug("EntraID: profile photo import is enabled but the ProfilePictures feature is not available for this vendor; skipping");
                    return;
                }
                int imported = 0;
                int removed = 0;
                int failed = 0;
                foreach (var user in users)
                {
					// Users without a directory id and soft deleted users are skipped. Their
					// stored photo is left as it is.
					if (user.EntraId == null || user.Deleted)
						continue;
					try
					{
						// Unchanged results count toward neither counter, so a sweep with no
						// changed photos logs nothing.
						var result = await ImportProfilePictureAsync(context, tenantId, user);
						if (result == PhotoImportResult.Imported) imported++;
						else if (result == PhotoImportResult.Removed) removed++;
					}
					catch (Exception ex)
					{
						// A single failed photo is counted and logged, and the loop continues with
						// the next user.
						failed++;
						_logger.LogWarning(ex, "EntraID: importing the profile photo of user {UserId} (EntraId {EntraId}) failed", user.Id, user.EntraId);
					}
                }
                // One save commits every PathToProfilePicture and EntraPhotoEtag change of the batch.
                await db.SaveChangesAsync();
                if (imported > 0 || removed > 0 || failed > 0)
                    _logger.LogInformation("EntraID: profile photo import for tenant {TenantId}: {Imported} imported/updated, {Removed} removed, {Failed} failed of {UserCount} users", tenantId, imported, removed, failed, users.Count);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EntraID: profile photo import failed for tenant {TenantId}", tenantId);
            }
        }

        /// <summary>
        /// Reads the photo version fingerprint. Graph exposes the media etag only as an additional data value,
        /// the metadata width/height pair is the fallback when the etag is missing.
        /// </summary>
        private static string? GetPhotoEtag(ProfilePhoto photoInfo)
        {
            // The media etag is read first when Graph returns it as a non-empty string.
            if (photoInfo.AdditionalData != null
                && photoInfo.AdditionalData.TryGetValue("@odata.mediaEtag", out var etag)
                && etag is string etagValue && !string.IsNullOrEmpty(etagValue))
                return etagValue;
            // Without an etag, the dimensions serve as the fingerprint, so a 648 by 648 photo
            // gives "648x648". A new picture with the same size then looks unchanged.
            if (photoInfo.Width.HasValue && photoInfo.Height.HasValue)
                return $"{photoInfo.Width}x{photoInfo.Height}";
            // Null means the version is unknown, so the import downloads the photo again.
            return null;
        }

        /// <summary>
        /// Idle timer syncs run the full daily photo maintenance at most once per 24 hours per tenant.
        /// </summary>
        private bool ShouldRunPhotoSweep(Guid tenantId)
        {
            // For example, a sweep recorded at 08:00 blocks a call at 07:59 the next day, since 23
            // h 59 min is under 24 hours. A call at 08:00 or later runs and records the new time.
            var now = DateTime.UtcNow;
            var last = _lastPhotoSweep.GetOrAdd(tenantId, DateTime.MinValue);
            if (now - last < TimeSpan.FromHours(24))
                return false;
            // The time is written before the sweep runs, so a sweep that fails partway still waits
            // 24 hours before the next one.
            _lastPhotoSweep[tenantId] = now;
            return true;
        }

        //Resolves all members of a group, following the pagination links of the Graph API
        private async Task<EntraResponse<List<User>>> GetUsersForGroupLong(SyncContext context, string groupId)
        {
            try
            {
                // Requests only the attributes in the select list, which covers the names, mapped
                // attributes and credential fields needed later in the pass.
                var groupUsers = await context.GraphClient!.Groups[groupId].Members.GetAsync((requestConfiguration) =>
                {
                    requestConfiguration.QueryParameters.Select = context.SelectFields;
                    requestConfiguration.Headers.Add("Prefer", "return=minimal");
                });
                // A null response or value list is reported as EntraGroupNotFound, and callers
                // turn that into a failed operation.
                if (groupUsers == null || groupUsers.Value == null)
                    return new EntraResponse<List<User>>()
                    {
                        IsSuccessful = false,
                        ErrorMessage = Validation.EntraGroupNotFound
                    };
                //Fetch all users with pagination since the first request holds only a portion of the result
                var groupUsersNext = groupUsers;
                // Pages are followed until OdataNextLink is null. Each page's members are appended
                // to the first page's list, so the result holds every member in page order.
                while (groupUsersNext != null && groupUsersNext.OdataNextLink != null)
                {
                    var groupRequestBuilder = new Microsoft.Graph.DirectoryObjects.DirectoryObjectsRequestBuilder(groupUsersNext.OdataNextLink, context.GraphClient.RequestAdapter);
                    groupUsersNext = await groupRequestBuilder.GetAsync();
                    if (groupUsersNext != null && groupUsersNext.Value != null)
                        groupUsers.Value.AddRange(groupUsersNext.Value.ToList());
                }

                // Members that aren't users, such as nested groups, become null through the as
                // cast. Callers skip those nulls.
                var entraUsers = groupUsers.Value.Select(e => e as User).ToList();
                _logger.LogDebug("EntraID: fetched {MemberCount} members for group {EntraGroupId}", entraUsers.Count, groupId);
                return new EntraResponse<List<User>>()
                {
                    IsSuccessful = true,
                    Result = entraUsers
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EntraID: fetching members for group {EntraGroupId} failed", groupId);
                return new EntraResponse<List<User>>()
                {
                    IsSuccessful = false,
                    ErrorMessage = ex.Message,
                };
            }
        }

        public async Task<EntraResponse<List<EntraIdUser>>> GetUsersForGroup(Guid tenantId, string groupId)
        {
            try
            {
                var context = await CreateSyncContext(tenantId);
                // Same paginated member read as GetUsersForGroupLong, but it reports failures as
                // results without logging.
                var groupUsers = await context.GraphClient.Groups[groupId].Members.GetAsync((requestConfiguration) =>
                {
                    requestConfiguration.QueryParameters.Select = context.SelectFields;
                    requestConfiguration.Headers.Add("Prefer", "return=minimal");
                });
                if (groupUsers == null)
                    return new EntraResponse<List<EntraIdUser>>()
                    {
                        IsSuccessful = false,
                        ErrorMessage = Validation.EntraGroupNotFound
                    };
                if (groupUsers.Value == null)
                    return new EntraResponse<List<EntraIdUser>>()
                    {
                        IsSuccessful = false,
                        ErrorMessage = Validation.EntraGroupNotFound
                    };
                //Fetch all users with pagination since the first request holds only a portion of the result
                var groupUsersNext = groupUsers;
                while (groupUsersNext != null && groupUsersNext.OdataNextLink != null)
                {
                    var groupRequestBuilder = new Microsoft.Graph.DirectoryObjects.DirectoryObjectsRequestBuilder(groupUsersNext.OdataNextLink, context.GraphClient.RequestAdapter);
                    groupUsersNext = await groupRequestBuilder.GetAsync();
                    if (groupUsersNext != null && groupUsersNext.Value != null)
                    {
                        groupUsers.Value.AddRange(groupUsersNext.Value.ToList());
                    }
                }

                var entraUsers = groupUsers.Value.Select(e => e as User).ToList();
                // Only users are kept and mapped to the small summary shape. Null entries from
                // members that aren't users are dropped.
                var users = entraUsers.Where(e => e != null)
                    .Select(e => new EntraIdUser
                    {
                        Id = e.Id,
                        Name = e.DisplayName,
                        FirstName = e.GivenName,
                        LastName = e.Surname
                    })
                    .ToList();
                return new EntraResponse<List<EntraIdUser>>()
                {
                    IsSuccessful = true,
                    Result = users
                };
            }
            catch (Exception ex)
            {
                return new EntraResponse<List<EntraIdUser>>()
                {
                    IsSuccessful = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        public async Task<EntraResponse<List<EntraIdUser>>> GetDeltaUsers(Guid tenantId)
        {
            try
            {
                // Builds a fresh sync context. DoSync instead calls GetDeltaUsersInternal with the
                // context it already built.
                var context = await CreateSyncContext(tenantId);
                return await GetDeltaUsersInternal(tenantId, context);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EntraID: user delta sync failed for tenant {TenantId}", tenantId);
                return new EntraResponse<List<EntraIdUser>>()
                {
                    IsSuccessful = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Gets user attribute delta.
        /// Only updates already imported users - resolving the updated users individually and skipping the rest of
        /// the database update.
        /// </summary>
        private async Task<EntraResponse<List<EntraIdUser>>> GetDeltaUsersInternal(Guid tenantId, SyncContext context)
        {
            try
            {
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {
                    if (db == null)
                        return new EntraResponse<List<EntraIdUser>>() { IsSuccessful = false, ErrorMessage = Validation.DbNotFound };

                    var entraConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
                    if (entraConfig == null)
                        return new EntraResponse<List<EntraIdUser>>() { IsSuccessful = false, ErrorMessage = Validation.NoEntraConfigExists };

                    // One tenant-wide user delta link, separate from the per-group links. Without
                    // it the initial delta returns every user in the directory.
                    string? userDeltaLink = entraConfig.UserDeltaLink;
                    var allDeltaUsers = userDeltaLink != null
                    ? await new Microsoft.Graph.Users.Delta.DeltaRequestBuilder(userDeltaLink, context.GraphClient.RequestAdapter).GetAsDeltaGetResponseAsync()
                    : await context.GraphClient.Users.Delta.GetAsDeltaGetResponseAsync((requestConfiguration) =>
                    {
                        requestConfiguration.QueryParameters.Select = context.SelectFields;
                        requestConfiguration.Headers.Add("Prefer", "return=minimal");
                    });
                    if (allDeltaUsers == null)
                        return new EntraResponse<List<EntraIdUser>>() { IsSuccessful = false, ErrorMessage = Validation.EntraGraphApiReturnedEmpty };
                    var users = new List<User>();
                    if (allDeltaUsers.Value != null)
                        users.AddRange(allDeltaUsers.Value.ToList());
                    var allDeltaUsersNext = allDeltaUsers;
                    // Every page is read before any user is updated. The next link of each page is
                    // followed until Graph sends none.
                    while (allDeltaUsersNext != null && allDeltaUsersNext.OdataNextLink != null)
                    {
                        var deltaRequestBuilder = new Microsoft.Graph.Users.Delta.DeltaRequestBuilder(allDeltaUsersNext.OdataNextLink, context.GraphClient.RequestAdapter);
                        allDeltaUsersNext = await deltaRequestBuilder.GetAsDeltaGetResponseAsync();
                        if (allDeltaUsersNext != null && allDeltaUsersNext.Value != null)
                            users.AddRange(allDeltaUsersNext.Value.ToList());
                    }
                    // The final page carries the new deltaLink. It is written to this context's
                    // configuration and saved with the user updates below.
                    if (allDeltaUsersNext != null)
                        entraConfig.UserDeltaLink = allDeltaUsersNext.OdataDeltaLink;

                    var updatedUser = new Dictionary<User, ProtectorNet.Db.User>();
                    var resultUsers = users.Distinct();
                    // Only directory users already imported and not soft deleted are updated. The
                    // others are skipped but still returned to the caller.
                    foreach (var resultUser in resultUsers)
                    {
                        var user = await UpdateUser(db, context, resultUser);
                        if (user != null)
                            updatedUser.Add(resultUser, user);
                    }
                    // Saves attribute changes and the new user delta link before credentials, so a
                    // credential failure can't undo them.
                    await db.SaveChangesAsync();
                    // Changed credential attributes, such as a new card number, are applied to
                    // every updated user. Credentials are rebuilt even when only a name changed.
                    await AddCredentialsForUsers(db, context, updatedUser);
                    await ImportProfilePicturesAsync(db, context, tenantId, updatedUser.Values.ToList());

                    if (updatedUser.Count > 0)
                        _logger.LogInformation("EntraID: user attribute delta updated {UserCount} users for tenant {TenantId}", updatedUser.Count, tenantId);
                    // The result lists every user the delta returned, not only the ones that were
                    // updated.
                    var ret = resultUsers.Select(e => new EntraIdUser
                    {
                        Id = e.Id,
                        Name = e.DisplayName,
                        FirstName = e.GivenName,
                        LastName = e.Surname
                    }).ToList();
                    return new EntraResponse<List<EntraIdUser>>() { IsSuccessful = true, Result = ret };
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EntraID: user delta sync failed for tenant {TenantId}", tenantId);
                return new EntraResponse<List<EntraIdUser>>() { IsSuccessful = false, ErrorMessage = ex.Message };
            }
        }

        public ICollection<string> GetUserAttributes()
        {
            // The keys of the Graph User model's field deserializers are the attribute names used
            // on the wire, such as "jobTitle". These are the names mappings and credential
            // configurations store.
            Microsoft.Graph.Models.User user = new Microsoft.Graph.Models.User();
            return user.GetFieldDeserializers().Keys;
        }

        public async Task RemoveAccessPrivilegeGroup(Guid tenantId, int apgId)
        {
            try
            {
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {
                    if (db == null)
                        throw new Exception(Validation.DbNotFound);
                    // Soft deletion isn't filtered here, so an already soft deleted group can
                    // still be unlinked. Its DeletedOn stays as it was.
                    var apg = await db.AccessPrivilegeGroups.Where(e => e.Id == apgId).FirstOrDefaultAsync();
                    if (apg == null)
                        throw new Exception(Validation.APGNotFound);
                    // Collects the directory ids of the EntraID sourced members only. Manually
                    // created members keep their memberships in this group.
                    var entraUserIds = await db.Users.Include(e => e.AccessPrivillegeGroups).Where(e => e.UserSource == ObjectSource.EntraId && e.EntraId != null && e.AccessPrivillegeGroups.Any(f => f.AccessPrivilegeGroupId == apgId)).Select(e => e.EntraId).ToListAsync();
                    _logger.LogInformation("EntraID: unlinking APG {ApgId} '{GroupName}' and removing its {UserCount} member users", apgId, apg.Name, entraUserIds?.Count ?? 0);
                    if (entraUserIds != null)
                    {
                        foreach (var entraUser in entraUserIds)
                        {
                            // Each member loses this membership and is soft deleted with their
                            // cards when no other EntraID membership remains, following the
                            // RemoveUser rule.
                            await RemoveUser(db, entraUser, apg);
                        }
                    }
                    // The group is soft deleted rather than removed, so its row and history stay.
                    // The timer paths no longer count it.
                    if (!apg.DeletedOn.HasValue)
                        apg.DeletedOn = DateTime.UtcNow;
                    await db.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so DeleteEntraConfig continues with the next
                // group.
                _logger.LogError(ex, "EntraID: AccessPrivilegeGroup {ApgId} could not be removed", apgId);
            }
        }

        /// <summary>
        /// Outcome of one photo import, used only for the counters in ImportProfilePicturesAsync.
        /// Unchanged is counted nowhere.
        /// </summary>
        private enum PhotoImportResult { Unchanged, Imported, Removed }

        /// <summary>
        /// Downloads and imports or removes the profile photo of a single user depending on
        /// whether the user currently has a photo in EntraID and whether the local copy is up to date.
        /// </summary>
        private async Task<PhotoImportResult> ImportProfilePictureAsync(SyncContext context, Guid tenantId, ProtectorNet.Db.User user)
        {
            // Holds the base64 WebP text of the new photo after encoding.
            string photoData;
            //The uncommitted photo file name of a new upload. Photos and user records live in different
            //database transactions, so a crash between the two would strand an uncommitted file.
            string? pendingPhotoName = null;
            // Any failure below deletes an upload made in this call and is rethrown, so the caller
            // counts it as failed.
            try
            {
                //The photo metadata request doubles as an existence check and version fingerprint - it is
                //much cheaper than the photo itself. The @odata.mediaEtag is requested through the Prefer
                //header since it is not part of the default rendition.
                ProfilePhoto photoInfo;
                try
                {
                    // The metadata request is much smaller than the photo itself and tells whether
                    // a photo exists and which version it is.
                    photoInfo = await context.GraphClient!.Users[user.EntraId].Photo.GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.Headers.Add("Prefer", "include-renditions=\"@odata.mediaEtag\"");
                    });
                }
                catch (ODataError ex) when (ex.ResponseStatusCode == 404 || ex.Error?.Code == "ImageNotFound")
                {
                    //The user has no profile photo - only act when a local photo is still present.
                    if (user.PathToProfilePicture == null)
                        return PhotoImportResult.Unchanged;
                    // A directory user without a photo while a local photo exists continues with
                    // photoInfo null, which removes the local copy below.
                    photoInfo = null;
                }

                // For example, a stored EntraPhotoEtag equal to the new etag, with a picture present,
                // returns Unchanged without downloading.
                string? newEtag = photoInfo != null ? GetPhotoEtag(photoInfo) : null;

                //The remote photo version matches - the photo has not changed since the last import.
                if (photoInfo != null && newEtag != null && newEtag == user.EntraPhotoEtag && user.PathToProfilePicture != null)
                    return PhotoImportResult.Unchanged;

                //Locate the previous photo file when either the version is unknown or has changed.
                if (user.PathToProfilePicture != null && (photoInfo == null || newEtag == null || newEtag != user.EntraPhotoEtag))
                {
                    // The previous file is looked up only when its version is unknown or has
                    // changed, or when the directory photo was removed.
                    var oldFile = await _fileStorage.GetFileAsync(user.PathToProfilePicture);
                    // The old file is deleted when the directory photo is gone, or when the
                    // storage finds it. Otherwise PathToProfilePicture keeps its value until the
                    // new upload replaces it.
                    if (photoInfo == null || oldFile != null)
                    {
                        await _fileStorage.DeleteFileAsync(user.PathToProfilePicture, tenantId, UploadType.UserProfilePicture, Path.GetFileName(user.PathToProfilePicture));
                        user.PathToProfilePicture = null;
                    }
                    else
                    {
                        // A failed lookup is only logged, and the import continues with the new
                        // download.
                        _logger.LogWarning("EntraID: could not locate the previous photo of user {UserId}", user.Id);
                    }
                }

                //No photo remaining - a pending removal is the only action.
                if (photoInfo == null)
                    return PhotoImportResult.Removed;

                string res;
                // Reached only when a photo exists and is new, changed or of unknown version. The
                // full image is downloaded here.
                using (var photoStream = await context.GraphClient!.Users[user.EntraId].Photo.Content.GetAsync())
                {
                    // A missing stream or undecodable data throws, so the caller counts a failure
                    // and the stored photo fields stay as they are.
                    if (photoStream == null)
                        throw new Exception("Photo stream returned no data.");
                    using var photoMemoryStream = new MemoryStream();
                    await photoStream.CopyToAsync(photoMemoryStream);
                    var rawPhotoData = photoMemoryStream.ToArray();
                    using var bitmap = SKBitmap.Decode(rawPhotoData);
                    if (bitmap == null)
                        throw new Exception("Photo data is not a valid image.");
                    using var sourceImage = SKImage.FromBitmap(bitmap);
                    using var photoBitmap = SKBitmap.FromImage(sourceImage);
                    // Every photo is scaled to exactly 100 by 100 pixels, whatever its aspect
                    // ratio, and encoded as WebP at quality 80 to keep stored files small.
                    using var scaledPhotoBitmap = photoBitmap.Resize(new SKSizeI(100, 100), SKFilterQuality.None);
                    using var image = SKImage.FromBitmap(scaledPhotoBitmap);
                    using var data = image.Encode(SKEncodedImageFormat.Webp, 80);
                    photoData = Convert.ToBase64String(data.AsSpan());

                    //Photos are kept in the file storage, the user only stores the file name.
                    if (!string.IsNullOrEmpty(photoData))
                    {
                        // A null file name asks storage for a new file. The returned name becomes
                        // pendingPhotoName until the user record takes it.
                        var result = await _fileStorage.SaveFileAsync(data.ToArray(), tenantId, user.Id.ToString(), UploadType.UserProfilePicture, $"{user.Id}.png");
                        if (result != null)
                        {
                            res = result;
                            pendingPhotoName = result;
                        }
                        else
                        {
                            throw new Exception("Photo could not be stored.");
                        }
                    }
                    else
                    {
                        _logger.LogWarning("EntraID: photo of user {UserId} could not be read from Graph API", user.Id);
                        return PhotoImportResult.Unchanged;
                    }
                }

                // PathToProfilePicture and EntraPhotoEtag change together. The next sync's etag comparison then
                // matches this version and skips the download.
                user.PathToProfilePicture = res;
                user.EntraPhotoEtag = newEtag;
                return PhotoImportResult.Imported;
            }
            catch (Exception ex)
            {
                //A new upload which did not reach the user record would otherwise strand
                //an orphan file in the storage.
                if (pendingPhotoName != null)
                    await _fileStorage.DeleteFileAsync(pendingPhotoName, tenantId, UploadType.UserProfilePicture, Path.GetFileName(pendingPhotoName));
                //A transient Graph failure must not be treated as "no photo" - surface the
                //failure and keep the existing photo whatever its state.
                _logger.LogWarning(ex, "EntraID: refreshing the profile photo of user {UserId} failed; keeping the current photo", user.Id);
                // Rethrowing lets the caller count the failure. The user's photo fields keep
                // whatever state they reached before the failure.
                throw;
            }
        }

        /// <summary>
        /// Adds credentials to the user.
        /// </summary>
        /// <param name="db">Database connection</param>
        /// <param name="context">The sync context</param>
        /// <param name="entraUser">The graph user</param>
        /// <param name="user">The database Users model</param>
        /// <param name="cardsInPartition">The cards of the partitions of the user</param>
        /// <param name="cache">The credentials added earlier in the same user set, or null for a single user</param>
        private async Task AddOrUpdateCredential(ProtectorNet.Db.MainDatabaseContext db, SyncContext context, User entraUser, ProtectorNet.Db.User user, List<ProtectorNet.Db.Card> cardsInPartition, Dictionary<string, List<int>>? cache = null)
        {
            // Every credential record produced or updated in this pass. The value holds the old
            // SiteCode and CardNumber of an updated record, or null for a new one, for the
            // conflict cleanup below.
            var addedCards = new Dictionary<ProtectorNet.Db.Card, KeyValuePair<int, int>?>();

            //EntraID sourced, not deleted credentials of this user from earlier syncs.
            var existingEntraCards = user.Cards.Where(e => e.CardSource == ObjectSource.EntraId && e.EntraConfigId != null && e.DeletedOn == null).ToList();

            // Each configuration produces at most one credential. existing is the first active
            // EntraID card already created for that configuration id.
            foreach (var credentialConfig in context.CredentialConfigurations)
            {
                //Find previous record of CredentialConfiguration for this user
                var existing = existingEntraCards.Where(e => e.EntraConfigId == credentialConfig.Id).FirstOrDefault();
                if (credentialConfig.CredentialType == LDAPCredentialType.Pin)
                {
                    //Type: Pin
                    if (credentialConfig.PinField == null)
                        continue;
                    // The attribute name becomes a .NET property the same way as the field
                    // mappings. A missing property or null value skips this configuration.
                    string pinfield = credentialConfig.PinField[0].ToString().ToUpper() + credentialConfig.PinField.Substring(1);
                    var pinProp = entraUser.GetType().GetProperty(pinfield);
                    if (pinProp == null)
                        continue;
                    object pinVal = pinProp.GetValue(entraUser, null);
                    if (pinVal == null)
                        continue;
                    string? pinString = pinVal.ToString();
                    if (pinString == null)
                        continue;
                    // A value that isn't numeric throws here and aborts the whole batch in
                    // AddCredentialsForUsers. For example, "1234" becomes PIN 1234, while 0,
                    // negative values and 999999999 or more are skipped.
                    int pin = int.Parse(pinString);
                    //The pin range is limited for the LDAP datatable.
                    if (pin >= 999999999 || pin <= 0)
                        continue;
                    if (existing == null)
                    {
                        //Add the new pin credential
                        var newPinRecord = new ProtectorNet.Db.Card(user.CustomerId, pin) { CardSource = ObjectSource.EntraId, EntraConfigId = credentialConfig.Id };
                        user.Cards.Add(newPinRecord);
                        addedCards.Add(newPinRecord, null);
                    }
                    else
                    {
                        // A positive SiteCode marks existing as a card record. The PIN then goes
                        // into a separate record and the card stays as it is.
                        if (existing.SiteCode > 0)
                        {
                            //There is already an existing card type record with the same CredentialConfiguration id.
                            //The pin credential has to be added as a new record - a pin record has to be contained in the LDAP Datatable as well.
                            var newPinRecord = new ProtectorNet.Db.Card(user.CustomerId, pin) { CardSource = ObjectSource.EntraId, EntraConfigId = credentialConfig.Id };
                            user.Cards.Add(newPinRecord);
                            addedCards.Add(newPinRecord, null);
                        }
                        else
                        {
                            //Update the exising credential
                            int oldSiteCode = existing.SiteCode;
                            int oldCardNumber = existing.CardNumber;
                            // The PIN is written both as PinNumber and as CardNumber, so
                            // CardNumber changes whenever the PIN does.
                            existing.PinNumber = pin;
                            existing.CardNumber = pin;
                            //The EntraID record has cascaded preceeding soft deletes of the pin record.
                            //Restore it since the pin type sets the old PIN number as the card number.
                            existing.DeletedOn = null;
                            // The old values let the conflict cleanup release conflicts recorded
                            // under the previous number.
                            addedCards.Add(existing, new KeyValuePair<int, int>(oldSiteCode, oldCardNumber));
                        }
                    }
                }
                else if (credentialConfig.CredentialType == LDAPCredentialType.Card)
                {
                    // Zero in any of the three values means not supplied. The checks below skip
                    // the configuration or fill the PIN.
                    int siteCode = 0;
                    uint cardNumber = 0;
                    int pinNumber = 0;
                    if (credentialConfig.CredentialMethod == LDAPCredentialMethod.FixedSiteCode)
                    {
                        // FixedSitecode takes the site code from the configuration, 0 when unset,
                        // and the card and PIN from user attributes.
                        siteCode = credentialConfig.FixedSiteCode.GetValueOrDefault();
                        if (credentialConfig.CardField != null)
                        {
                            string cardfield = credentialConfig.CardField[0].ToString().ToUpper() + credentialConfig.CardField.Substring(1);
                            var cardProp = entraUser.GetType().GetProperty(cardfield);
                            if (cardProp != null)
                            {
                                object cardVal = cardProp.GetValue(entraUser, null);
                                if (cardVal != null)
                                {
                                    string cardString = cardVal.ToString();
                                    // Parse throws on text that isn't a number, which aborts the
                                    // batch as with PINs.
                                    cardNumber = uint.Parse(cardString ?? "0");
                                }
                            }
                        }
                        if (credentialConfig.PinField != null)
                        {
                            string pinfield = credentialConfig.PinField[0].ToString().ToUpper() + credentialConfig.PinField.Substring(1);
                            var pinProp = entraUser.GetType().GetProperty(pinfield);
                            if (pinProp != null)
                            {
                                object pinVal = pinProp.GetValue(entraUser, null);
                                if (pinVal != null)
                                {
                                    string pinString = pinVal.ToString();
                                    pinNumber = int.Parse(pinString ?? "0");
                                }
                            }
                        }
                    }
                    else if (credentialConfig.CredentialMethod == LDAPCredentialMethod.ImportMultipleField)
                    {
                        // DualAttributes reads site code, card number and PIN from three separate
                        // user attributes.
                        if (credentialConfig.SiteCodeField != null)
                        {
                            string sitefield = credentialConfig.SiteCodeField[0].ToString().ToUpper() + credentialConfig.SiteCodeField.Substring(1);
                            var siteProp = entraUser.GetType().GetProperty(sitefield);
                            if (siteProp != null)
                            {
                                object siteVal = siteProp.GetValue(entraUser, null);
                                if (siteVal != null)
                                {
                                    string siteString = siteVal.ToString();
                                    siteCode = int.Parse(siteString ?? "0");
                                }
                            }
                        }
                        if (credentialConfig.CardField != null)
                        {
                            string cardfield = credentialConfig.CardField[0].ToString().ToUpper() + credentialConfig.CardField.Substring(1);
                            var cardProp = entraUser.GetType().GetProperty(cardfield);
                            if (cardProp != null)
                            {
                                object cardVal = cardProp.GetValue(entraUser, null);
                                if (cardVal != null)
                                {
                                    string cardString = cardVal.ToString();
                                    cardNumber = uint.Parse(cardString ?? "0");
                                }
                            }
                        }
                        if (credentialConfig.PinField != null)
                        {
                            string pinfield = credentialConfig.PinField[0].ToString().ToUpper() + credentialConfig.PinField.Substring(1);
                            var pinProp = entraUser.GetType().GetProperty(pinfield);
                            if (pinProp != null)
                            {
                                object pinVal = pinProp.GetValue(entraUser, null);
                                if (pinVal != null)
                                {
                                    string pinString = pinVal.ToString();
                                    pinNumber = int.Parse(pinString ?? "0");
                                }
                            }
                        }
                    }
                    else if (credentialConfig.CredentialMethod == LDAPCredentialMethod.ImportSingleField)
                    {
                        // ConcatenatedAttribute needs the card attribute. Without it the
                        // configuration is skipped.
                        if (credentialConfig.CardField == null)
                            continue;
                        string cardfield = credentialConfig.CardField[0].ToString().ToUpper() + credentialConfig.CardField.Substring(1);
                        var cardProp = entraUser.GetType().GetProperty(cardfield);
                        if (cardProp != null)
                        {
                            object cardVal = cardProp.GetValue(entraUser, null);
                            if (cardVal != null)
                            {
                                string? cardString = cardVal.ToString();
                                if (cardString != null)
                                {
                                    // The attribute must hold exactly two comma separated parts.
                                    // "12,3456" gives site code 12 and card number 3456.
                                    // "12,34,56" or "123456" leaves both at 0, so the check below
                                    // skips the configuration.
                                    string[] split = cardString.Split(',');
                                    if (split.Length == 2)
                                    {
                                        siteCode = int.Parse(split[0]);
                                        cardNumber = uint.Parse(split[1]);
                                    }
                                }
                            }
                        }
                    }
                    // Requires a non-zero site code and card number and a site code no larger than
                    // ushort.MaxValue. For example, "70000,5" is skipped.
                    if (!(siteCode != 0 && cardNumber != 0 && siteCode <= ushort.MaxValue && cardNumber <= uint.MaxValue))
                        continue;
                    // A missing PIN or one over 999999999 keeps the existing record's PIN. A new
                    // record instead gets a random PIN from 1000 up to 999999998, drawn from the
                    // cryptographic generator.
                    if (pinNumber == 0 || pinNumber > 999999999)
                    {
                        if (existing != null)
                        {
                            pinNumber = existing.PinNumber;
                        }
                        else
                        {
                            int maxPinSize = 999999999;
                            pinNumber = RandomNumberGenerator.GetInt32(1000, maxPinSize);
                        }
                    }
                    // A new card record carries the EntraID source and the configuration id. That
                    // lets later syncs find it as existing and detect when it is no longer
                    // produced.
                    if (existing == null)
                    {
                        //Adding new Card
                        var newRecord = new ProtectorNet.Db.Card(user.CustomerId, siteCode, cardNumber, pinNumber) { CardSource = ObjectSource.EntraId, EntraConfigId = credentialConfig.Id };
                        user.Cards.Add(newRecord);
                        addedCards.Add(newRecord, null);
                    }
                    else
                    {
                        // existing can be a PIN record created by the same configuration id.
                        if (existing.SiteCode == 0)
                        {
                            //Pin records are stored with SiteCode 0. Such a record can not be updated with
                            //a real credential (that would also rewrite the pin value) - add a new record instead.
                            var newRecord = new ProtectorNet.Db.Card(user.CustomerId, siteCode, cardNumber, pinNumber) { CardSource = ObjectSource.EntraId, EntraConfigId = credentialConfig.Id };
                            user.Cards.Add(newRecord);
                            addedCards.Add(newRecord, null);
                        }
                        else
                        {
                            // The record's id stays the same and only its numbers change. The old
                            // site code and card number go with it for the conflict cleanup.
                            int oldSiteCode = existing.SiteCode;
                            int oldCardNumber = existing.CardNumber;
                            existing.PinNumber = pinNumber;
                            existing.SiteCode = siteCode;
                            existing.UnsignedCardNumber = cardNumber;
                            addedCards.Add(existing, new KeyValuePair<int, int>(oldSiteCode, oldCardNumber));
                        }
                    }
                }
            }

            //EntraID sourced cards which are no longer produced by any credential configuration.
            var addedCardsCards = addedCards.Select(e => e.Key).ToList();
            // Every active EntraID card of the user that no configuration produced in this pass is
            // soft deleted. Examples are a removed configuration or a credential attribute cleared
            // in the directory.
            var removeCards = existingEntraCards.Where(e => !addedCardsCards.Any(f => f.Id == e.Id)).ToList();
            foreach (var card in removeCards)
                card.DeletedOn = DateTime.UtcNow;
            if (removeCards.Count > 0)
                _logger.LogInformation("EntraID: soft deleted {CardCount} EntraID sourced cards of user (Id {UserId}, EntraId {EntraId}) no longer produced by the credential configurations", removeCards.Count, user.Id, user.EntraId);


            //Collect all addded records and convert them to 1 dictionary. If the record is conflicting then we need to save it
            foreach (var item in addedCards)
            {
                var card = item.Key;
                var oldVals = item.Value;
                //Conflicts are looked up in the card list of the partitions, read once for the whole user set.
                //No card query per added card.
                var conflictingCard = cardsInPartition.FirstOrDefault(e => e.SiteCode == card.SiteCode && e.CardNumber == card.CardNumber && e.UserId != user.Id && e.DeletedOn == null);
                // The partition cards come first. The batch cache then catches users of the same
                // set whose new credentials were added but not saved yet.
                if (conflictingCard == null && cache != null)
                {
                    //Early quick check to find conflicts without comparing trought rows (only does happen in group sync)
                    string key = card.SiteCode + ":" + card.CardNumber;
                    // The key has the form "siteCode:cardNumber", for example "12:3456". Any
                    // listed user id other than this user's is a conflict, and the first listed id
                    // is reported as the other party.
                    bool exist = cache.ContainsKey(key);
                    if (exist)
                    {
                        var idPair = cache[key];
                        if (!idPair.Contains(user.Id))
                        {
                            conflictingCard = new ProtectorNet.Db.Card()
                            {
                                SiteCode = card.SiteCode,
                                CardNumber = card.CardNumber,
                                UserId = idPair[0],
                            };
                        }
                    }
                }
                if (conflictingCard != null)
                {
                    _logger.LogWarning("EntraID: credential conflict on SiteCode {SiteCode} / CardNumber {CardNumber} between user {UserId} and user {OtherUserId}", card.SiteCode, card.CardNumber, user.Id, conflictingCard.UserId);
					// Each user involved gets at most one EntraID conflict row per site code and
					// card number. The database is searched first, then unsaved rows from earlier
					// users of this batch.
					var conflict = await db.LDAPConflicts.Where(e => e.UserId == user.Id && e.CardNumber == card.CardNumber && e.SiteCode == card.SiteCode && e.ConflictType == LDAPConflictType.EntraIdConflict).FirstOrDefaultAsync();
					if (conflict == null)
					{
                        //EF Core LINQ fails to locate all local entities for the query. Quick hotfix via excluding all entities without the user id condition.
                        conflict = db.LDAPConflicts.Local.Where(e => e.UserId == user.Id && e.CardNumber.GetValueOrDefault() == card.CardNumber && e.SiteCode.GetValueOrDefault() == card.SiteCode && e.ConflictType == LDAPConflictType.EntraIdConflict).FirstOrDefault();
                        if (conflict == null)
                            db.LDAPConflicts.Add(new ProtectorNet.Db.LDAPConflict
                            {
                                SiteCode = card.SiteCode,
                                CardNumber = card.CardNumber,
                                UserId = user.Id,
                                ConflictType = LDAPConflictType.EntraIdConflict
                            });
					}
					// The other user also gets a row when it has a user id, so both parties show
					// up in the conflict list.
					var otherConfilct = await db.LDAPConflicts.Where(e => e.UserId == conflictingCard.UserId && e.CardNumber == card.CardNumber && e.SiteCode == card.SiteCode && e.ConflictType == LDAPConflictType.EntraIdConflict).FirstOrDefaultAsync();
					if (otherConfilct == null && conflictingCard.UserId != null)
					{
                        //EF Core LINQ fails to locate all local entities for the query. Quick hotfix via excluding all entities without the user id condition.
                        otherConfilct = db.LDAPConflicts.Local.Where(e => e.UserId == conflictingCard.UserId && e.CardNumber.GetValueOrDefault() == card.CardNumber && e.SiteCode.GetValueOrDefault() == card.SiteCode && e.ConflictType == LDAPConflictType.EntraIdConflict).FirstOrDefault();
                        if (otherConfilct == null)
                            db.LDAPConflicts.Add(new ProtectorNet.Db.LDAPConflict
                            {
                                SiteCode = card.SiteCode,
                                CardNumber = card.CardNumber,
                                UserId = conflictingCard.UserId.Value,
                                ConflictType = LDAPConflictType.EntraIdConflict
                            });
					}
                }
                if (oldVals != null)
                {
                    //Old values were overridden. There might have been old conflicts which still exist
                    //If there is only one conflict with the 2 rows reamaining it can be removed.
                    //If there are multiple conflicts with this user remove only this users row.
                    int siteCode = oldVals.Value.Key;
                    // For example, users 5 and 9 both held 10/200 with a row each. When user 5
                    // moves to 10/300, user 5's row for 10/200 is removed. User 9's row is then
                    // the only one left for 10/200, so it is removed too, since one holder is no
                    // longer a conflict.
                    int cardNumber = oldVals.Value.Value;
                    if (card.SiteCode != siteCode || card.CardNumber != cardNumber)
                    {
                        var conflicts = await db.LDAPConflicts.Where(e => e.CardNumber == cardNumber && e.SiteCode == siteCode && e.ConflictType == LDAPConflictType.EntraIdConflict).ToListAsync();
                        var conflict = conflicts.Where(e => e.UserId == user.Id).FirstOrDefault();
                        if (conflict != null)
                            db.LDAPConflicts.Remove(conflict);
                        var otherConflicts = conflicts.Where(e => e.UserId != user.Id).ToList();
                        if (otherConflicts.Count == 1)
                            db.LDAPConflicts.Remove(otherConflicts[0]);
                    }
                }
                if (cache != null)
                {
                    // The credential is added to the batch cache after the checks, so later users
                    // of the set are compared against it. A user never conflicts with their own
                    // entry.
                    string key = card.SiteCode + ":" + card.CardNumber;
                    bool exist = cache.ContainsKey(key);
                    if (!exist)
                        cache.Add(key, new List<int>());
                    cache[key].Add(user.Id);
                }
            }
            //A batch caller flushes once for the whole set; a single caller flushes its own credentials.
            if ((addedCards.Count > 0 || removeCards.Count > 0) && cache == null)
                await db.SaveChangesAsync();
        }

        /// <summary>
        /// Everything one sync pass needs from the configuration: the Graph client, attribute
        /// mappings, credential configurations, the attribute select list and the photo setting. It
        /// is built by CreateSyncContext and reused by every step of the pass.
        /// </summary>
        private sealed class SyncContext
        {
            public bool ImportProfilePictures { get; set; }
            public GraphServiceClient GraphClient { get; set; } = null!;
            public List<EntraMapping> InfoMapping { get; set; } = new List<EntraMapping>();
            public List<EntraIDCredentialConfiguration> CredentialConfigurations { get; set; } = new List<EntraIDCredentialConfiguration>();
            public string[] SelectFields { get; set; } = Array.Empty<string>();
        }

        /// <summary>
        /// The membership changes of one linked group, collected by FetchGroupDelta before any
        /// change is applied. Additions and removals are applied separately, and NewDeltaLink is
        /// stored only after both.
        /// </summary>
        private sealed class GroupDelta
        {
            /// <summary>
            /// True when the delta was read without a stored link, so the additions are the group's
            /// full current membership. Within FetchGroupDelta it chooses the wording of the log
            /// message.
            /// </summary>
            public bool IsInitialDelta { get; set; }
            /// <summary>
            /// The deltaLink from the last response page. It is stored on the group once the
            /// changes are applied, so the next sync reads only later events.
            /// </summary>
            public string NewDeltaLink { get; set; }
            public ProtectorNet.Db.AccessPrivilegeGroup Group { get; set; } = null!;
            public List<EntraIdDelta> Added { get; set; } = new List<EntraIdDelta>();
            public List<EntraIdDelta> Removed { get; set; } = new List<EntraIdDelta>();
        }
        #endregion
    }
}

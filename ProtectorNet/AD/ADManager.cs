/*
 * Mirrors directory groups and users into a tenant database and answers directory lookups for
 * administration screens. A sync goes through DoSync, which loads the tenant configuration and
 * then handles each configured domain in turn. For each domain it first records OU moves
 * (UpdateLDAPPaths), then syncs the watched groups and their members (DoGroupSync), then syncs
 * changed users (DoUserSync). The group pass hands the user pass the ids it already handled. Each
 * pass resumes from a per-domain DirSync cookie kept by the persistence manager, and a new cookie
 * is saved only after a pass has read and processed all of its results. One polling timer
 * re-triggers the sync: DoSync parks the timer on entry and restarts it when the background work
 * ends, and the isSynchronizing flag turns away requests that overlap.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.AD.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.AD
{
    /// <summary>
    /// Windows-only because System.DirectoryServices and its ActiveDirectory namespace sit on the
    /// Windows directory APIs. The primary-constructor parameters are copied into the readonly
    /// fields below.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class ADManager(
        IADDataManager adDataManager,
        IADPersistenceManager adPeristenceManager,
        ILicenseManager licenseManager,
        ILogger<ADManager> log,
        IServiceScopeFactory serviceScopeFactory) : IADManager, IDisposable
    {
        private readonly IADDataManager _adDataManager = adDataManager;
        private readonly IADPersistenceManager _adPersistenceManager = adPeristenceManager;
        private readonly ILicenseManager _licenseManager = licenseManager;
        private readonly ILogger<ADManager> _log = log;
        private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;

        /// <summary>
        /// Set to true before the background sync task starts, and set back to false
        /// after the timer has been restarted. DoSync and TimerElapsed read it to turn away a sync
        /// while one is running.
        /// </summary>
        private bool isSynchronizing = false;
        /// <summary>
        /// Created by the first StartTimer call and afterwards only rescheduled with Change.
        /// StopTimer parks it by giving it an infinite due time.
        /// </summary>
        private System.Threading.Timer? pollingTimer;

        private Guid currentTenantId;

        // Field names within LDAP
        private const string FIELD_DELETED = "isdeleted";
        /// <summary>
        /// The attribute names below are lower-case because they are looked up as keys in the
        /// dictionary that ADHelpers.Parse returns for a search result.
        /// </summary>
        private const string FIELD_GUID = "objectguid";
        private const string FIELD_OBJECTCLASS = "objectclass";
        private const string FIELD_GROUP_MEMBER = "member";
        private const string FIELD_EXPIRES = "accountexpires";
        /// <summary>
        /// The name says group, but UpdateLDAPPaths also uses this key to read a user's path.
        /// </summary>
        private const string GROUP_PATH_FIELD = "distinguishedname";

        /// <summary>
        /// Used only as the first due time when the timer is created. Later restarts through Change
        /// wait a full PollingInterval instead.
        /// </summary>
        private const int START_UP_DELAY = 60000; // 60 Second delay after start up before doing further syncs

        /// <summary>
        /// The events are raised only through RaiseUserDisabled and RaiseUserConflict.
        /// </summary>
        public event EventHandler<UserDisabledEventArgs>? UserDisabled;
        public event EventHandler<UserConflictEventArgs>? UserConflict;

        /// <summary>
        /// Set by Start once a configuration loads and cleared by Stop. Start refuses to run again
        /// while it is true.
        /// </summary>
        public bool IsRunning { get; private set; } = false;

        public string Description => Lang.SystemWide.ComponentADManager;
        /// <summary>
        /// Stop clears IsRunning, so the Start that follows is not rejected and reloads the
        /// configuration, picking up a changed watch list or polling interval. With forceRefresh, a
        /// Refresh sync follows and ignores every stored cookie.
        /// </summary>
        public async Task UpdateConfiguration(Guid tenantId, bool forceRefresh)
        {           
            _log.LogDebug("Update Configuration Called with force refresh {0}", forceRefresh);
            await Stop();
            await Start(tenantId);
            if (forceRefresh)
                await Synchronize(tenantId, ADSyncMode.FullSync);
        }
        /// <summary>
        /// Only parks the timer and clears the flag. A sync that is already running in the
        /// background carries on to its end, and it restarts the timer when it finishes.
        /// </summary>
        public Task Stop()
        {
            StopTimer();
            IsRunning = false;
            return Task.FromResult(false);
        }

        /// <summary>
        /// Clears persisted tokens of every type with no domain key, then asks the data manager to
        /// clear the customer's cached data. The tenant database is opened in a scope that lives
        /// only for this call.
        /// </summary>
        public async Task ClearCache(Guid tenantId, int customerId)
        {
            _log.LogWarning("Clearing AD Manager Cache");
            _adPersistenceManager.ClearToken(null, PersistenceFileType.All);          
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(tenantId);
            await _adDataManager.ClearCache(db, customerId);
        }

        /// <summary>
        /// Returns an empty list when there is no configuration, no resolvable domain or no FQDN.
        /// Exceptions from the schema lookup are not caught and reach the caller.
        /// </summary>
        public async Task<List<string>> FindPossibleAttributesForUser(Guid tenantId, int? domainConfigurationId = null)
        {
            List<string> results = new List<string>();
            var config = await GetConfigurationAsync(tenantId);
            if (config == null)
                return results;

            var domain = ResolveDomain(config, domainConfigurationId);
            if (domain == null)
                return results;

            // The schema lives on the forest root, not the individual domain — domains in the same forest
            // share one schema instance, child domains would either fail or return a load of irrelevant attributes
            var forestFQDN = !string.IsNullOrEmpty(domain.ForestFQDN) ? domain.ForestFQDN : domain.DomainFQDN;
            // The list stays empty only when both ForestFQDN and DomainFQDN are empty.
            if (string.IsNullOrEmpty(forestFQDN))
                return results;

            var context = new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Forest, forestFQDN);
            using var currSchema = System.DirectoryServices.ActiveDirectory.ActiveDirectorySchema.GetSchema(context);
            using var userSchema = currSchema.FindClass("user");
            // Each property is added in its ToString form, with no filtering, sorting or removal
            // of duplicates.
            var userProperties = userSchema.GetAllProperties();
            foreach (var prop in userProperties)
                results.Add(prop.ToString());
            return results;
        }

        /// <summary>
        /// Searches the domain's GroupSearchConnectionString for groups, optionally limited to a cn
        /// prefix. A missing configuration or domain gives an empty list. A failure during
        /// enumeration is logged and returns whatever groups were collected before it.
        /// </summary>
        public async Task<List<ADGroupInfo>> FindGroups(Guid tenantId, string? filter = null, int? domainConfigurationId = null)
        {
            var config = await GetConfigurationAsync(tenantId);
            if (config == null)
                return new List<ADGroupInfo>();

            var domain = ResolveDomain(config, domainConfigurationId);
            if (domain == null)
                return new List<ADGroupInfo>();

            using var dirEntry = new System.DirectoryServices.DirectoryEntry(domain.GroupSearchConnectionString);
            using var search = new System.DirectoryServices.DirectorySearcher(dirEntry);
            search.Asynchronous = true;
            // Setting a page size makes the searcher page through the results, so large
            // directories are not cut off at the server's per-request result limit.
            search.PageSize = 1000;
            // The filter is escaped and used as a cn prefix. For example, "Sales(EU)" becomes
            // "(&(objectClass=group)(cn=Sales\28EU\29*))".
            search.Filter = string.IsNullOrEmpty(filter) ? "(&(objectClass=group))" : "(&(objectClass=group)(cn=" + EscapeLdapFilterValue(filter) + "*))";
            var results = new List<ADGroupInfo>();

            try {
                foreach (System.DirectoryServices.SearchResult? result in search.FindAll())
                {
                    using var entry = result.GetDirectoryEntry();
                    results.Add(new ADGroupInfo()
                    {
                        FullName = entry.Name,
                        Name = entry.Name.Replace("CN=", "", StringComparison.CurrentCultureIgnoreCase), 
                        Path = entry.Path.Replace("LDAP://", "", StringComparison.CurrentCultureIgnoreCase),
                        Id = entry.Guid
                    });
                }
            }catch(Exception ex)
            {
                _log.LogError(ex, "Failed to get AD groups");
            }
            return results;
        }

        /// <summary>
        /// Public entry point. An incremental sync resumes from stored cookies, while Refresh or
        /// Complete also passes the initial-sync check in DoSync.
        /// </summary>
        public async Task Synchronize(Guid tenantId, ADSyncMode syncMode = ADSyncMode.Differential)
        {
            await DoSync(tenantId, syncMode);
        }

        /// <summary>
        /// Checks the preconditions in order, then starts the domain-by-domain work in the
        /// background. Every early return except the one for disabled group sync leaves the timer
        /// stopped until Start or UpdateConfiguration runs again.
        /// </summary>
        private async Task DoSync(Guid tenantId, ADSyncMode syncMode)
        {
            // The timer is parked first so it cannot fire again while this request is being
            // checked or run.
            StopTimer();
            if (isSynchronizing)
            {
                _log.LogWarning("AD Manager already synchronizing. Request ignored");
                return;
            }

            var config = await GetConfigurationAsync(tenantId);
            if (config == null) 
            {
                _log.LogError("Cannot proceed with sync, Configuration not valid");
                return;
            }

            // Until a first sync has set LastLDAPSync, an incremental request is refused and only
            // an InitialSync or FullSync request may run.
            if (config.LastLDAPSync == null && !syncMode.HasFlag(ADSyncMode.InitialSync) && !syncMode.HasFlag(ADSyncMode.FullSync))
            {
                _log.LogWarning("Initial sync has not been completed. Skipping sync and stopping timer");
                return;
            }

            // Group sync being turned off is not an error, so the timer is restarted and polling
            // goes on.
            if (!config.AllowLDAPGroupSync)
            {
                _log.LogDebug("LDAP group synchronization is disabled, skipping sync.");
                StartTimer(config);
                return;
            }

            _log.LogInformation("{syncMode} called with {GroupsToWatch} LDAP group(s) to sync.",
                syncMode.HasFlag(ADSyncMode.FullSync) ? "Refresh" : "Sync",
                config.GroupsToWatch?.Count() ?? 0);

            // Start a new task to perform the synchronisation
            isSynchronizing = true;
            await Task.Factory.StartNew(
                async () => {
                    // Task.Factory.StartNew with an async lambda returns a Task<Task>. Awaiting it
                    // waits only until the lambda reaches its first await, so DoSync returns while
                    // the sync carries on in the background. This is why every failure is caught
                    // inside the lambda.
                    try
                    {
                        // We're using asynchronous approach for this so need to create a new DI Scoped database context
                        // To use for the process
                        using var scope = _serviceScopeFactory.CreateScope();
                        ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                        using var db = await locator.LocateDatabase(tenantId);
                        _log.LogDebug("Starting Synchronizing Task across {0} domain(s)", config.Domains.Count);
                        // The custom field mappings are loaded once and shared by every domain in
                        // this run.
                        var customFields = await GetCustomFields(db);
                        // Work domain by domain — a failure on one domain should never stop the others syncing
                        foreach (var domain in config.Domains)
                        {
                            try
                            {
                                _log.LogInformation("Synchronizing LDAP domain {0}", domain.DomainFQDN);

                                // Tokens are tracked per domain per sync type
                                var groupToken = _adPersistenceManager.RetreiveToken(domain.Key, PersistenceFileType.Group);
                                // Both cookies are read here before UpdateLDAPPaths runs.
                                // UpdateLDAPPaths reads the same cookies again and does not save
                                // them, so the group and user passes start from the same point
                                // that it did.
                                var userToken = _adPersistenceManager.RetreiveToken(domain.Key, PersistenceFileType.User);

                                // One searcher is shared by all three passes. Each pass sets its
                                // own Filter and DirectorySynchronization before it searches.
                                using var dirEntry = new System.DirectoryServices.DirectoryEntry(domain.ConnectionString);
                                using var src = new System.DirectoryServices.DirectorySearcher(dirEntry);
                                // The order matters. OU moves are applied first so that the
                                // watched group paths are current when the user filter's memberOf
                                // clauses are built. The group pass then returns the users it has
                                // already handled, so the user pass can skip them.
                                await UpdateLDAPPaths(db, config, domain, syncMode, src); 
                                var alreadyProcessedUsers = await DoGroupSync(tenantId, db, config, domain, syncMode, src, groupToken, customFields);
                                await DoUserSync(db, config, domain, syncMode, src, userToken, customFields, alreadyProcessedUsers);
                                // Changes are saved for each domain before that domain's last-sync
                                // time is updated. If the save throws, the domain's catch below
                                // logs the error and its timestamp is not advanced.
                                await db.SaveChangesAsync();
                                await _adDataManager.UpdateDomainLastSync(db, domain.Id);
                            }
                            catch (Exception ex)
                            {
                                _log.LogError(ex, "Error synchronizing LDAP domain {0}", domain.DomainFQDN);
                            }
                        }

                        // These steps run once across all domains, after every domain has been
                        // attempted, including any that failed.
                        await _adDataManager.MarkConflictedRecords(db);
                        await _adDataManager.UpdateLastSync(db);
                        await _adDataManager.CleanupUsersWithNoApg(db, config.TenantId);
                    }
                    catch (Exception ex)
                    {
                        _log.LogError(ex, "Error performing LDAP sync");
                    }

                    // The timer is restarted whether the sync succeeded or failed, and the flag is
                    // cleared after that.
                    StartTimer(config);
                    isSynchronizing = false;
                }
            );
        }

        /// <summary>
        /// Only mappings that are not soft-deleted and that name an LDAP attribute are loaded,
        /// because only those can be filled from directory data.
        /// </summary>
        private async Task<List<UserDescriptionField>> GetCustomFields(MainDatabaseContext db)
        {
            return await db.UserDescriptionFields
                .Where(a => a.DeletedOn == null && a.MappedToLDAPField != null)
                .ToListAsync();
        }

        /// <summary>
        /// Opens its own scope and database and disposes both before returning, so the
        /// configuration it returns is detached from that context. It returns null when the data
        /// manager finds no configuration, and otherwise stamps the configuration with the tenant
        /// id used by later steps such as CleanupUsersWithNoApg.
        /// </summary>
        public async Task<ADConfiguration?> GetConfigurationAsync(Guid tenantId)
        {
            _log.LogDebug("Reloading AD Manager Configuration");
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(tenantId);
            var config = await _adDataManager.GetConfiguration(db);
            if (config == null)
                return null;
            config.TenantId = tenantId;
            return config;
        }

        /// <summary>
        /// The watched group paths come from config.GroupsToWatch, which UpdateLDAPPaths may have
        /// just changed. For one group "CN=Sales,OU=G,DC=corp,DC=local", the result is
        /// "(&amp;(objectClass=user)(|(memberOf=CN=Sales,OU=G,DC=corp,DC=local)(isDeleted=TRUE)))".
        /// With no groups, the OR holds only the isDeleted clause.
        /// </summary>
        private string BuildUserFilterString(ADConfiguration config)
        {
            // Defined as a member group
            System.Text.StringBuilder sb = new System.Text.StringBuilder("(&(objectClass=user)(|");
            foreach (var groupToWatch in config.GroupsToWatch)
                sb.AppendFormat("(memberOf={0})", EscapeLdapFilterValue(groupToWatch.Path));
            // Or because deleted LDAP User records will not have memberof
            sb.AppendFormat("(isDeleted=TRUE)");
            sb.Append(")"); // Close the OR operator
            sb.Append(")"); // Closing the AND operator
            return sb.ToString();
        }
        
        /// <summary>
        /// Reads the changed users in the watched groups, plus deleted users, and passes them to
        /// the data manager in one batch. On a COM, invalid-operation or not-supported error, the
        /// failure is logged and the old cookie is kept, so the next run reads the same changes
        /// again. Other exceptions reach the per-domain catch in DoSync.
        /// </summary>
        private async Task DoUserSync(MainDatabaseContext db, ADConfiguration config, ADDomainInfo domain, ADSyncMode syncMode, System.DirectoryServices.DirectorySearcher src, ADPersistenceToken? token, List<UserDescriptionField> customFields, List<Guid> alreadyProcessedUsers)
        {
            _log.LogDebug("Performing a user synchronization");
            src.Asynchronous = true;
            src.Filter = BuildUserFilterString(config);
            // Tombstone lets the search return deleted objects, which is how user removals arrive.
            src.Tombstone = true;
            // When there is no cookie, or on Refresh, a fresh DirSync with IncrementalValues
            // rereads every matching user. Otherwise the search returns only the changes made
            // since the saved cookie.
            src.DirectorySynchronization = token == null || syncMode.HasFlag(ADSyncMode.FullSync) ? new System.DirectoryServices.DirectorySynchronization(System.DirectoryServices.DirectorySynchronizationOptions.IncrementalValues) : token.PersistenceCookie;
            
            try
            {
                List<Tuple<Guid, System.DirectoryServices.SearchResult, User?>> results = new List<Tuple<Guid, System.DirectoryServices.SearchResult, User?>>();
                foreach(System.DirectoryServices.SearchResult result in src.FindAll())
                {
                    var fields = ADHelpers.Parse(result);
                    if (!fields.Keys.Contains(FIELD_GUID))
                    {
                        _log.LogError("No GUID found on User Object, unable to sync this user");
                        continue;
                    }
                    // The Guid(byte[]) constructor reads the 16 objectGUID bytes in the same order
                    // that Guid.ToByteArray writes them. GetOctetString relies on this round trip
                    // to turn an id back into a filter value.
                    var id = new Guid((byte[])fields[FIELD_GUID]);
                    // The third item of each tuple is always null when it is built here.
                    results.Add(new Tuple<Guid, System.DirectoryServices.SearchResult, User?>(
                        id,
                        result,
                        null
                    ));
                }
                if(results.Count > 0)
                {
                    _log.LogInformation("Processing {0} user records", results.Count);
                    await ProcessUserRecords(db, config, results, customFields, alreadyProcessedUsers);
                }
                else
                {
                    _log.LogInformation("No User changes found to synchronize");
                }
                // After the results have been enumerated, src.DirectorySynchronization holds the
                // cookie the server returned. It is saved only after processing succeeds.
                _adPersistenceManager.SaveToken(domain.Key, PersistenceFileType.User, new ADPersistenceToken(src.DirectorySynchronization));
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                _log.LogError(ex, "Sync Error");
            }
            catch (InvalidOperationException ex)
            {
                _log.LogError(ex, "Sync Error");
            }
            catch(NotSupportedException ex)
            {
                _log.LogError(ex, "Sync Error");
            }
        }

        /// <summary>
        /// Finds watched groups and synced users whose distinguished name has changed and updates
        /// the stored paths before the main passes run. It uses the same cookies as those passes
        /// but never saves them. It is skipped entirely when no groups are watched.
        /// </summary>
        private async Task UpdateLDAPPaths(MainDatabaseContext db, ADConfiguration config, ADDomainInfo domain, ADSyncMode syncMode, System.DirectoryServices.DirectorySearcher src)
        {
            _log.LogInformation("Checking for OU changes for LDAP groups and users");

            // No LDAP groups being monitored so nothing to check
            if (!config.GroupsToWatch.Any())
            {
                _log.LogDebug("No LDAP groups are being monitored, skipping OU change detection for domain {0}.", domain.DomainFQDN);
                return;
            }

            // Start with the groups
            src.Filter = BuildGroupFilterString(config);
            var groupToken = _adPersistenceManager.RetreiveToken(domain.Key, PersistenceFileType.Group);
            var userToken = _adPersistenceManager.RetreiveToken(domain.Key, PersistenceFileType.User);

            src.DirectorySynchronization = groupToken == null || syncMode.HasFlag(ADSyncMode.FullSync) ? new System.DirectoryServices.DirectorySynchronization(System.DirectoryServices.DirectorySynchronizationOptions.IncrementalValues) : groupToken.PersistenceCookie;
                        
            try
            {                
                foreach (System.DirectoryServices.SearchResult result in src.FindAll())
                {
                    var fields = ADHelpers.Parse(result);
                    if (!fields.Keys.Contains(FIELD_GUID))
                    {
                        _log.LogError("No GUID found on Group Object, unable to sync");
                        continue;
                    }
                    var id = new Guid((byte[])fields[FIELD_GUID]);
                    string ldapPath = fields[GROUP_PATH_FIELD].ToString().Trim();

                    // Only groups that are in the watch list count as moved, and their paths are
                    // compared case-insensitively.
                    var group = config.GroupsToWatch.FirstOrDefault(e => e.Id == id);
                    if (group != null && !group.Path.Equals(ldapPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Group has changed OU's
                        var apg = await db.AccessPrivilegeGroups.FilterSoftDeleted().Where(e => e.LDAPId == id).FirstOrDefaultAsync();
                        // A path is updated only when a group that is not soft-deleted has this
                        // LDAPId. Both the in-memory watched group and the stored LDAPPath are
                        // changed, so the user filter built next uses the new OU.
                        if (apg != null)
                        {
                            _log.LogInformation("Detected LDAP group {0} moved from OU {1} to {2}", group.Name, group.Path, ldapPath);
                            // Provisioned group, update the LDAP path to enable user sync
                            // to pick up the new group record(s)
                            group.Path = apg.LDAPPath = ldapPath;
                        }
                    }
                }

                // Built after the group loop, so the users of a group that has just moved still
                // match the memberOf clause.
                src.Filter = BuildUserFilterString(config);
                src.DirectorySynchronization = userToken == null || syncMode.HasFlag(ADSyncMode.FullSync) ? new System.DirectoryServices.DirectorySynchronization(System.DirectoryServices.DirectorySynchronizationOptions.IncrementalValues) : userToken.PersistenceCookie;
               
                foreach (System.DirectoryServices.SearchResult result in src.FindAll())
                {
                    var fields = ADHelpers.Parse(result);
                    if (!fields.Keys.Contains(FIELD_GUID))
                    {
                        _log.LogError("No GUID found on User LDAP object, unable to sync");
                        continue;
                    }

                    var id = new Guid((byte[])fields[FIELD_GUID]);
                    string ldapPath = fields[GROUP_PATH_FIELD].ToString().Trim();
                                       
                    var user = await _adDataManager.FindDBUserById(db, id);
                    // Only users already in the database are touched. Unlike the group check, this
                    // path comparison is case-sensitive.
                    if(user != null && user.LDAPPath != ldapPath)
                    {
                        // User moved OU
                        _log.LogInformation("Detected LDAP user {0} ({1}) moved from OU {2} to {3}", user.DisplayName, id, user.LDAPPath, ldapPath);
                        user.LDAPPath = ldapPath;                        
                    }
                }
                // One save covers the path updates from both loops.
                await db.SaveChangesAsync();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                _log.LogError(ex, "Sync Error");
            }
            catch (InvalidOperationException ex)
            {
                _log.LogError(ex, "Sync Error");
            }
            catch (NotSupportedException ex)
            {
                _log.LogError(ex, "Sync Error");
            }           
        }

        /// <summary>
        /// Builds an OR of objectGUID clauses, one for each watched group. For one group, the
        /// result is "(&amp;(objectClass=group)(|(objectGUID=\hh…)))" with sixteen escaped bytes.
        /// </summary>
        private string BuildGroupFilterString(ADConfiguration config)
        {
            // When no groups are watched, an impossible clause makes the search return nothing
            // instead of every group in the domain.
            if(!config.GroupsToWatch.Any())
            {
                // No groups currently being watched for this domain so don't sync a raft of LDAP groups
                // Return an impossible query
                return "(&(objectClass=group)(!(objectClass=*)))";
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder("(&(objectClass=group)(|");
            foreach (var groupToWatch in config.GroupsToWatch)
                sb.AppendFormat($"(objectGUID={GetOctetString(groupToWatch.Id)})");
            sb.Append(")");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Syncs the watched groups and collects the user ids handled through their members. When
        /// no groups are watched, it returns an empty list and saves no cookie.
        /// </summary>
        private async Task<List<Guid>> DoGroupSync(Guid tenantId, MainDatabaseContext db, ADConfiguration config, ADDomainInfo domain, ADSyncMode syncMode, System.DirectoryServices.DirectorySearcher src, ADPersistenceToken? token, List<UserDescriptionField> customFields)
        {
            var alreadyProcessed = new List<Guid>();
            _log.LogInformation("Performing a group synchronization");
            // Tombstone is needed so that deleted groups come back with isdeleted set, which
            // ProcessGroupRecord turns into a removal.
            src.Tombstone = true;
            src.Asynchronous = true;
            if (!config.GroupsToWatch.Any())
            {
                _log.LogError("No groups are being monitored. Cannot proceed");
                return new List<Guid>();
            }
            src.Filter = BuildGroupFilterString(config);
            src.DirectorySynchronization = token == null || syncMode.HasFlag(ADSyncMode.FullSync) ? new System.DirectoryServices.DirectorySynchronization(System.DirectoryServices.DirectorySynchronizationOptions.IncrementalValues) : token.PersistenceCookie;

            try
            {
                foreach (System.DirectoryServices.SearchResult result in src.FindAll())
                {
                    var fields = ADHelpers.Parse(result);
                    if (!fields.Keys.Contains(FIELD_GUID))
                    {
                        _log.LogError("No GUID found on Group Object, unable to sync");
                        continue;
                    }
                    var id = new Guid((byte[])fields[FIELD_GUID]);

                    // AddRange keeps duplicates, so a user who belongs to two changed groups
                    // appears twice.
                    alreadyProcessed.AddRange(await ProcessGroupRecord(tenantId, db, config, domain, id, result, fields, customFields));
                }
                // The cookie is saved only after every group has been processed without a caught
                // exception.
                _adPersistenceManager.SaveToken(domain.Key, PersistenceFileType.Group, new ADPersistenceToken(src.DirectorySynchronization));
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                _log.LogError(ex, "Sync Error");
            }
            catch (InvalidOperationException ex)
            {
                _log.LogError(ex, "Sync Error");
            }
            catch (NotSupportedException ex)
            {
                _log.LogError(ex, "Sync Error");
            }
            return alreadyProcessed;
        }
        /// <summary>
        /// Dispose parks the timer through Stop, discarding the task that Stop returns, and then
        /// disposes it.
        /// </summary>
        public void Dispose()
        {
            Stop();
            pollingTimer?.Dispose();
            pollingTimer = null;
        }

       

        /// <summary>
        /// Refuses to start while already running. If the configuration loads, IsRunning becomes
        /// true even when no groups are watched, but the timer is started only when there is
        /// something to poll. If no configuration loads, IsRunning stays false.
        /// </summary>
        public async Task Start(Guid tenantId)
        {
            if (IsRunning)
            {
                _log.LogError("AD Manager is already running");
                return;
            }
            var config = await GetConfigurationAsync(tenantId);
            if (config != null)
            {
                IsRunning = true;
                currentTenantId = tenantId;
                // Start the background polling only when there is something to watch.
                if (config.GroupsToWatch.Any())
                    StartTimer(config);
            }
        }
        /// <summary>
        /// Writes each byte from Guid.ToByteArray as a backslash and two lower-case hex digits,
        /// which is the escaped binary form used in LDAP filters. Sixteen bytes give a 48-character
        /// string.
        /// </summary>
        private static string GetOctetString(Guid id)
        {
            byte[] guidBinary = id.ToByteArray();
            String groupOid = "";
            foreach (byte x in guidBinary)
                groupOid += "\\" + x.ToString("x2");
            return groupOid;
        }

        /// <summary>
        /// Escapes the five characters that LDAP filter syntax reserves as a backslash and their
        /// hex code. For example, "a*b" becomes "a\2ab". A null value becomes an empty string.
        /// Commas and equals signs are left as they are, so a distinguished name stays usable as a
        /// filter value.
        /// </summary>
        private static string EscapeLdapFilterValue(string? value)
        {
            if (string.IsNullOrEmpty(value))
                return value ?? string.Empty;
            var sb = new System.Text.StringBuilder();
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Passes the whole batch to the data manager along with the ids the group pass has already
        /// handled.
        /// </summary>
        private async Task ProcessUserRecords(MainDatabaseContext db, ADConfiguration config, List<Tuple<Guid, System.DirectoryServices.SearchResult, User?>> toProcess, List<UserDescriptionField> customFields, List<Guid> alreadyProcessed)
        {           
            await _adDataManager.AddOrUpdateUsers(db, config, toProcess, customFields, alreadyProcessed);
        }

        /// <summary>
        /// Applies a single group result and returns the ids of the users the data manager reports
        /// for its members. An empty list is returned when the group is deleted or has no members; a
        /// processing failure is logged and rethrown.
        /// </summary>
        private async Task<List<Guid>> ProcessGroupRecord(Guid tenantId, MainDatabaseContext db, ADConfiguration config, ADDomainInfo domain, Guid id, System.DirectoryServices.SearchResult searchResult, Dictionary<string, object> fields, List<UserDescriptionField> customFields)
        {
            // The log label is "name id" when a name attribute is present, and otherwise just the
            // id.
            var name = fields.ContainsKey("name") ? $"{fields["name"]} {id}" : id.ToString();
            _log.LogInformation("Processing Group Record {0}", name);

            // For a deleted group, the method removes the local group and returns straight away,
            // so UpdateGroup is not called.
            if (fields.Keys.Contains(FIELD_DELETED) && fields[FIELD_DELETED].ToString().ToLower() == "true")
            {
                _log.LogInformation("Group {0} record has been marked as deleted, deleting local group", name);
                await _adDataManager.RemoveGroup(db, id, searchResult, fields);
                return new List<Guid>();
            }
            else
            {
                // NOTE fields["member"] will only have values upto the MaxValRange Query policy setting on LDAP
                // server (default is 1500). Currently handling manually
                if (fields.Keys.Contains(FIELD_GROUP_MEMBER))
                {
                    try
                    {
                        // This assumes that Parse gives member as a list of distinguished-name
                        // strings. If the cast or the update throws, the error is logged and
                        // passed on, so the group cookie is not saved.
                        List<string> members = (List<string>)fields[FIELD_GROUP_MEMBER];

                        _log.LogInformation("Group {0} contains {1} member field(s), processing user records", name, members.Count);
                       
                        var newUserIds = await _adDataManager.UpdateGroupsUsers(tenantId, db, config, domain, id, searchResult, members, customFields);
                       
                        await _adDataManager.UpdateGroup(db, id, searchResult, fields);
                        return newUserIds;
                    }
                    catch (Exception ex)
                    {
                        _log.LogError(ex, "Error Processing Group");
                        throw;
                    }
                }
                else
                {
                    // Need to double check as sometimes fields["member"] is null even after it's been synced
                    using var de = searchResult.GetDirectoryEntry();
                    // A DirSync result with IncrementalValues can leave out member when it has not
                    // changed. The entry is therefore bound again to read the current member
                    // values, and users are removed from the group only when that fresh read is
                    // also empty.
                    var field = de.Properties[FIELD_GROUP_MEMBER];
                    if(field == null || field.Count == 0)
                    { 
                        _log.LogInformation("No User Records found in LDAP group {0}, removing all users from the APG.", name);
                        await _adDataManager.RemoveAllGroupsUsers(db, new Guid[] { id });
                    }
                }
            }

            // Stil need to save the last sync the the local record
            await _adDataManager.UpdateGroup(db, id, searchResult, fields);
            return new List<Guid>();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Because it is async void, this try/catch is the only thing
        /// that keeps an exception from escaping. It passes the tenant id given to Start, and it
        /// skips the call while a sync is marked as running.
        /// </summary>
        private async void TimerElapsed(object? state)
        {
            try
            {
                _log.LogInformation("AD Manager Timer Elapsed");
                // Ensure the previous completion of sync is complete
                if (!isSynchronizing) await Synchronize(currentTenantId);
            }
            catch (Exception ex)
            {
                _log.LogError("Failed to synchronize AD: {0}", ex.Message);
                _log.LogError(ex.StackTrace);
            }
        }
        /// <summary>
        /// For example, with PollingInterval 300000 the first start fires after 60000 ms and then
        /// every 300000 ms, while each later restart waits 300000 ms before its first tick. The
        /// timer state argument is this instance, which TimerElapsed does not read.
        /// </summary>
        private void StartTimer(ADConfiguration config)
        {
            _log.LogDebug("Starting AD Manager Polling Timer");
            if (pollingTimer == null)
                pollingTimer = new Timer(TimerElapsed, this, START_UP_DELAY, config.PollingInterval);
            else
                pollingTimer.Change(config.PollingInterval, config.PollingInterval);
        }
        /// <summary>
        /// Change(-1, -1) disables the timer without disposing it. A callback that is already
        /// running is not waited for.
        /// </summary>
        private void StopTimer()
        {
            _log.LogDebug("Stopping AD Manager Polling Timer");
            if (pollingTimer != null)
                pollingTimer.Change(-1, -1);
        }

        /// <summary>
        /// Escapes the distinguished name as a filter value and runs the search synchronously,
        /// returning the first match or null. The entry and the searcher are disposed before the
        /// task is returned.
        /// </summary>
        public Task<System.DirectoryServices.SearchResult?> FindUser(string connectionString, string userPath)
        {
            using var src = new System.DirectoryServices.DirectoryEntry(connectionString);

            using var de = new System.DirectoryServices.DirectorySearcher(src);
            de.Filter = "(&(objectClass=user)(distinguishedname=" + EscapeLdapFilterValue(userPath) + "))";
            return Task.FromResult((System.DirectoryServices.SearchResult?)de.FindOne());
        }
        /// <summary>
        /// Runs synchronously, with Asynchronous turned off, and returns the first match or null
        /// inside an already completed task.
        /// </summary>
        public Task<System.DirectoryServices.SearchResult?> FindUser(string connectionString, Guid userId)
        {
            using var src = new System.DirectoryServices.DirectoryEntry(connectionString);

            using var de = new System.DirectoryServices.DirectorySearcher(src);
            de.Asynchronous = false;
            de.Filter = $"(&(objectClass=user)(objectGUID={GetOctetString(userId)}))";
            return Task.FromResult((System.DirectoryServices.SearchResult?)de.FindOne());
        }

        /// <summary>
        /// Uses the requested domain when its id matches one in the configuration, and otherwise
        /// falls back to PrimaryDomain. For example, an id of 7 that is not configured gives the
        /// primary domain. If that is null, callers return empty results.
        /// </summary>
        private static ADDomainInfo? ResolveDomain(ADConfiguration config, int? domainConfigurationId)
        {
            if (domainConfigurationId != null)
            {
                var match = config.Domains.FirstOrDefault(d => d.Id == domainConfigurationId.Value);
                if (match != null)
                    return match;
            }
            return config.PrimaryDomain;
        }

        /// <summary>
        /// Starts from this computer's domain and lists the domains of its forest, then the
        /// forest's trust targets, then the domain's own trusts. Trust targets that are already
        /// listed are skipped. Any failure is logged and returns whatever was gathered up to that
        /// point.
        /// </summary>
        public Task<List<ADAvailableDomain>> FindAvailableDomains()
        {
            var results = new List<ADAvailableDomain>();
            try
            {
                using var current = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
                var forest = current.Forest;
                var forestName = forest.Name;
                // When the forest reports no root domain, the forest name is used to decide which
                // domain is the root.
                var rootName = forest.RootDomain != null ? forest.RootDomain.Name : forestName;

                // Child domains and the tree roots of any additional trees in the current forest
                foreach (System.DirectoryServices.ActiveDirectory.Domain d in forest.Domains)
                {
                    bool isRoot = string.Equals(d.Name, rootName, StringComparison.OrdinalIgnoreCase);
                    results.Add(new ADAvailableDomain()
                    {
                        DomainFQDN = d.Name,
                        ForestFQDN = forestName,
                        Kind = isRoot ? "forest-root" : "child",
                        Label = isRoot ? "Forest root · current forest" : "Child domain · current forest"
                    });
                }

                // Other forests this one is trusted with
                foreach (System.DirectoryServices.ActiveDirectory.TrustRelationshipInformation t in forest.GetAllTrustRelationships())
                    AddTrustCandidate(results, t.TargetName, "Trusted forest", t.TrustDirection.ToString());

                // External (non-forest) trusts also reveal domains that are often LDAP targets
                foreach (System.DirectoryServices.ActiveDirectory.TrustRelationshipInformation t in current.GetAllTrustRelationships())
                    AddTrustCandidate(results, t.TargetName, "Trusted domain", t.TrustDirection.ToString());
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Failed to enumerate available LDAP domains");
            }
            return Task.FromResult(results);
        }

        /// <summary>
        /// Skips empty names and any name that is already listed, compared case-insensitively, so a
        /// forest domain found earlier keeps its forest label. For example, the label can read
        /// "Trusted forest · Bidirectional trust".
        /// </summary>
        private static void AddTrustCandidate(List<ADAvailableDomain> results, string targetName, string kindLabel, string direction)
        {
            if (string.IsNullOrEmpty(targetName))
                return;
            if (results.Any(r => string.Equals(r.DomainFQDN, targetName, StringComparison.OrdinalIgnoreCase)))
                return;
            results.Add(new ADAvailableDomain()
            {
                DomainFQDN = targetName,
                // The trust target is itself a domain, so its users and groups are reachable from its own domain FQDN
                ForestFQDN = targetName,
                Kind = "trust",
                Label = kindLabel + " · " + direction + " trust"
            });
        }

        /// <summary>
        /// Tries a real bind with the domain's connection string and reports the outcome instead of
        /// throwing. A null domain or an empty FQDN fails at once without any network call.
        /// </summary>
        public Task<ADDomainTestResult> TestDomain(ADDomainInfo domain)
        {
            var result = new ADDomainTestResult();
            if (domain == null || string.IsNullOrEmpty(domain.DomainFQDN))
            {
                result.Success = false;
                result.Message = "A domain FQDN is required.";
                return Task.FromResult(result);
            }

            try
            {
                using var entry = new System.DirectoryServices.DirectoryEntry(domain.ConnectionString);
                _ = entry.NativeObject; // forces the bind — throws on auth/DNS failure
                // This is the distinguished name of the bound entry. When it is empty, the message
                // says only that the partition was found.
                var naming = entry.Properties["distinguishedName"]?.Value?.ToString();
                result.Success = true;
                result.ServerUsed = string.IsNullOrEmpty(domain.ServerFQDN) ? "a located domain controller" : domain.ServerFQDN;
                result.Message = $"Connected to {result.ServerUsed}. Directory partition {(string.IsNullOrEmpty(naming) ? "found" : naming)} is readable.";
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                result.Success = false;
                result.Message = DescribeBindFailure(ex, domain);
                _log.LogWarning(ex, "LDAP domain test failed for {0} (HRESULT 0x{1:X8})", domain.DomainFQDN, ex.ErrorCode);
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "Bind failed — " + ex.Message;
                _log.LogWarning(ex, "LDAP domain test failed for {0}", domain.DomainFQDN);
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Converts a <see cref="System.Runtime.InteropServices.COMException"/> from an LDAP bind into a message
        /// an admin can act on, rather than the raw Win32 text.
        /// </summary>
        private string DescribeBindFailure(System.Runtime.InteropServices.COMException ex, ADDomainInfo domain)
        {
            // The message names ServerFQDN when one is set, and otherwise the domain FQDN, because
            // that is where the bind went.
            var server = string.IsNullOrEmpty(domain.ServerFQDN) ? domain.DomainFQDN : domain.ServerFQDN;

            // Known bind errors become actionable messages. For an unreachable domain or server,
            // CanResolveHost separates a DNS gap from a domain controller that is down. Any other
            // code falls back to the raw exception text.
            return ex.ErrorCode switch
            {
                // ERROR_LOGON_FAILURE
                unchecked((int)0x8007052E) =>
                    $"The service account was rejected by '{server}'. Verify the trust direction allows this forest to authenticate the account, and that selective authentication is not blocking it.",
                // E_ACCESSDENIED
                unchecked((int)0x80070005) =>
                    $"Connected to '{server}', but the service account was denied read access. Grant it read access in '{domain.DomainFQDN}'.",
                // ERROR_NO_SUCH_DOMAIN / ERROR_DS_SERVER_DOWN
                unchecked((int)0x8007054B) or unchecked((int)0x8007203A) =>
                    CanResolveHost(server)
                        ? $"'{server}' resolves in DNS but no domain controller answered. Confirm a domain controller for '{domain.DomainFQDN}' is online and that LDAP ports 389/636 are reachable from this server."
                        : $"Could not reach '{server}' — this server's DNS cannot resolve it. For a trusted forest, add a conditional forwarder (or stub zone) for '{domain.DomainFQDN}' to this server's DNS, or enter a reachable domain controller in Server FQDN.",
                _ => "Bind to '" + server + "' failed: " + ex.Message
            };
        }

        /// <summary>
        /// Any resolution error, or an empty host name, counts as unresolvable.
        /// </summary>
        private static bool CanResolveHost(string host)
        {
            try { return !string.IsNullOrEmpty(host) && System.Net.Dns.GetHostAddresses(host).Length > 0; }
            catch { return false; }
        }

        /// <summary>
        /// Removes the LDAP users that were synced from one domain configuration, and clears its
        /// cookies so a later sync starts over. When the row is missing, nothing is cleared.
        /// </summary>
        public async Task CleanupDomain(Guid tenantId, int domainConfigurationId)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(tenantId);
            var row = await db.LDAPDomainConfigurations.FirstOrDefaultAsync(d => d.Id == domainConfigurationId);
            if (row == null)
                return;

            // Only the fields needed to derive the persistence Key are filled in here.
            var domain = new ADDomainInfo()
            {
                Id = row.Id,
                DomainFQDN = row.DomainFQDN,
                ServerFQDN = row.ServerFQDN
            };
            _adPersistenceManager.ClearToken(domain.Key, PersistenceFileType.All);

            // Work out the domain leg of the LDAP paths synchronized from this domain
            var domainDn = string.Join(",", row.DomainFQDN.Split('.').Select(p => "DC=" + p)).ToLower();

            var ldapIds = await db.Users
                .Where(u => u.UserSource == global::ProtectorNet.CommonActors.ObjectSource.LDAP && u.DeletedOn == null && u.LDAPId != null && u.LDAPPath != null && u.LDAPPath.ToLower().EndsWith(domainDn))
                .Select(u => u.LDAPId!.Value)
                .ToListAsync();

            // When no users match, only the cookies are cleared. Otherwise the removals are saved
            // before CleanupUsersWithNoApg runs, so that step sees them.
            if (ldapIds.Count > 0)
            {
                _log.LogInformation("Cleaning up {0} user(s) synchronized from disabled domain {1}", ldapIds.Count, row.DomainFQDN);
                await _adDataManager.RemoveUsers(db, ldapIds);
                await db.SaveChangesAsync();
                await _adDataManager.CleanupUsersWithNoApg(db, tenantId);
            }
        }

        /// <summary>
        /// Raises the event synchronously on the caller's thread. When there are no subscribers, it
        /// does nothing.
        /// </summary>
        public void RaiseUserDisabled(UserDisabledEventArgs e)
        {
            UserDisabled?.Invoke(this, e);
        }

        /// <summary>
        /// Like RaiseUserDisabled, it runs subscribers synchronously and does nothing when there
        /// are none.
        /// </summary>
        public void RaiseUserConflict(UserConflictEventArgs e)
        {
            UserConflict?.Invoke(this, e);
        }
    }
}

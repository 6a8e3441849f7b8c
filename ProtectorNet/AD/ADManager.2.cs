/*
 * Keeps a tenant's local users and groups in step with Active Directory. Configuration is read
 * from the tenant's database, the directory is queried with DirectorySearcher and saved DirSync
 * cookies, and the parsed results go to IADDataManager. DoSync stops the polling timer and syncs
 * the watched groups first. It then syncs the users, passing along the user IDs the group pass
 * returned, saves the changes, runs conflict marking, last-sync update and cleanup, and restarts
 * the timer. Start must run before polling because it records the tenant that TimerElapsed syncs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.AD.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.AD;

public class ADManager : IADManager, IDisposable
{
    private readonly IADDataManager _adDataManager;
    private readonly IADPersistenceManager _adPersistenceManager;
    private readonly Licensing.ILicenseManager _licenseManager;
    private readonly ILogger<ADManager> _log;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    /// <summary>
    /// Guards against overlapping runs. It is set before the background task starts and cleared after the
    /// timer restarts, so a call that arrives meanwhile is logged and dropped rather than queued.
    /// </summary>
    private bool isSynchronizing;

    /// <summary>
    /// Tenant synced by timer ticks; set in Start, because TimerElapsed has no tenant argument of
    /// its own.
    /// </summary>
    private Guid currentTenantId;

    /// <summary>
    /// Created by the first StartTimer call and reused after that; StopTimer only suspends it, and
    /// Dispose releases it.
    /// </summary>
    private Timer? pollingTimer;

    /// <summary>
    /// These keys match the lower-cased property names that ADHelpers.Parse produces, so lookups
    /// here use lower case.
    /// </summary>
    private const string FIELD_DELETED = "isdeleted";
    private const string FIELD_GUID = "objectguid";
    private const string FIELD_OBJECTCLASS = "objectclass";
    private const string FIELD_GROUP_MEMBER = "member";
    private const string FIELD_EXPIRES = "accountexpires";

    /// <summary>
    /// Milliseconds before the first tick of a newly created timer; later restarts use
    /// PollingInterval for both the due time and the period.
    /// </summary>
    private const int START_UP_DELAY = 60000;

    public ADManager(IADDataManager adDataManager,
        IADPersistenceManager adPeristenceManager,
        Licensing.ILicenseManager licenseManager,
        ILogger<ADManager> log,
        IServiceScopeFactory serviceScopeFactory)
    {
        _adDataManager = adDataManager;
        _adPersistenceManager = adPeristenceManager;
        _licenseManager = licenseManager;
        _log = log;
        _serviceScopeFactory = serviceScopeFactory;
    }

    public event EventHandler<UserDisabledEventArgs>? UserDisabled;
    public event EventHandler<UserConflictEventArgs>? UserConflict;


    public bool IsRunning { get; private set; }

    public string Description => Lang.SystemWide.ComponentADManager;

    /// <summary>
    /// Stop comes first because Start returns early while IsRunning is true. With forceRefresh, a
    /// Restart sync follows; it ignores saved DirSync cookies and bypasses the missing LastLDAPSync
    /// check.
    /// </summary>
    public async Task UpdateConfiguration(Guid tenantId, bool forceRefresh)
    {
        _log.LogDebug("Update Configuration Called with force refresh {0}", forceRefresh);
        await Stop();
        await Start(tenantId);
        if (forceRefresh)
        {
            await Synchronize(tenantId, ADSyncMode.Restart);
        }
    }

    /// <summary>
    /// Only suspends the timer and clears IsRunning; a background sync already under way is not
    /// awaited.
    /// </summary>
    public Task Stop()
    {
        StopTimer();
        IsRunning = false;
        return Task.FromResult(false);
    }

    /// <summary>
    /// With the tokens gone, the next group and user syncs create a fresh DirectorySynchronization
    /// instead of resuming from a cookie.
    /// </summary>
    public async Task ClearCache(Guid tenantId, int customerId)
    {
        _log.LogWarning("Clearing AD Manager Cache");
        // delete the tokens
        _adPersistenceManager.ClearToken(PersistenceFileType.All);
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<MultiTenant.Database.ITenantDatabaseLocator>();
        var db = await dbLocator.LocateDatabase(tenantId);
        await _adDataManager.ClearCache(db, customerId);
    }


    /// <summary>
    /// Returns an empty list when there is no configuration or neither FQDN is set. LDAPFQDN is the
    /// fallback when LDAPForestFQDN is empty. Exceptions from the schema lookup are not caught
    /// here.
    /// </summary>
    public async Task<List<string>> FindPossibleAttributesForUser(Guid tenantId)
    {
        var results = new List<string>();
        var config = await GetConfigurationAsync(tenantId);
        if (config == null) return results;

        var forestFQDN = !string.IsNullOrEmpty(config.LDAPForestFQDN) ? config.LDAPForestFQDN : config.LDAPFQDN;
        if (string.IsNullOrEmpty(forestFQDN)) return results;

        using var currSchema = System.DirectoryServices.ActiveDirectory.ActiveDirectorySchema.GetSchema(
            new System.DirectoryServices.ActiveDirectory.DirectoryContext(
                System.DirectoryServices.ActiveDirectory.DirectoryContextType.Forest, forestFQDN));

        using var userSchema = currSchema.FindClass("user");
        var userProperties = userSchema.GetAllProperties();

        foreach (var prop in userProperties)
        {
            results.Add(prop.ToString());
        }

        return results;
    }


    public async Task<List<ADGroupInfo>> FindGroups(Guid tenantId, string? filter = null)
    {
        var config = await GetConfigurationAsync(tenantId);
        if (config == null)
            return new List<ADGroupInfo>();

        var conString = config.ConnectionString;
        if (!string.IsNullOrEmpty(config.LDAPGroupRootOU))
        {
            conString = conString.Replace("LDAP://", "LDAP://" + config.LDAPGroupRootOU + ",",
                StringComparison.CurrentCultureIgnoreCase);
        }

        using var dirEntry = new System.DirectoryServices.DirectoryEntry(conString);
        using var src = new System.DirectoryServices.DirectorySearcher(dirEntry);

        src.Asynchronous = true;
        // The filter is a prefix match: "Sales" gives (&(objectClass=group)(cn=Sales*)). Escaping
        // makes a caller's * or parentheses match literally.
        src.Filter = string.IsNullOrEmpty(filter)
            ? "(&(objectClass=group))"
            : "(&(objectClass=group)(cn=" + EscapeLdapFilterValue(filter) + "*))";

        var results = new List<ADGroupInfo>();

        // Any failure during enumeration is logged, and the groups gathered so far are still
        // returned.
        try
        {
            foreach (System.DirectoryServices.SearchResult result in src.FindAll())
            {
                using var entry = result.GetDirectoryEntry();
                results.Add(new ADGroupInfo
                {
                    FullName = entry.Name,
                    Name = entry.Name.Replace("CN=", "", StringComparison.CurrentCultureIgnoreCase),
                    Path = entry.Path.Replace("LDAP://", "", StringComparison.CurrentCultureIgnoreCase),
                    Id = entry.Guid
                });
            }
        }
        catch (Exception e)
        {
            _log.LogError(e, "Failed to get AD groups");
        }

        return results;
    }


    /// <summary>
    /// Public entry point; TimerElapsed calls it with the default Poll mode.
    /// </summary>
    public async Task Synchronize(Guid tenantId, ADSyncMode syncMode = ADSyncMode.Poll)
    {
        await DoSync(tenantId, syncMode);
    }

    private async Task DoSync(Guid tenantId, ADSyncMode syncMode)
    {
        _log.LogDebug("Synchronize Called");
        // The timer is stopped before any check. The initial-sync skip and the
        // invalid-configuration paths leave it stopped; the other paths restart it.
        StopTimer();
        if (isSynchronizing)
        {
            _log.LogWarning("AD Manager already synchronizing. Request ignored");
            return;
        }

        var config = await GetConfigurationAsync(tenantId);
        if (config != null)
        {
            // A null LastLDAPSync means no sync has completed yet, so only Restart or
            // PostMigration modes may proceed.
            if (config.LastLDAPSync == null && !syncMode.HasFlag(ADSyncMode.Restart) &&
                !syncMode.HasFlag(ADSyncMode.PostMigration))
            {
                _log.LogWarning("Initial sync has not been completed. Skipping sync and stopping timer");
                return;
            }

            // Sync is disabled, but the timer is still restarted so the setting is checked again
            // on the next tick.
            if (!config.AllowLDAPGroupSync)
            {
                _log.LogDebug("LDAP group synchronization is disabled, skipping sync.");
                StartTimer(config);
                return;
            }

            isSynchronizing = true;
            // Awaiting StartNew with an async lambda completes once the lambda returns its inner
            // task at its first pending await. DoSync can therefore return while the sync is still
            // running; isSynchronizing tracks the actual work.
            await Task.Factory.StartNew(async () =>
            {
                try
                {
                    // The scope is created inside the task so the database context lives for the
                    // whole sync and is disposed when the lambda ends.
                    using var scope = _serviceScopeFactory.CreateScope();
                    var locator = scope.ServiceProvider.GetRequiredService<MultiTenant.Database.ITenantDatabaseLocator>();
                    var db = await locator.LocateDatabase(tenantId);

                    _log.LogDebug("Starting Synchronizing Task");
                    // Both tokens are read up front. The same searcher serves both passes, and
                    // each pass reassigns Filter and DirectorySynchronization.
                    var groupToken = _adPersistenceManager.RetreiveToken(PersistenceFileType.Group);
                    var userToken = _adPersistenceManager.RetreiveToken(PersistenceFileType.User);
                    using var dirEntry = new System.DirectoryServices.DirectoryEntry(config.ConnectionString);
                    using var src = new System.DirectoryServices.DirectorySearcher(dirEntry);

                    var customFields = await GetCustomFields(db);

                    // first sync the groups
                    var processedUsers = await DoGroupSync(tenantId, db, config, syncMode, src, groupToken, customFields);

                    // then sync the users
                    await DoUserSync(db, config, syncMode, src, userToken, customFields, processedUsers);

                    // Changes from both passes are saved before conflict marking, the last-sync
                    // update and cleanup run against the stored data.
                    await db.SaveChangesAsync();
                    await _adDataManager.MarkConflictedRecords(db);
                    await _adDataManager.UpdateLastSync(db);
                    
                    // After all changes have been saved, cleanup user records
                    // that have no APG
                    await _adDataManager.CleanupUsersWithNoApg(db);
                }
                catch (Exception ex)
                {
                    // After an error, execution continues below, so the timer restarts and the
                    // flag is cleared.
                    _log.LogError(ex, "Error performing LDAP sync");
                }


                StartTimer(config);
                isSynchronizing = false;
            });
        }
        else
        {
            _log.LogError("Cannot proceed with sync, Configuration not valid");
        }
    }

    /// <summary>
    /// Only custom fields that are not deleted and are mapped to an LDAP attribute take part in the
    /// sync.
    /// </summary>
    private async Task<List<UserDescriptionField>> GetCustomFields(MainDatabaseContext db)
    {
        return await db.UserDescriptionFields.Where(a => a.DeletedOn == null && a.MappedToLDAPField != null)
            .ToListAsync();
    }


    /// <summary>
    /// Opens its own scope for each call. Returns null when the tenant database has no AD
    /// configuration, which callers treat as nothing to do. Otherwise TenantId is stamped from the
    /// argument.
    /// </summary>
    public async Task<ADConfiguration?> GetConfigurationAsync(Guid tenantId)
    {
        _log.LogInformation("Reloading AD Manager Configuration");

        using var scope = _serviceScopeFactory.CreateScope();
        var locator = scope.ServiceProvider.GetRequiredService<MultiTenant.Database.ITenantDatabaseLocator>();
        var db = await locator.LocateDatabase(tenantId);
        var config = await _adDataManager.GetConfiguration(db);

        if (config == null) return null;

        config.TenantId = tenantId;

        return config;
    }


    /// <summary>
    /// Watched paths "CN=A,DC=x" and "CN=B,DC=x" give
    /// (&amp;(objectClass=user)(|(memberOf=CN=A,DC=x)(memberOf=CN=B,DC=x)(isDeleted=TRUE))). With
    /// no watched groups, only the isDeleted term remains inside the OR.
    /// </summary>
    private string BuildUserFilterString(ADConfiguration config)
    {
        // As per https://ldapwiki.com/wiki/Wiki.jsp?page=IsDeleted%20Attribute, tombstone objects can be found.
        // In this sense, a LDAP search filter like "(&(objectClass=user)(isDeleted=TRUE))" would work to get the deleted user. 
        // Tombstone lifetime could also impact whether or not the user can be discovered
        // To access tombstone lifetime, see https://ldapwiki.com/wiki/Wiki.jsp?page=OPENLDAProotDSE

        var retVal = new StringBuilder("(&(objectClass=user)(|");
        // build our member of filter 
        foreach (var item in config.GroupsToWatch)
        {
            // Escaping keeps parentheses or backslashes in a DN from altering the filter's
            // structure.
            retVal.AppendFormat("(memberOf={0})", EscapeLdapFilterValue(item.Path));
        }

        retVal.AppendFormat("(isDeleted=TRUE)");

        retVal.Append(")");
        retVal.Append(")");

        return retVal.ToString();
    }


    private async Task DoUserSync(MainDatabaseContext db, ADConfiguration config, ADSyncMode syncMode,
        System.DirectoryServices.DirectorySearcher src, ADPersistenceToken? token, List<UserDescriptionField> customFields,
        List<Guid> alreadyProcessedUsers)
    {
        _log.LogInformation("Performing a user synchronization");

        src.Asynchronous = true;
        src.Filter = BuildUserFilterString(config);

        // include tombstone users which can be used to indicate a user was deleted
        // so it can be deleted locally
        src.Tombstone = true;
        // A saved cookie resumes from the previous sync, so only changes are returned. Restart
        // mode or a missing token starts a fresh DirSync with the ObjectSecurity option.
        src.DirectorySynchronization = (token != null && !syncMode.HasFlag(ADSyncMode.Restart))
            ? token.PersistenceCookie
            : new System.DirectoryServices.DirectorySynchronization(
                System.DirectoryServices.DirectorySynchronizationOptions.ObjectSecurity);

        try
        {
            var results = new List<Tuple<Guid, System.DirectoryServices.SearchResult, User?>>();

            // Results are collected first, so all records reach the data manager in one call;
            // entries without objectGUID are skipped.
            foreach (System.DirectoryServices.SearchResult result in src.FindAll())
            {
                var fields = ADHelpers.Parse(result);
                if (!fields.Keys.Contains(FIELD_GUID))
                {
                    _log.LogError("No GUID found on User Object, unable to sync this user");
                    continue;
                }

                // objectGUID arrives as 16 bytes. Guid(byte[]) reads the same byte order that
                // ToByteArray writes, which GetOctetString relies on.
                var id = new Guid((byte[])fields[FIELD_GUID]);
                results.Add(new Tuple<Guid, System.DirectoryServices.SearchResult, User?>(id, result, null));
            }

            if (results.Count > 0)
            {
                _log.LogInformation("Processing {0} user records", results.Count);
                await ProcessUserRecords(db, config, results, customFields, alreadyProcessedUsers);
            }
            else
            {
                _log.LogWarning("No AD Results were processed");
            }

            // The cookie is saved only after enumeration and processing succeed. After a caught
            // exception this is skipped, so the next run reads the token stored earlier.
            _adPersistenceManager.SaveToken(PersistenceFileType.User,
                new ADPersistenceToken(src.DirectorySynchronization));
        }
        catch (System.Runtime.InteropServices.COMException e)
        {
            _log.LogError(e, "Sync Error");
        }
        catch (InvalidOperationException exception)
        {
            _log.LogError(exception, "Sync Error");
        }
        catch (NotSupportedException exception)
        {
            _log.LogError(exception, "Sync Error");
        }
    }


    /// <summary>
    /// Watched groups are matched by GUID octet string, e.g. two groups give
    /// (&amp;(objectClass=group)(|(objectGUID=\..)(objectGUID=\..))).
    /// </summary>
    private string BuildGroupFilterString(ADConfiguration config)
    {
        var retVal = new StringBuilder("(&(objectClass=group)(|");
        // build our member of filter 
        foreach (var item in config.GroupsToWatch)
        {
            retVal.AppendFormat("(objectGUID={0})", GetOctetString(item.Id));
        }

        retVal.Append(")");
        retVal.Append(")");

        return retVal.ToString();
    }

    /// <summary>
    /// Returns the user IDs reported by ProcessGroupRecord; DoSync passes them to DoUserSync, which
    /// hands them to AddOrUpdateUsers.
    /// </summary>
    private async Task<List<Guid>> DoGroupSync(Guid tenantId, MainDatabaseContext db, ADConfiguration config, ADSyncMode syncMode,
        System.DirectoryServices.DirectorySearcher src, ADPersistenceToken? token, List<UserDescriptionField> customFields)
    {
        var alreadyProcessed = new List<Guid>();

        _log.LogInformation("Performing a group synchronization");
        src.Tombstone = true;
        src.Asynchronous = true;
        // With nothing to watch, it returns before the filter is built or the group token is
        // saved.
        if (!config.GroupsToWatch.Any())
        {
            _log.LogError("No groups are being monitored. Cannot proceed");
            return new List<Guid>();
        }

        src.Filter = BuildGroupFilterString(config);

        src.DirectorySynchronization = token != null && !syncMode.HasFlag(ADSyncMode.Restart)
            ? token.PersistenceCookie
            : new System.DirectoryServices.DirectorySynchronization(
                System.DirectoryServices.DirectorySynchronizationOptions.ObjectSecurity);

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
                // ProcessGroupRecord rethrows its errors, so a failing group ends this loop and
                // the group token is not saved.
                alreadyProcessed.AddRange(await ProcessGroupRecord(tenantId, db, config, id, result, fields, customFields));
            }

            _adPersistenceManager.SaveToken(PersistenceFileType.Group,
                new ADPersistenceToken(src.DirectorySynchronization));
        }
        catch (System.Runtime.InteropServices.COMException e)
        {
            _log.LogError(e, "Sync Error");
        }
        catch (InvalidOperationException exception)
        {
            _log.LogError(exception, "Sync Error");
        }
        catch (NotSupportedException exception)
        {
            _log.LogError(exception, "Sync Error");
        }

        return alreadyProcessed;
    }

    /// <summary>
    /// Stop completes synchronously; the timer is then released and set to null, so a later
    /// StartTimer creates a new one.
    /// </summary>
    public void Dispose()
    {
        Stop();
        pollingTimer?.Dispose();
        pollingTimer = null;
    }

    /// <summary>
    /// Null configuration leaves the manager stopped. IsRunning becomes true even when no groups
    /// are watched, but then no timer is started.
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
            if (config.GroupsToWatch.Any())
                StartTimer(config);
        }
    }

    /// <summary>
    /// Each of the 16 bytes becomes a backslash plus two lowercase hex digits, e.g. 0x0A gives
    /// "\0a", for 48 characters in total. This is the escaped binary form LDAP filters accept for
    /// objectGUID.
    /// </summary>
    private static string GetOctetString(Guid id)
    {
        var bytes = id.ToByteArray();
        var sb = "";
        foreach (byte b in bytes)
        {
            sb += "\\" + b.ToString("x2");
        }

        return sb;
    }

    /// <summary>
    /// Replaces filter metacharacters with backslash-hex pairs, e.g. "a(b)*" becomes "a\28b\29\2a".
    /// Null gives an empty string.
    /// </summary>
    private static string EscapeLdapFilterValue(string? value)
    {
        if (string.IsNullOrEmpty(value)) return value ?? string.Empty;

        var sb = new StringBuilder();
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

    private async Task ProcessUserRecords(MainDatabaseContext db, ADConfiguration config, List<Tuple<Guid, System.DirectoryServices.SearchResult, User?>> toProcess,
        List<UserDescriptionField> customFields, List<Guid> alreadyProcessed)
    {
        _log.LogInformation("Processing User Records");
        await _adDataManager.AddOrUpdateUsers(db, config, toProcess, customFields, alreadyProcessed);
    }


    /// <summary>
    /// New user IDs come back only from the member branch; deleted and memberless groups return an
    /// empty list.
    /// </summary>
    private async Task<List<Guid>> ProcessGroupRecord(Guid tenantId, MainDatabaseContext db, ADConfiguration config, Guid id, System.DirectoryServices.SearchResult searchResult,
        Dictionary<string, object> fields, List<UserDescriptionField> customFields)
    {
        _log.LogInformation("Processing Group Record {0}", id);
        // The tombstone search yields isDeleted, lower-cased by Parse; its value is stringified
        // and compared case-insensitively.
        if (fields.Keys.Contains(FIELD_DELETED) && fields[FIELD_DELETED].ToString().ToLower() == "true")
        {
            _log.LogDebug("Group {0} record has been marked as deleted, deleting local group", id);
            await _adDataManager.RemoveGroup(db, id, searchResult, fields);
            return new List<Guid>();
        }

        // Parse adds the member list on the first member value, so this key exists only when the
        // result carried at least one member.
        if (fields.ContainsKey(FIELD_GROUP_MEMBER))
        {
            _log.LogDebug("Group {0} contains member field, processing user records", id);
            try
            {
                // Members are updated before the group record so the group update sees the new
                // membership. If either step throws, the error is passed on so the group token is not saved.
                var newUserIds = await _adDataManager.UpdateGroupsUsers(tenantId, db, config, id, searchResult, (List<string>)fields[FIELD_GROUP_MEMBER], customFields);
                await _adDataManager.UpdateGroup(db, id, searchResult, fields);
                return newUserIds;
            }
            catch (Exception e)
            {
                _log.LogError(e, "Error Processing Group");
                throw;
            }
        }
        else
        {
            // this group is empty, delete all users
            using var de = searchResult.GetDirectoryEntry();
            var members = de.Properties[FIELD_GROUP_MEMBER];
            if (members == null || members.Count == 0)
                await _adDataManager.RemoveAllGroupsUsers(db, id);
        }

        // Reached by the memberless path, so the group record is updated whether or not its users
        // were removed.
        await _adDataManager.UpdateGroup(db, id, searchResult, fields);
        return new List<Guid>();
    }

    /// <summary>
    /// An async void callback cannot pass exceptions back to the Timer, so they are caught and
    /// logged here.
    /// </summary>
    private async void TimerElapsed(object? state)
    {
        try
        {
            _log.LogInformation("AD Manager Timer Elapsed");
            // Ticks that fire during a sync are skipped; DoSync checks the flag again as well.
            if (!isSynchronizing)
                await Synchronize(currentTenantId);
        }
        catch (Exception exc)
        {
            _log.LogError("Failed to synchronize AD: {0}", exc.Message);
            _log.LogError(exc.StackTrace);
        }
    }

    /// <summary>
    /// A new timer first fires after START_UP_DELAY and then every PollingInterval. A reused timer
    /// restarts with PollingInterval as its due time, e.g. 300000 means the next tick comes after
    /// five minutes.
    /// </summary>
    private void StartTimer(ADConfiguration config)
    {
        _log.LogInformation("Starting AD Manager Polling Timer");
        if (pollingTimer == null)
            pollingTimer = new Timer(TimerElapsed, this, START_UP_DELAY,
                config.PollingInterval);
        else
            pollingTimer.Change(config.PollingInterval, config.PollingInterval);
    }

    private void StopTimer()
    {
        _log.LogInformation("Stopping AD Manager Polling Timer");
        // -1 for both the due time and the period suspends the timer without disposing it.
        pollingTimer?.Change(-1, -1);
    }


    /// <summary>
    /// The search runs synchronously, and the result is wrapped in a completed task. FindOne yields
    /// null when nothing matches. The searcher and entry are disposed on return.
    /// </summary>
    public Task<System.DirectoryServices.SearchResult?> FindUser(ADConfiguration config, string userPath)
    {
        using var dirEntry = new System.DirectoryServices.DirectoryEntry(config.ConnectionString);
        using var src = new System.DirectoryServices.DirectorySearcher(dirEntry);
        // The DN is escaped so its parentheses or backslashes match literally.
        src.Filter = "(&(objectClass=user)(distinguishedname=" + EscapeLdapFilterValue(userPath) + "))";

        return Task.FromResult(src.FindOne());
    }

    public Task<System.DirectoryServices.SearchResult?> FindUser(ADConfiguration config, Guid userId)
    {
        using var dirEntry = new System.DirectoryServices.DirectoryEntry(config.ConnectionString);
        using var src = new System.DirectoryServices.DirectorySearcher(dirEntry);
        src.Asynchronous = false;
        src.Filter = $"(&(objectClass=user)(objectGUID={GetOctetString(userId)}))";

        return Task.FromResult(src.FindOne());
    }

    /// <summary>
    /// Handlers run synchronously on the caller's thread; with no subscribers, the call does
    /// nothing.
    /// </summary>
    public void RaiseUserDisabled(UserDisabledEventArgs e)
    {
        UserDisabled?.Invoke(this, e);
    }

    public void RaiseUserConflict(UserConflictEventArgs e)
    {
        UserConflict?.Invoke(this, e);
    }
}

/*
 * Declares the asynchronous operations for writing directory users and groups, read as
 * SearchResult entries, into the main database, along with configuration lookup, last-sync
 * stamping and cache clearing. Every member takes a MainDatabaseContext supplied by the caller,
 * and the interface itself sets no order of calls.
 */
using ProtectorNet.Db;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Threading.Tasks;

namespace ProtectorNet.AD
{
    public interface IADDataManager
    {
        /// <summary>
        /// Each tuple carries a Guid together with its SearchResult and a User.
        /// </summary>
        Task AddOrUpdateUsers(MainDatabaseContext db, ADConfiguration configuration, List<System.Tuple<System.Guid, SearchResult, User>> users, List<UserDescriptionField> customFields, List<System.Guid> alreadyProcessed);
        Task RemoveUsers(MainDatabaseContext db, List<System.Guid> ids);
        Task UpdateGroup(MainDatabaseContext db, System.Guid id, SearchResult searchResult, Dictionary<string, object> fields);
        Task RemoveGroup(MainDatabaseContext db, System.Guid id, SearchResult searchResult, Dictionary<string, object> fields);
        /// <summary>
        /// Only this member takes a tenantId, and it returns a list of Guids.
        /// </summary>
        Task<List<System.Guid>> UpdateGroupsUsers(System.Guid tenantId, MainDatabaseContext db, ADConfiguration configuration, System.Guid id, SearchResult searchResult, List<string> userPaths, List<UserDescriptionField> customFields);
        Task MarkConflictedRecords(MainDatabaseContext db);
        /// <summary>
        /// The params array lets callers pass zero, one or several ids.
        /// </summary>
        Task RemoveAllGroupsUsers(MainDatabaseContext db, params System.Guid[] ids);
        /// <summary>
        /// Omitting date passes null.
        /// </summary>
        Task UpdateLastSync(MainDatabaseContext db, System.DateTime? date = null);
        Task ClearCache(MainDatabaseContext db, int customerId);
        Task<ADConfiguration> GetConfiguration(MainDatabaseContext db);
        Task CleanupUsersWithNoApg(MainDatabaseContext db);
    }
}

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Threading.Tasks;
using ProtectorNet.Db;

#pragma warning disable CS1591 
namespace ProtectorNet.AD
{
    public interface IADDataManager
    {
        /// <summary>
        /// Each tuple pairs an id with its search result and a User record. A separate list of ids,
        /// alreadyProcessed, is passed alongside the batch.
        /// </summary>
        Task AddOrUpdateUsers(MainDatabaseContext db, ADConfiguration configuration, List<Tuple<Guid, SearchResult, User>> users, List<UserDescriptionField> customFields, List<Guid> alreadyProcessed);
        Task RemoveUsers(MainDatabaseContext db, List<Guid> ids);

        Task UpdateGroup(MainDatabaseContext db, Guid id, SearchResult searchResult, Dictionary<string, object> fields);
        Task RemoveGroup(MainDatabaseContext db, Guid id, SearchResult searchResult, Dictionary<string, object> fields);
        /// <summary>
        /// Takes the group's member paths together with tenant and domain, and returns a list of
        /// ids.
        /// </summary>
        Task<List<Guid>> UpdateGroupsUsers(Guid tenantId, MainDatabaseContext db, ADConfiguration configuration, ADDomainInfo domain, Guid id, SearchResult searchResult, List<string> userPaths, List<UserDescriptionField> customFields);

        Task MarkConflictedRecords(MainDatabaseContext db);     

        /// <summary>
        /// Because of params, callers may pass any number of ids, including none.
        /// </summary>
        Task RemoveAllGroupsUsers(MainDatabaseContext db, params Guid[] ids);
        Task UpdateLastSync(MainDatabaseContext db, DateTime? date = null);
        Task UpdateDomainLastSync(MainDatabaseContext db, int domainConfigurationId);
        Task ClearCache(MainDatabaseContext db, int customerId);
        Task<ADConfiguration> GetConfiguration(MainDatabaseContext db);
        Task CleanupUsersWithNoApg(MainDatabaseContext db, Guid tenantId);
        Task<User> FindDBUserById(MainDatabaseContext db, Guid id);
    }
}
#pragma warning restore CS1591 

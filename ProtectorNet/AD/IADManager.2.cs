/*
 * Declares the contract for a per-tenant directory manager: start and stop, events for disabled
 * and conflicting users, configuration, cache clearing, group and user lookup, and
 * synchronization.
 */
using ProtectorNet.AD.Abstract;
using ProtectorNet.Db;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;

namespace ProtectorNet.AD
{
    /// <summary>
    /// Values are distinct powers of two.
    /// </summary>
    public enum ADSyncMode
    {
        Differential = 1,
        InitialSync = 2,
        FullSync = 4
    }

    public interface IADManager
    {
        Task Start(Guid tenantId);
        Task Stop();

        /// <summary>
        /// Each event is paired with a Raise method in the contract.
        /// </summary>
        event EventHandler<UserDisabledEventArgs> UserDisabled;
        void RaiseUserDisabled(UserDisabledEventArgs e);

        event EventHandler<UserConflictEventArgs> UserConflict;
        void RaiseUserConflict(UserConflictEventArgs e);

        Task<ADConfiguration> GetConfigurationAsync(Guid tenantId);
        Task UpdateConfiguration(Guid tenantId, bool forceRefresh);
        Task ClearCache(Guid tenantId, int customerId);

        Task<List<ADGroupInfo>> FindGroups(Guid tenantId, string filter = null);
        /// <summary>
        /// Without an explicit mode, a differential sync is requested.
        /// </summary>
        Task Synchronize(Guid tenantId, ADSyncMode syncMode = ADSyncMode.Differential);
        Task<SearchResult> FindUser(ADConfiguration config, string userPath);
        Task<SearchResult> FindUser(ADConfiguration config, Guid userId);
        Task<List<string>> FindPossibleAttributesForUser(Guid tenantId);
    }
}

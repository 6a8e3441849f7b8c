/*
 * Declares the tenant directory sync service. It covers starting and stopping, reading and
 * applying configuration, clearing cached data, finding and testing domains, removing one domain's
 * data, searching groups, users and user attributes, and running a sync in a chosen mode.
 * Disabled-user and conflict notifications go out through events, and the Raise methods let code
 * that holds only the interface fire them. Domain-scoped calls take a domain configuration id,
 * which matches ADDomainInfo.Id.
 */
using ProtectorNet.AD.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace ProtectorNet.AD
{
    public interface IADManager
    {
        Task Start(Guid tenantId);
        Task Stop();

        event EventHandler<UserDisabledEventArgs> UserDisabled;
        /// <summary>
        /// Lets code that holds only the interface deliver these events to whoever subscribed.
        /// </summary>
        void RaiseUserDisabled(UserDisabledEventArgs e);
        event EventHandler<UserConflictEventArgs> UserConflict;
        void RaiseUserConflict(UserConflictEventArgs e);

        /// <summary>
        /// Gets the current active directory configuration.
        /// </summary>
        /// <returns>ADConfiguration.</returns>
        Task<ADConfiguration> GetConfigurationAsync(Guid tenantId);

        /// <summary>
        /// Updates the ActiveDirectory configuration, starts or stops the directory services as necessary.
        ///
        /// Waits for the update to complete before returning.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="forceRefresh">if set to <c>true</c> [force refresh].</param>
        Task UpdateConfiguration(Guid tenantId, bool forceRefresh);

        /// <summary>
        /// Clears the cached active directory data.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="customerId">The customer identifier.</param>
        Task ClearCache(Guid tenantId, int customerId);

        /// <summary>
        /// Finds all groups.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="filter">Regular expression for filtering group names.</param>
        /// <param name="domainConfigurationId">The domain configuration id.</param>
        /// <returns>Task&lt;List&lt;ADGroupInfo&gt;&gt;.</returns>
        Task<List<ADGroupInfo>> FindGroups(Guid tenantId, string filter = null, int? domainConfigurationId = null);

        /// <summary>
        /// Synchronizes the users.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="syncMode">The synchronization mode.</param>
        /// <returns>Task.</returns>
        Task Synchronize(Guid tenantId, ADSyncMode syncMode = ADSyncMode.Differential);

        /// <summary>
        /// Finds the user using the specified connection string and user path,
        /// e.g. CN=Jim Bob,OU=Users,DC=ad,DC=mydomain,DC=com
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="userPath">The user path.</param>
        /// <returns>Task&lt;SearchResult&gt;.</returns>
        Task<SearchResult> FindUser(string connectionString, string userPath);

        /// <summary>
        /// Finds the user.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>Task&lt;SearchResult&gt;.</returns>
        Task<SearchResult> FindUser(string connectionString, Guid userId);

        /// <summary>
        /// Returns attribute names as strings; like FindGroups, it can be limited to one domain
        /// configuration by id.
        /// </summary>
        Task<List<string>> FindPossibleAttributesForUser(Guid tenantId, int? domainConfigurationId = null);

        /// <summary>
        /// Finds the domains available for configuration.
        /// </summary>
        /// <returns>Task&lt;List&lt;ADAvailableDomain&gt;&gt;.</returns>
        Task<List<ADAvailableDomain>> FindAvailableDomains();

        /// <summary>
        /// Tests a domain configuration.
        /// </summary>
        /// <param name="domain">The domain to test.</param>
        /// <returns>Task&lt;ADDomainTestResult&gt;.</returns>
        Task<ADDomainTestResult> TestDomain(ADDomainInfo domain);

        /// <summary>
        /// Cleans up the data belonging to a domain configuration.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="domainConfigurationId">The domain configuration id.</param>
        /// <returns>Task.</returns>
        Task CleanupDomain(Guid tenantId, int domainConfigurationId);
    }

    /// <summary>
    /// Each value is a separate bit (1, 2, 4); Synchronize uses Differential when no mode is given.
    /// </summary>
    public enum ADSyncMode
    {
        Differential = 1,
        InitialSync = 2,
        FullSync = 4
    }
}

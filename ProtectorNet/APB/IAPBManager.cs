using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.APB
{
    /// <summary>
    /// IAPBManager maintains the anti-passback information for all the partitions in the system.
    /// </summary>
    public interface IAPBManager
    {

        /// <summary>
        /// Lifecycle of the manager. Both return tasks, so callers await them before relying on the
        /// other members.
        /// </summary>
        Task Start();
        Task Stop();


        /// <summary>
        /// Records an entry synchronously and returns no outcome. Every member takes a tenant id,
        /// so each call applies to one tenant.
        /// </summary>
        void UserIn(Guid tenantId, DateTime updateTime, User user, IEnumerable<Card> cards, Site site, Area area, int originatingPanelId);
        /// <summary>
        /// Clear the state for all users that are defined for a particular site
        /// </summary>
        /// <param name="siteId">Site to check</param>
        Task<int> ClearUserStatesBySite(Guid tenantId, int siteId);    

        /// <summary>
        /// Clear the state of all  users that are defined for a particular customer
        /// </summary>
        /// <param name="customerId">Customer whose state needs to be cleared</param>
        Task ClearUserStatesByCustomer(Guid tenantId, int customerId);

        /// <summary>
        /// Clear the statue for a particular user to indicate that the user is out
        /// </summary>
        /// <param name="userId">As defined in DB</param>
        /// <param name="siteId">
        /// If provided, clear status for all the cards of the user that belong to the site.
        /// Otherwise clear statut for all cards
        /// </param>
        Task<int> ClearUserStatesByUser(Guid tenantId, int userId, int? siteId);


        /// <summary>
        /// Send users status to panel - this is called when panel configuration is modified
        /// </summary>
        Task SendPositionsToPanel(IPanelSession session);
    }
}

/*
 * Pushes a user's door access onto every wireless lock gateway (DSR) in the user's partitions. It
 * opens a tenant database through _databaseLocator and a web service client for each gateway.
 * AddUserToDSR drives the rest: for each gateway it registers each card through addUser, calls
 * AddUserToAuthorization once per access privilege group, then calls AddUserAsExtended and
 * EnableDisableDSRUser. The authorization methods map local ids to gateway ids through
 * OdysseyDSRLink rows, keyed by source type, source id and panel id. They then look the
 * authorizations up on the gateway and add or remove those users. Gateway failures are only
 * logged; false comes back only when an exception reaches a method's outer handler.
 */
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using User = ProtectorNet.Db.User;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.ServiceModel;
using Card = ProtectorNet.Db.Card;

namespace ProtectorNet.Assa.SessionStore
{
    public partial class OdysseyDSRLinkMethods : IOdysseyDSRLink
    {
        /// <summary>
        /// Adds or removes the user's gateway ids in the supervisor, special-mode and regular
        /// authorizations linked to access privilege group apgId, on every gateway in the user's
        /// partitions; isSupervisor decides whether the supervisor authorizations get an add or a
        /// remove.
        /// </summary>
        public async Task<bool> AddUserToAuthorization(Guid tenantId, User user, int apgId, bool isSupervisor)
        {
            try
            {
                // The context belongs to this call and is disposed when the using block ends,
                // including on the early return paths.
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {
                    var partitions = user.Partitions.Select(e => e.PartitionId).ToList();
                    // The whole non-deleted gateway table for the tenant is loaded, and the
                    // partition match is then done in memory.
                    var assaDsrs = await db.AssaDSR.FilterSoftDeleted().ToListAsync();
                    // A partition id listed twice for the user yields the same gateway twice, and
                    // that gateway is then processed twice.
                    var dsrs = assaDsrs.Join(
                        partitions,
                        dsr => dsr.PartitionId,
                        partition => partition,
                        (dsr, partition) => new { dsr, partition })
                        .Where(e => e.dsr.PartitionId == e.partition)
                        .Select(e => e.dsr
                     );

                    // The link lookups are repeated for each gateway because link rows are keyed
                    // by PanelId, which is the gateway's Id.
                    foreach (var dsr in dsrs)
                    {
                        var connection = GetDSRConnection(tenantId, dsr.DSRAddress);
                        var accessControlClient = connection.CreateConfiguredAccessControlClient();

                        // A missing or faulted channel skips only this gateway; the loop goes on
                        // with the next one.
                        if (accessControlClient == null || accessControlClient.InnerChannel.State == CommunicationState.Faulted) { continue; }

                        // Cards are split by CredentialAction; a card with any other action lands
                        // in neither list and gets no authorization changes.
                        var UAPMCardIds = user.Cards.Where(e => e.CredentialAction == CredentialAction.PASSAGEMODE).Select(e => e.Id).ToList();
                        var userCardIds = user.Cards.Where(e => e.CredentialAction == CredentialAction.NONE).Select(e => e.Id).ToList();

                        // Card links turn local card ids into user ids on this gateway: DSRDestId
                        // of rows for UAPM cards gives the special-mode users, and rows for
                        // AddUser cards give the regular users.
                        var dsrUAPMCardIds = await db.OdysseyDSRLink.Where(e => (int)e.SourceType == (int)DSRSourceType.User && e.PanelId == dsr.Id && UAPMCardIds.Contains((int)e.CardId)).Select(e => e.DSRDestId).ToListAsync();
                        var dsrUserIds = await db.OdysseyDSRLink.Where(e => (int)e.SourceType == (int)DSRSourceType.User && e.PanelId == dsr.Id && userCardIds.Contains((int)e.CardId)).Select(e => e.DSRDestId).ToListAsync();
                        // The three authorization lists hold this gateway's ids for the group's
                        // regular, supervisor and special-mode authorizations, each matched to
                        // apgId through SourceId.
                        var authorizationIds = await db.OdysseyDSRLink.Where(e => (int)e.SourceType == (int)DSRSourceType.APG && e.SourceId == apgId && e.PanelId == dsr.Id).Select(e => e.DSRDestId).ToListAsync();
                        var superAuthIds = await db.OdysseyDSRLink.Where(e => (int)e.SourceType == (int)DSRSourceType.SupervisorUserAPG && e.SourceId == apgId && e.PanelId == dsr.Id).Select(e => e.DSRDestId).ToListAsync();
                        var uapmAuthIds = await db.OdysseyDSRLink.Where(e => (int)e.SourceType == (int)DSRSourceType.UAPMUserAPG && e.SourceId == apgId && e.PanelId == dsr.Id).Select(e => e.DSRDestId).ToListAsync();

                        try
                        {
                            if (isSupervisor)
                            {
                                // The user's regular ids go into every supervisor authorization
                                // the gateway returns. A failed add logs and breaks only this
                                // inner loop, so the UAPM and regular steps still run.
                                findAuthorizationsResponse dsrSuperAuths = await accessControlClient.findAuthorizationsAsync(superAuthIds.ToArray());

                                foreach (var superAuth in dsrSuperAuths.authorizations)
                                {
                                    try
                                    {
                                        var response = await accessControlClient.addUsersToAuthorizationAsync(dsrUserIds.ToArray(), superAuth.id,
                                            new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError(string.Format("Error: {0}", ex.Message + "\r\n\r\n" + ex.ToString(), ex));
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // A non-supervisor is taken out of the group's supervisor
                                // authorizations, so a user who loses supervisor status drops out
                                // of them.
                                var dsrSuperAuths = await accessControlClient.findAuthorizationsAsync(superAuthIds.ToArray());

                                foreach (var superAuth in dsrSuperAuths.authorizations)
                                {
                                    try
                                    {
                                        // The remove is skipped for an authorization with a null
                                        // userId, and it is skipped entirely when the user has no
                                        // regular card linked on this gateway.
                                        if (superAuth.userId != null && dsrUserIds.Count() > 0)
                                        {
                                            await accessControlClient.
                                                removeUsersFromAuthorizationAsync(dsrUserIds.ToArray(),
                                                superAuth.id,
                                               new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                                        break;
                                    }
                                }
                            }

                            // Example: one linked UAPM card and two special-mode authorizations
                            // give two add calls, each with the same one-element array, unless the
                            // first one fails and breaks the loop.
                            if (dsrUAPMCardIds.Count() > 0)
                            {
                                var dsrUAPMIds = await accessControlClient.findAuthorizationsAsync(uapmAuthIds.ToArray());

                                foreach (var uapmAuth in dsrUAPMIds.authorizations)
                                {
                                    try
                                    {
                                        var response = await accessControlClient.addUsersToAuthorizationAsync(dsrUAPMCardIds.ToArray(), uapmAuth.id,
                                            new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                var dsrUAPMIds = await accessControlClient.findAuthorizationsAsync(uapmAuthIds.ToArray());

                                foreach (var uapmAuth in dsrUAPMIds.authorizations)
                                {
                                    try
                                    {
                                        if (uapmAuth.userId != null && dsrUAPMCardIds.Count() > 0)
                                        {
                                            await accessControlClient.
                                              removeUsersFromAuthorizationAsync(dsrUAPMCardIds.ToArray(),
                                              uapmAuth.id,
                                             new DsrUUID() { requestId = Guid.NewGuid().ToString() });

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                                        break;
                                    }
                                }
                            }

                            // Regular authorizations are handled for supervisors and others alike.
                            // Authorizations with a null userId are skipped, and nothing is added
                            // when no regular card is linked here.
                            findAuthorizationsResponse dsrAuthorizations = await accessControlClient.findAuthorizationsAsync(authorizationIds.ToArray());

                            foreach (var authorization in dsrAuthorizations.authorizations)
                            {
                                try
                                {
                                    if (authorization.userId != null && dsrUserIds.Count() > 0)
                                    {
                                        await accessControlClient.addUsersToAuthorizationAsync(dsrUserIds.ToArray(), authorization.id,
                                        new DsrUUID() { requestId = Guid.NewGuid().ToString() });

                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An error outside the per-authorization handlers, such as a failed
                            // findAuthorizationsAsync, logs and moves on to the next gateway, and
                            // the method still returns true.
                            _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                            continue;
                        }
                    }
                }
                // True means the database work finished, not that every gateway call succeeded.
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from opening the database, building the client or running the
                // OdysseyDSRLink queries end up here and give false.
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                return false;
            }
        }

        /// <summary>
        /// Adds the user to the group's supervisor authorizations on each gateway without looking
        /// at the user's supervisor flag. The gateway user ids come from card links whose SourceId
        /// is the user's id, not from a match on card ids.
        /// </summary>
        public async Task<bool> AddUserToSuperAuthorization(Guid tenantId, User user, int apgId)
        {
            try
            {
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {
                    var partitions = user.Partitions.Select(e => e.PartitionId).ToList();
                    var assaDsrs = await db.AssaDSR.FilterSoftDeleted().ToListAsync();
                    var dsrs = assaDsrs.Join(
                        partitions,
                        dsr => dsr.PartitionId,
                        partition => partition,
                        (dsr, partition) => new { dsr, partition })
                        .Where(e => e.dsr.PartitionId == e.partition)
                        .Select(e => e.dsr
                     );

                    // Client creation and the lookups run before any try inside the loop, so a
                    // failure in them leaves the remaining gateways unprocessed and returns false.
                    foreach (var dsr in dsrs)
                    {
                        var connection = GetDSRConnection(tenantId, dsr.DSRAddress);
                        var accessControlClient = connection.CreateConfiguredAccessControlClient();
                        var dsrUserIds = await db.OdysseyDSRLink.Where(e => (int)e.SourceType == (int)DSRSourceType.User && e.SourceId == user.Id && e.PanelId == dsr.Id).Select(e => e.DSRDestId).ToListAsync();
                        var authorizationIds = await db.OdysseyDSRLink.Where(e => (int)e.SourceType == (int)DSRSourceType.SupervisorUserAPG && e.SourceId == apgId && e.PanelId == dsr.Id).Select(e => e.DSRDestId).ToListAsync();

                        findAuthorizationsResponse dsrAuthorizations = await accessControlClient.findAuthorizationsAsync(authorizationIds.ToArray());

                        // Each failed add is logged, and the loop moves on to the next
                        // authorization, so one failure does not stop the rest.
                        foreach (var authorization in dsrAuthorizations.authorizations)
                        {
                            try
                            {
                                var response = await accessControlClient.addUsersToAuthorizationAsync(dsrUserIds.ToArray(), authorization.id,
                                    new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                            }
                        }
                    }
                }
                // True is returned even when individual adds failed.
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                return false;
            }
        }

        /// <summary>
        /// For each gateway in the user's partitions, registers every card, then applies the group
        /// authorizations, the extended status and the enabled state, in that order.
        /// </summary>
        public async Task<bool> AddUserToDSR(Guid tenantId, User user)
        {
            try
            {
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {
                    var partitions = user.Partitions.Select(e => e.PartitionId).ToList();
                    var assaDsrs = await db.AssaDSR.FilterSoftDeleted().ToListAsync();

                    var dsrs = assaDsrs.Join(
                        partitions,
                        dsr => dsr.PartitionId,
                        partition => partition,
                        (dsr, partition) => new { dsr, partition })
                        .Where(e => e.dsr.PartitionId == e.partition)
                        .Select(e => e.dsr
                     );

                    foreach (var dsr in dsrs)
                    {
                        var connection = GetDSRConnection(tenantId, dsr.DSRAddress);
                        var accessControlClient = connection.CreateConfiguredAccessControlClient();

                        var cards = user.Cards;

                        // A user without cards stops the loop at the first gateway. Since the card
                        // list is the same for every gateway, no gateway is touched and true is
                        // returned.
                        if (cards.Count == 0)
                        {
                            break;
                        }

                        // addUser receives the card, the open context, this gateway's id and its
                        // client. Its result is ignored, so a failed card registration does not
                        // stop the authorization steps.
                        foreach (var card in cards)
                        {
                            var userResponse = await addUser(card, user, dsr.Id, db, accessControlClient, card.Id);
                        }
                        // AddUserToAuthorization opens its own context and walks every gateway in
                        // the user's partitions itself. With two gateways, this loop runs once per
                        // gateway, so each gateway receives each group's authorization calls
                        // twice.
                        foreach (var apg in user.AccessPrivillegeGroups)
                        {
                            try
                            {
                                // The user's IsSupervisor flag is passed on, so each call adds or
                                // removes supervisor access to match it. A failure inside returns
                                // false rather than throwing, and that result is discarded.
                                var response = await AddUserToAuthorization(tenantId, user, apg.AccessPrivilegeGroupId, user.IsSupervisor);
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex.Message, ex);
                            }
                        }
                        // Both calls take only the tenant and user and run once per gateway; their
                        // results are discarded, so they never change this method's return value.
                        var responseExtended = await AddUserAsExtended(tenantId, user);
                        var responseDSRUser = await EnableDisableDSRUser(tenantId, user);
                    }
                    // The return sits inside the using block, so the context is disposed as the
                    // method exits.
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from opening the database or loading the gateways, and any exception
                // escaping the per-gateway steps, give false.
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                return false;
            }
        }
    }
}

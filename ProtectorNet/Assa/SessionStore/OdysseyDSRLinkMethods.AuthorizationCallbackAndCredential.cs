/*
 * Keeps the door-lock servers (DSRs) in step with a tenant's database through a WCF client. Every
 * method first opens the tenant's database through _databaseLocator and reaches a DSR through
 * GetDSRConnection with the tenant id and the DSR address. Authorization links in OdysseyDSRLink
 * tie an access group (SourceId) and a DSR (PanelId) to an authorization id on the DSR
 * (DSRDestId). The delete and add paths both look these links up by SourceType.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.TaskManager;
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

namespace ProtectorNet.Assa.SessionStore
{
    public partial class OdysseyDSRLinkMethods: IOdysseyDSRLink
    {
        /// <summary>
        /// Removes every DSR authorization linked to access group apgId on DSR dsrId and deletes
        /// the matching link rows. It returns true when the group is missing or soft-deleted,
        /// because the removal block is skipped, and false on any exception, which is not logged.
        /// </summary>
        public async Task<bool> DeleteDSRAuthorization(Guid tenantId, int apgId, int dsrId)
        {
            try
            {
                
                AssaDSR dsr;
                using (var db = await _databaseLocator.LocateDatabase(tenantId)) 
                {                 
                     // A null result here is not an error; it only skips the removal block below.
                     var ag = await db.AccessPrivilegeGroups.FilterSoftDeleted().Where(e => e.Id == apgId).FirstOrDefaultAsync();
                     var x = await db.AssaDSR.FilterSoftDeleted().Where(e => e.Id == dsrId).FirstOrDefaultAsync();
                     dsr = x;

                     // The client is built before the group check, so an unreachable or missing
                     // DSR fails the whole call even when there is nothing to remove.
                     var clientWS = GetDSRConnection(tenantId, dsr.DSRAddress);
                     var accessControlInterface = clientWS.CreateConfiguredAccessControlClient();
                     if (ag != null)
                    {
                        var odysseyDSRLink = await db.OdysseyDSRLink.Where(e => ((int)e.SourceType==(int)DSRSourceType.APG) && e.SourceId == apgId && e.PanelId == dsr.Id).ToListAsync();
                        if (odysseyDSRLink != null)
                        {
                            // Each link is removed on the DSR before its row is deleted. If the
                            // remote call throws, that row and all later ones stay in the
                            // database, and the catch returns false.
                            foreach (var lnk in odysseyDSRLink)
                            {
                                //delete the authorization
                                await accessControlInterface.removeAuthorizationAsync(lnk.DSRDestId, new DsrUUID() { requestId = Guid.Empty.ToString() });
                                await db.OdysseyDSRLink.Where(e => e.Id == lnk.Id).ExecuteDeleteAsync();
                            }
                        }

                        // Source type 15 links for the same group and DSR are removed in the same
                        // way as the type 3 links above.
                        var dsrSuperAuthorization = await db.OdysseyDSRLink.Where(e => (int)e.SourceType==(int)DSRSourceType.SupervisorUserAPG && e.SourceId == apgId && e.PanelId == dsrId).ToListAsync();
                        if (dsrSuperAuthorization != null)
                        {
                            foreach (var lnk in dsrSuperAuthorization)
                            {
                                //delete the authorization
                                await accessControlInterface.removeAuthorizationAsync(lnk.DSRDestId, new DsrUUID() { requestId = Guid.Empty.ToString() });
                                await db.OdysseyDSRLink.Where(e => e.Id == lnk.Id).ExecuteDeleteAsync();
                            }
                        }

                        
                    }                    

                    return true;
                }

            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Replaces whatever callback endpoints the DSR at dsrAddress already has with one pointing
        /// back at this server. It never throws: every failure is logged and the method completes
        /// normally.
        /// </summary>
        public async Task RegisterDSRForCallback(Guid tenantId, string dsrAddress, int dsrPort, string odysseyServerAddress, int odysseyPort)
        {
            using var db = await _databaseLocator.LocateDatabase(tenantId);

            var connection = GetDSRConnection(tenantId, dsrAddress);
            var mgmtClient = connection.CreateConfiguredManagementInterfaceClient();

            var callbackUrl = $"https://{odysseyServerAddress}:{odysseyPort}/api/dsr/callback";

            #region First time registration with DSR
            try
            {
                // Every endpoint currently listed on the DSR is unregistered, so after a
                // successful run this server's URL is the only callback left. A DSR with none
                // answers no element, which reads as null.
                var accessPoints = ((await mgmtClient.listCallbackEndpointsAsync()).accessPoints ?? Array.Empty<Locksets.SolriRex.Services.DsrManagement.CallbackEndpoint>()).Select(x => x.url);
                foreach( var ap in accessPoints)
                {
                    // Each unregister has its own try, so one endpoint that fails to unregister is
                    // logged and the loop moves on to the next one instead of skipping
                    // registration.
                    try
                    {
                        var resUnRegister = await mgmtClient.unRegisterCallbackAsync(ap);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex.Message, ex);
                    }
                }

                // Registration runs only once the listing has succeeded. If
                // listCallbackEndpointsAsync throws, nothing is registered and control jumps to
                // the catches below.
                var response = await mgmtClient.registerCallbackAsync(callbackUrl);
            }
            catch (ActionNotSupportedException ex)
            {
                // The catch blocks all log and swallow. The specific WCF exceptions must come
                // before CommunicationException and Exception, because C# rejects a catch for a
                // derived type placed after its base.
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
            }
            catch (ChannelTerminatedException ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
            }
            catch (CommunicationObjectAbortedException ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
            }
            catch (CommunicationObjectFaultedException ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
            }
            catch (EndpointNotFoundException ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
            }
            catch (InvalidMessageContractException ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", "Unhandled Exception", ex);
            }
            catch (MessageHeaderException ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", "Unhandled Exception", ex);
            }
            catch (QuotaExceededException ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
            }
            catch (ServiceActivationException ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
            }
            #endregion
        }

        /// <summary>
        /// Pushes a card and its holder's group rights to every DSR in the holder's partitions. It
        /// returns true after all DSRs are done, or false after logging the first exception. DSRs
        /// already updated before that exception keep their changes.
        /// </summary>
        public async Task<bool> AddCredentialToDSR(Guid tenantId, Card card, int cardId)
        {
            try
            {
                using var db = await _databaseLocator.LocateDatabase(tenantId);
                // The holder's partition ids are read from the passed-in card.User, so that user
                // and its Partitions must already be loaded.
                var partitions = card.User.Partitions.Select(e => e.PartitionId).ToList();
                var assaDsrs = await db.AssaDSR.FilterSoftDeleted().ToListAsync();

                // The join keeps each DSR whose PartitionId matches one of the holder's
                // partitions. For example, with partitions [2] and DSRs in partitions 1 and 2,
                // only the partition 2 DSR is updated.
                var dsrs = assaDsrs
                    .Join(partitions,
                          dsr => dsr.PartitionId,
                          partition => partition,
                          (dsr, partition) => new { dsr, partition })
                    .Where(e => e.dsr.PartitionId == e.partition)
                    .Select(e => e.dsr);

                foreach (var dsr in dsrs)
                {

                    var connection = GetDSRConnection(tenantId, dsr.DSRAddress);
                    var accessControlClient = connection.CreateConfiguredAccessControlClient();
                    // The user is reloaded with its access-group memberships, once for each DSR,
                    // to learn its groups and supervisor flag.
                    var user = await db.Users.FilterSoftDeleted().Include(e => e.AccessPrivillegeGroups).Where(e => e.Id == card.User.Id).FirstOrDefaultAsync();

                    var assignedAPGs = user.AccessPrivillegeGroups.Select(e => e.AccessPrivilegeGroupId);

                    // Source types 3, 15 and 17 each give a separate list of DSR authorization ids
                    // for this DSR. All three are limited to the groups the user belongs to.
                    var authorizationIds = await db.OdysseyDSRLink
                        .Where(e => ((int)e.SourceType==(int)DSRSourceType.APG) && e.PanelId == dsr.Id && assignedAPGs.Contains(e.SourceId))
                        .Select(e => e.DSRDestId)
                        .ToListAsync();

                    var superAuthorizationIds = await db.OdysseyDSRLink
                        .Where(e => ((int)e.SourceType==(int)DSRSourceType.SupervisorUserAPG) && e.PanelId == dsr.Id && assignedAPGs.Contains(e.SourceId))
                        .Select(e => e.DSRDestId)
                        .ToListAsync();

                    var uapmAuthorizationIds = await db.OdysseyDSRLink
                        .Where(e => ((int)e.SourceType==(int)DSRSourceType.UAPMUserAPG) && e.PanelId == dsr.Id && assignedAPGs.Contains(e.SourceId))
                        .Select(e => e.DSRDestId)
                        .ToListAsync();

                    // All three authorization sets are fetched from the DSR before the user is
                    // added. Only one of them is used below.
                    var dsrAuthorizations = await accessControlClient.findAuthorizationsAsync(authorizationIds.ToArray());
                    var dsrSuperAuthorizations = await accessControlClient.findAuthorizationsAsync(superAuthorizationIds.ToArray());
                    var dsrUAPMAuthorizations = await accessControlClient.findAuthorizationsAsync(uapmAuthorizationIds.ToArray());

                    // addUser's return value is the id passed to every
                    // addUsersToAuthorizationAsync call below.
                    var userId = await addUser(card, card.User, dsr.Id, db, accessControlClient, cardId);
                    
                    // Exactly one branch runs. Supervisors get only the type 15 authorizations.
                    // Otherwise a card whose CredentialAction is
                    // ModifyUserAccessPrivilegeMembership gets only type 17, and any other card
                    // gets only type 3.
                    if(user.IsSupervisor == true)
                    {
                        foreach (var superAuth in dsrSuperAuthorizations.authorizations)
                        {
                            var superResp = await accessControlClient.addUsersToAuthorizationAsync(new string[] { userId }, superAuth.id, new DsrUUID() { requestId = Guid.Empty.ToString() });
                        }
                    }
                    else if (card.CredentialAction == CredentialAction.PASSAGEMODE) // if card modified then UAPM needs to be considered
                    {
                        foreach (var commAuth in dsrUAPMAuthorizations.authorizations)
                        {
                            var commResp = await accessControlClient.addUsersToAuthorizationAsync(new string[] { userId }, commAuth.id, new DsrUUID() { requestId = Guid.Empty.ToString() });
                        }
                    }
                    else
                    {
                        foreach (var authorization in dsrAuthorizations.authorizations)
                        {
                            var response = await accessControlClient.addUsersToAuthorizationAsync(new string[] { userId }, authorization.id, new DsrUUID() { requestId = Guid.Empty.ToString() });
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                return false;
            }


        }
    }
}

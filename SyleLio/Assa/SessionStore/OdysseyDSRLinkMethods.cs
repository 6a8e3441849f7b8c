/*
 * Pushes changes to a staff member's record out to the wireless lock gateways that serve the
 * member's partitions, and trims the local link rows that map the member to users on those
 * gateways. Each method opens the tenant database and keeps only the gateways, soft-deleted ones
 * filtered out, whose partition is one of the user's. For each gateway it opens an access-control
 * client and looks up the gateway users named by that user's link rows. ModifyUser rewrites
 * validity periods and reapplies supervisor, extended and enable settings. ModifyUserCredential
 * removes the gateway user holding the old card and then adds the new card, and
 * DeleteCredentialFromDSR removes the gateway user holding one credential. Any exception is logged
 * and turned into a false result.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Assa.Session.Abstract;
using System;
using ProtectorNet.Db;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using User = ProtectorNet.Db.User;

namespace ProtectorNet.Assa.SessionStore
{
    public partial class OdysseyDSRLinkMethods : IOdysseyDSRLink
    {

        public async Task<bool> ModifyUser(Guid tenantId, User dbUser, bool modifySupervisor, bool modifyHandicapOpener, bool disableUser)
        {
            try
            {
                // One database context per tenant, disposed when the using block ends, so all
                // queries and deletes below share it.
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {

                    // Reloads the user with partitions and cards. If no user with this id is found
                    // (soft-deleted rows are filtered out), user is null, the next line throws,
                    // and the outer catch returns false.
                    var user = await db.Users.FilterSoftDeleted().Where(e => e.Id == dbUser.Id).Include(e => e.Partitions)
                        .Include(e => e.Cards).FirstOrDefaultAsync();

                    List<int> partitions = user.Partitions.Select(e => e.PartitionId).ToList();
                    var assaDsrs = await db.AssaDSR.FilterSoftDeleted().ToListAsync();

                    // Keeps the gateways whose PartitionId is one of the user's partitions. For
                    // example, partitions [3, 7] and gateways in partitions 3, 5 and 7 leave the
                    // gateways in 3 and 7. A partition id listed twice would yield its gateway
                    // twice.
                    IEnumerable<AssaDSR> dsrs = assaDsrs.Join(partitions, dsr => dsr.PartitionId, partition => partition, (dsr, partition) => new { dsr, partition }).Where(e => e.dsr.PartitionId == e.partition).Select(e => e.dsr);


                    foreach (AssaDSR dsr in dsrs)
                    {

                        var connection = GetDSRConnection(tenantId, dsr.DSRAddress);

                        var accessControlClient = connection.CreateConfiguredAccessControlClient();


                        // Link rows for this user on this gateway. DSRDestId holds the
                        // gateway-side user id passed to findUsersAsync.
                        List<OdysseyDSRLink> dsrUserIds = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.User && e.SourceId == user.Id

                          && e.PanelId == dsr.Id).ToListAsync();



                        findUsersResponse users = await accessControlClient.findUsersAsync
                            (dsrUserIds.Select(e => e.DSRDestId).ToArray());

                        // An empty lookup on any gateway ends the whole gateway loop through
                        // break, so later gateways are not visited and the method still returns
                        // true.
                        if (users.users.Count() != 0)
                        {
                            foreach (var dsrUser in users.users)
                            {



                                // A fresh period for each gateway user. When StartedOn or
                                // ExpiresOn is null, that end is left unset.
                                DateTimePeriod daytimePeriod = new DateTimePeriod();

                                if (user.StartedOn != null)
                                {
                                    // The stored value is converted to the server's local time
                                    // before it is split into fields. For example, local
                                    // 14:05:09.250 gives hour 14, minute 5, second 9 and
                                    // millisecond 250.
                                    var startedOn = user.StartedOn.Value.ToLocalTime();

                                    LocalDate startDate = new LocalDate { year = startedOn.Year, month = startedOn.Month, dayOfMonth = startedOn.Day };

                                    LocalTime startTime = new LocalTime { hour = startedOn.Hour, minute = startedOn.Minute, second = startedOn.Second, millisecond = startedOn.Millisecond };

                                    daytimePeriod.start = new LocalDateTime { localDate = startDate, localTime = startTime };

                                }

                                if (user.ExpiresOn != null)
                                {
                                    var expiresOn = user.ExpiresOn.Value.ToLocalTime();

                                    LocalDate endDate = new LocalDate { year = expiresOn.Year, month = expiresOn.Month, dayOfMonth = expiresOn.Day };


                                    LocalTime endTime = new LocalTime { hour = expiresOn.Hour, minute = expiresOn.Minute, second = expiresOn.Second, millisecond = expiresOn.Millisecond };

                                    daytimePeriod.end = new LocalDateTime { localDate = endDate, localTime = endTime };

                                }


                                // Replaces the whole validity, so a bound the gateway had before
                                // is dropped when the matching local value is null.
                                dsrUser.validity = daytimePeriod;


                                await accessControlClient.modifyUserAsync(dsrUser, new DsrUUID { requestId = Guid.NewGuid().ToString() });
                            }


                            // These settings run inside the gateway loop, so they run once per
                            // gateway that returned users, not once per call. With two such
                            // gateways, each group is sent twice.
                            if (modifySupervisor)
                            {
                                // A separate query, because the earlier one did not include the
                                // access privilege groups.
                                var userAPG = await db.Users.FilterSoftDeleted().Where(e => e.Id == user.Id).Include(e => e.AccessPrivillegeGroups).FirstOrDefaultAsync();

                                foreach (var apg in userAPG.AccessPrivillegeGroups)
                                {
                                    // The user's current IsSupervisor flag is sent for every group
                                    // the user belongs to. The response is not checked.
                                    var response = await AddUserToAuthorization(tenantId, user, apg.AccessPrivilegeGroupId, user.IsSupervisor);

                                }



                            }

                            if (modifyHandicapOpener)
                            {
                                var responseExtended = await AddUserAsExtended(tenantId, user);
                            }

                            if (disableUser)
                            {
                                var disableUserResponse = EnableDisableDSRUser(tenantId, user);
                            }



                        }
                        else
                        {
                            break;
                        }





                    }



                    // Returns true even when no gateway matched or the loop stopped early.
                    return true;
                }
            }
            catch (System.Exception e)
            {
                // Logs the message followed by the full exception text. Gateway changes made
                // before the failure are not reverted here.
                _logger.LogError($"Error: {e.Message + "\r\n\r\n" + e.ToString()}", e);

                return false;
            }

        }

        /// <summary>
        /// Uses user.Partitions directly without reloading the user, so the caller must supply the
        /// user with its partitions loaded.
        /// </summary>
        public async Task<bool> ModifyUserCredential(Guid tenantId, User user, Card oldCard, Card newCard)
        {
            try
            {
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {

                    List<int> partitions = user.Partitions.Select(e => e.PartitionId).ToList();
                    var assaDsrs = await db.AssaDSR.FilterSoftDeleted().ToListAsync();

                    IEnumerable<AssaDSR> dsrs = assaDsrs.Join(partitions, dsr => dsr.PartitionId, partition => partition, (dsr, partition) => new { dsr, partition }).Where(e => e.dsr.PartitionId == e.partition).Select(e => e.dsr);



                    foreach (AssaDSR dsr in dsrs)
                    {

                        var connection = GetDSRConnection(tenantId, dsr.DSRAddress);

                        var accessControlClient = connection.CreateConfiguredAccessControlClient();


                        // Narrowed to links created for the old card, so only gateway users tied
                        // to that card are looked up.
                        List<OdysseyDSRLink> dsrUserIds = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.User && e.SourceId == user.Id

                          && e.PanelId == dsr.Id && e.CardId == oldCard.Id).ToListAsync();



                        findUsersResponse users = await accessControlClient.findUsersAsync
                            (dsrUserIds.Select(e => e.DSRDestId).ToArray());

                        // Builds the old card's value for matching: site code, number and type are
                        // passed through EncryptCredential, "01" is prepended, and the binary
                        // string is converted to hex. The result is compared with each
                        // credential's stringValue.
                        var credentialsToBeMatched = _credentialConverter.ConvertBinaryStringToHex("01" + _credentialConverter.EncryptCredential(oldCard.SiteCode, oldCard.CardNumber, oldCard.CardType));


                        foreach (var dsrUser in users.users)
                        {


                            // A gateway user whose credentials hold no equal value is left
                            // untouched.
                            var userTobeModified = dsrUser.credentials.Where(e => e.value.stringValue == credentialsToBeMatched).FirstOrDefault();
                            if (userTobeModified != null)
                            {
                                // The link row is found by the gateway user id rather than by
                                // card, and it is the row deleted below.
                                var userToBeDeleted = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.User && e.SourceId == user.Id

                                 && e.PanelId == dsr.Id && e.DSRDestId == dsrUser.id).FirstOrDefaultAsync();


                                 // The gateway user is removed before the local link is deleted.
                                 // If removal throws, the link stays and the outer catch returns
                                 // false.
                                 await accessControlClient.removeUserCascadingAsync(dsrUser.id, new DsrUUID { requestId = Guid.NewGuid().ToString() });


                                await db.OdysseyDSRLink.Where(e => e.Id == userToBeDeleted.Id).ExecuteDeleteAsync();

                            }

                        }

                    }

                    // Saves after every gateway has been cleared of the old card, so those
                    // deletions persist even if adding the new card fails.
                    await db.SaveChangesAsync();

                    // Runs only after the old card has been removed everywhere, and it is given
                    // the old card's id. Its result is not checked before true is returned.
                    var response = await AddCredentialToDSR(tenantId, newCard, oldCard.Id);

                    await db.SaveChangesAsync();


                    return true;
                }


            }
            catch (System.Exception e)
            {
                _logger.LogError($"Error: {e.Message + "\r\n\r\n" + e.ToString()}", e);

                return false;
            }



        }

        /// <summary>
        /// Partitions come from card.User, which must be loaded, while link rows are matched on
        /// dbUser.Id.
        /// </summary>
        public async Task<bool> DeleteCredentialFromDSR(Guid tenantId, Card card, User dbUser)
        {
            try
            {
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {

                    List<int> partitions = card.User.Partitions.Select(e => e.PartitionId).ToList();
                    var assaDsrs = await db.AssaDSR.FilterSoftDeleted().ToListAsync();

                    IEnumerable<AssaDSR> dsrs = assaDsrs.Join(partitions, dsr => dsr.PartitionId, partition => partition, (dsr, partition) => new { dsr, partition }).Where(e => e.dsr.PartitionId == e.partition).Select(e => e.dsr);



                    foreach (AssaDSR dsr in dsrs)
                    {



                        var connection = GetDSRConnection(tenantId, dsr.DSRAddress);

                        var accessControlClient = connection.CreateConfiguredAccessControlClient();


                        List<string> dsrDestIds = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.User && e.SourceId == dbUser.Id

                          && e.PanelId == dsr.Id && e.CardId == card.Id).Select(e => e.DSRDestId).ToListAsync();



                        findUsersResponse users = await accessControlClient.findUsersAsync
                            (dsrDestIds.ToArray());


                        string cardToBeMatched = "";

                        // CredentialType 0 is matched by the PIN as plain text. Any other type is
                        // encoded the same way as in ModifyUserCredential.
                        if (card.CredentialType != 0)
                        {
                            cardToBeMatched = _credentialConverter.ConvertBinaryStringToHex("01" + _credentialConverter.EncryptCredential(card.SiteCode, card.CardNumber, card.CardType));

                        }
                        else
                        {
                            cardToBeMatched = card.PinNumber.ToString();
                        }



                        foreach (var user in users.users)
                        {
                            var selectedUser = user.credentials.Where(e => e.value.stringValue == cardToBeMatched).FirstOrDefault();
                            if (selectedUser != null)
                            {
                                var odysseyDsrLinkToBeDeleted = await db.OdysseyDSRLink
                                  .Where(e => e.DSRDestId == user.id && e.SourceType == DSRSourceType.User && e.PanelId == dsr.Id  &&  e.CardId == card.Id).FirstOrDefaultAsync();
                                // A failed gateway removal is only logged, so the local link row
                                // is still deleted and the remaining gateways are still processed.
                                try
                                {

                                    var response = await accessControlClient.removeUserCascadingAsync(user.id, new DsrUUID { requestId = Guid.NewGuid().ToString() });
                                }
                                catch(System.Exception e)
                                {

                                    _logger.LogError($"Error: {e.Message + "\r\n\r\n" + e.ToString()}", e);

                                }
                                await db.OdysseyDSRLink.Where(e => e.Id == odysseyDsrLinkToBeDeleted.Id).ExecuteDeleteAsync();

                                // Stops after the first matching gateway user on this gateway.
                                // Other gateway users there that hold the same credential stay.
                                break;
                            }

                       


                        }


                    }


                    // One save after all gateways, so tracked changes from the whole loop are
                    // committed together.
                    await db.SaveChangesAsync();

                    return true;


                }
            }
            catch (System.Exception e)
            {
                _logger.LogError($"Error: {e.Message + "\r\n\r\n" + e.ToString()}", e);

                return false;
            }



        }

    }
}

/*
 * Pushes a tenant's user and card changes to the wireless-lock door servers (DSRs) and switches
 * single access points on or off, returning true on success and false after logging an exception.
 * Every user and card method follows the same path. It opens the tenant database through
 * _databaseLocator and takes the person's partition ids. It loads the DSR rows that pass
 * FilterSoftDeleted and keeps those in one of those partitions. For each remaining DSR it reads
 * the OdysseyDSRLink rows that map the local person to that server's user id, opens a client via
 * GetDSRConnection and calls the server. _logger is shared by all methods.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System.Linq;
using ProtectorNet.Db;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Locksets.SolriRex;

namespace ProtectorNet.Assa.SessionStore
{
    public partial class OdysseyDSRLinkMethods : IOdysseyDSRLink
    {
        /// <summary>
        /// Removes each linked remote user on every DSR in the user's partitions and deletes the
        /// matching link row. A failure on one link is logged and the loop moves to the next link,
        /// so the method still returns true. Only failures outside the inner try, such as locating
        /// the database, querying or connecting, return false.
        /// </summary>
        public async Task<bool> DeleteUserFromDSR(Guid tenantId, User user)
        {
            try
            {
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {
                    // Partition ids come from the passed user's Partitions collection, so it must
                    // already be loaded. An empty collection joins to no DSRs, and the method
                    // returns true without contacting any server.
                    var partitions = user.Partitions.Select(e => e.PartitionId).ToList();
                    // All DSR rows are loaded and joined in memory. For example, DSRs in
                    // partitions 1, 2 and 3 and a user in partition 2 leave only the partition-2
                    // DSRs. A partition id listed twice on the user yields each of its DSRs twice.
                    var assaDsrs = await db.AssaDSR.FilterSoftDeleted().ToListAsync();
                    var dsrs = assaDsrs.Join(partitions,
                        dsr => dsr.PartitionId,
                        partition => partition,
                        (dsr, partition) => new { dsr, partition }).Where(e => e.dsr.PartitionId == e.partition).Select(e => e.dsr);

                    foreach (var dsr in dsrs)
                    {
                        // Matching PanelId to dsr.Id keeps the remote ids sent to this server
                        // limited to those recorded for it.
                        var dsrUsers = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.User && e.SourceId == user.Id && e.PanelId == dsr.Id).ToListAsync();
                        var connection = GetDSRConnection(tenantId, dsr.DSRAddress);
                        var accessControlClient = connection.CreateConfiguredAccessControlClient();

                        foreach (var dsrUser in dsrUsers)
                        {
                            try
                            {
                                // The remote removal runs before the link row is deleted. If it
                                // throws, the row stays and a later call can try again.
                                var response = await accessControlClient.removeUserCascadingAsync(dsrUser.DSRDestId, new ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.DsrUUID()
                                {
                                    requestId = Guid.Empty.ToString()
                                });
                                // This line is reached only when the remote removal did not throw.
                                await db.OdysseyDSRLink.Where(e => e.Id == dsrUser.Id).ExecuteDeleteAsync();
                            }
                            catch (Exception ex)
                            {
                                // The logged text holds the exception message followed by the full
                                // exception with its stack trace.
                                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                            }
                        }
                    }
                    // Saves whatever the context still tracks once every DSR has been handled.
                    await db.SaveChangesAsync();
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                return false;
            }
        }


        /// <summary>
        /// Needs no database and works on the single DSR passed in: disabled true calls
        /// disableAccessPoint, false calls enableAccessPoint. The inner catch covers the remote
        /// call and the outer catch covers creating the connection and client. Both log the
        /// exception and return false.
        /// </summary>
        public async Task<bool> ToggleAccessPoint(Guid tenantId, AssaDSR dsr, string accessPointId, bool disabled)
        {
            try
            {
                var connection = GetDSRConnection(tenantId, dsr.DSRAddress);
                var mgmtClient = connection.CreateConfiguredManagementInterfaceClient();

                try
                {
                    // The response is not read, so true means only that the call did not throw.
                    if (disabled)
                    {
                        var response = await mgmtClient.disableAccessPointAsync(accessPointId);
                    }
                    else
                    {
                        var response = await mgmtClient.enableAccessPointAsync(accessPointId);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                    return false;
                }

                return true;
            }
            catch(Exception ex)
            {
                _logger.LogError($"Error: {ex.Message + "\r\n\r\n" + ex.ToString()}", ex);
                return false;
            }
        }

        /// <summary>
        /// Sets or clears the extended flag on every remote record linked to the user, based on the
        /// HandicapOpener value of the passed object. The database is used only to find the DSRs
        /// and links; nothing is written back to it.
        /// </summary>
        public async Task<bool> AddUserAsExtended(Guid tenantId, User user)
        {
            try
            {
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {
                    var partitions = user.Partitions.Select(e => e.PartitionId).ToList();
                    var assaDsrs = await db.AssaDSR.FilterSoftDeleted().ToListAsync();
                    var dsrs = assaDsrs.Join(partitions,
                        dsr => dsr.PartitionId,
                        partition => partition,
                        (dsr, partition) => new { dsr, partition }).Where(e => e.dsr.PartitionId == e.partition).Select(e => e.dsr);

                    foreach (var dsr in dsrs)
                    {
                        var dsrUsers = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.User && e.SourceId == user.Id && e.PanelId == dsr.Id).ToListAsync();
                        var connection = GetDSRConnection(tenantId, dsr.DSRAddress);
                        var accessControlClient = connection.CreateConfiguredAccessControlClient();

                        // Fetches the current remote records by their DSR ids, so the modify call
                        // below sends each record back with only its flags changed.
                        var users = await accessControlClient.findUsersAsync(dsrUsers.Select(e => e.DSRDestId).ToArray());

                        if (users.users.Count() == 0)
                        {
                            continue;
                        }
                        else
                        {
                            foreach(var dsrUser in users.users)
                            {
                                if (user.HandicapOpener)
                                {
                                    // Only the extended flag is changed; any other flag on the
                                    // record is kept, and an empty result is sent as null.
                                    dsrUser.userFlags = ApplyUserFlag(dsrUser.userFlags, ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.UserFlag.USER_EXTENDED, true);
                                }
                                else
                                {
                                    dsrUser.userFlags = ApplyUserFlag(dsrUser.userFlags, ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.UserFlag.USER_EXTENDED, false);
                                }

                                // There is no per-user try here. A throw ends the whole method
                                // with false, and changes already sent to earlier DSRs or users
                                // stay in place.
                                var response = await accessControlClient.modifyUserAsync(
                                    dsrUser,
                                    new ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.DsrUUID()
                                    {
                                        requestId = Guid.Empty.ToString()
                                    });
                            }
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


        private static ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.UserFlag[] ApplyUserFlag(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.UserFlag[] flags, ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.UserFlag flag, bool set)
        {
            var result = (flags ?? new ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.UserFlag[0]).Where(f => f != flag).ToList();
            if (set)
            {
                result.Add(flag);
            }
            return result.Count == 0 ? null : result.ToArray();
        }

        /// <summary>
        /// Works like AddUserAsExtended but sets or clears USER_DISABLED from the user's Disabled
        /// value. It has the same rule: only that flag changes and other flags are kept.
        /// </summary>
        public async Task<bool> EnableDisableDSRUser(Guid tenantId, User user)
        {
            try
            {
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {
                    var partitions = user.Partitions.Select(e => e.PartitionId).ToList();
                    var assaDsrs = await db.AssaDSR.FilterSoftDeleted().ToListAsync();
                    var dsrs = assaDsrs.Join(partitions,
                        dsr => dsr.PartitionId,
                        partition => partition,
                        (dsr, partition) => new { dsr, partition }).Where(e => e.dsr.PartitionId == e.partition).Select(e => e.dsr);

                    foreach (var dsr in dsrs)
                    {
                        var dsrUsers = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.User && e.SourceId == user.Id && e.PanelId == dsr.Id).ToListAsync();
                        var connection = GetDSRConnection(tenantId, dsr.DSRAddress);
                        var accessControlClient = connection.CreateConfiguredAccessControlClient();

                        var users = await accessControlClient.findUsersAsync(dsrUsers.Select(e => e.DSRDestId).ToArray());

                        if (users.users.Count() == 0)
                        {
                            continue;
                        }
                        else
                        {
                            foreach (var dsrUser in users.users)
                            {
                                // Disabled true adds USER_DISABLED; false removes it. Other
                                // flags on the record are kept.
                                if (user.Disabled)
                                {
                                    dsrUser.userFlags = ApplyUserFlag(dsrUser.userFlags, ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.UserFlag.USER_DISABLED, true);
                                }
                                else
                                {
                                    dsrUser.userFlags = ApplyUserFlag(dsrUser.userFlags, ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.UserFlag.USER_DISABLED, false);
                                }

                                var response = await accessControlClient.modifyUserAsync(
                                    dsrUser,
                                    new ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.DsrUUID()
                                    {
                                        requestId = Guid.Empty.ToString()
                                    });
                            }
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

        /// <summary>
        /// Applies the card's Disabled state to the remote users linked to that card. Partitions
        /// come from card.User, so the card's User and that user's Partitions must be loaded. If
        /// either is null, the exception is caught, logged, and the method returns false.
        /// </summary>
        public async Task<bool> EnableDisableDSRUserCredential(Guid tenantId, Card card)
        {
            try
            {
                using (var db = await _databaseLocator.LocateDatabase(tenantId))
                {
                    var partitions = card.User.Partitions.Select(e => e.PartitionId).ToList();
                    var assaDsrs = await db.AssaDSR.FilterSoftDeleted().ToListAsync();
                    var dsrs = assaDsrs.Join(partitions,
                        dsr => dsr.PartitionId,
                        partition => partition,
                        (dsr, partition) => new { dsr, partition }).Where(e => e.dsr.PartitionId == e.partition).Select(e => e.dsr);

                    foreach (var dsr in dsrs)
                    {
                        // Adding CardId narrows the links to the remote users made for this card,
                        // so the person's other cards on the same DSR are not touched.
                        var dsrUsers = await db.OdysseyDSRLink.Where(e => e.SourceType == DSRSourceType.User && e.CardId == card.Id && e.SourceId == card.UserId && e.PanelId == dsr.Id).ToListAsync();
                        var connection = GetDSRConnection(tenantId, dsr.DSRAddress);
                        var accessControlClient = connection.CreateConfiguredAccessControlClient();

                        var users = await accessControlClient.findUsersAsync(dsrUsers.Select(e => e.DSRDestId).ToArray());

                        if (users.users.Count() == 0)
                        {
                            continue;
                        }
                        else
                        {
                            foreach (var dsrUser in users.users)
                            {
                                // This uses the card's own Disabled value, not the owner's.
                                // USER_DISABLED replaces every other flag on the record.
                                if (card.Disabled)
                                {
                                    dsrUser.userFlags = new ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.UserFlag[] { ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.UserFlag.USER_DISABLED };
                                }
                                else
                                {
                                    dsrUser.userFlags = null;
                                }

                                // Each matched record is sent back whole with only its flags
                                // changed. A failure here ends the method with false.
                                var response = await accessControlClient.modifyUserAsync(
                                    dsrUser,
                                    new ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.DsrUUID()
                                    {
                                        requestId = Guid.Empty.ToString()
                                    });
                            }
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

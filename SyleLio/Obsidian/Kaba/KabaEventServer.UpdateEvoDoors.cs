/*
 * Brings one tenant's EvoSaffire locksets in line with the access-control data. It gathers the
 * permitted doors with their timezone groups, users and eligible cards, adds active masters to
 * every door in their partitions, then creates missing lock credentials, assigns permissions and
 * removes stale ones. The query results feed DeviceAssignments objects (Results), a card
 * dictionary, the existing reader assignments and a schedule map, all of which go to
 * AssignKabaPermissions and RemoveKabaPermissions. Errors are collected as strings and rewritten
 * into readable messages. The finally block disposes the context and, under a lock on the tenant's
 * _evoUpdating entry, either clears the updating flag or starts the next queued run.
 */
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Kaba;
using ProtectorNet.Kaba.DTO;
using ProtectorNet.Kaba.DTO.Permissions;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian.Features;
using ProtectorNet.Security;
using ProtectorNet.Utilities;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.RealTime;
using ProtectorNet.StatusManager.Abstract;
namespace ProtectorNet.Obsidian.Kaba;

public partial class KabaEventServer : IKabaEventServer, IObsidianFeature
{
    public async Task<List<string>> UpdateKabaEvoDoors(Guid tenantId, IAdminSession session, int? id = null)
    {
        MainDatabaseContext? dbContext = null;
        try
        {
            // The context is created for this call and disposed in the finally block, so every
            // query below must complete before the method returns.
            dbContext = await _databaseLocator.LocateDatabase(tenantId);
            if (dbContext is null) throw new Exception(Validation.DbNotFound);

            // The license state is read once here. When it has expired, credential creation and
            // assignment are skipped later, but permission removal still runs.
            bool licenseExpired = await IsLicenseExpired(tenantId, dbContext);
            await NotifyStatus(tenantId, ByteTables.TableUpdateProcess_GatheringDataStarted);
            // These are the partitions the session may manage hardware in, and only these receive
            // master permissions further down.
            var cachedPartitionIds = await dbContext.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.Update_Panel)
                .Select(p => p.Id)
                .ToListAsync();
            // These are the devices the user intends to modify
            IQueryable<DoorBase> requestedEvoDevices = dbContext.EvoSaffireLocksets
                .FilterSoftDeleted()
                .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Update_Panel);

            // With an id, only that one lockset is processed; without it, every permitted lockset
            // is.
            if (id.HasValue) requestedEvoDevices = requestedEvoDevices.Where(x => x.Id == id);

            // These are the given devices and permissions for each one
            // We will push any changes to the server for processing
            IQueryable<DeviceAssignments> requestedEvoDeviceDetails =
                requestedEvoDevices
                .Include(e => e.InsideReader)
                .ThenInclude(r => r.AssignedToGroups).ThenInclude(a => a.AccessPrivilegeGroup).ThenInclude(a => a.Users).ThenInclude(u => u.User).ThenInclude(u => u.Cards)
                .Select(e => e as EvoSaffireLockset)
                .Select(r => new DeviceAssignments
                {
                    Id = r.Id,
                    KabaEvoDeviceId = r.KabaEvoDeviceId,
                    PartitionId = r.ParentPanel.PartitionId,
                    Timezone = r.ParentPanel.Site.TimeZone,
                    Name = r.Name,
                    Permissions = r.InsideReader.AssignedToGroups
                        .Select(a => new PermissionTimezone
                        {
                            UserTimeZoneId = a.UserTimeZoneId,
                            Users = a.AccessPrivilegeGroup.Users
                            .Where(u => !u.User.IsMaster && u.User.DeletedOn == null && !u.User.Disabled && (u.User.ExpiresOn == null || u.User.ExpiresOn > DateTime.UtcNow))
                            .Select(u => new UserPermission
                            {
                                UserId = u.User.Id,
                                FirstName = u.User.FirstName,
                                LastName = u.User.LastName,
                                PrivacyOverride = u.User.PrivacyOverride,
                                Credentials = u.User.Cards.Where(c => c.DeletedOn == null && !c.Disabled && (c.PinOnly || c.CredentialType == CredentialType.KabaCredential || c.CredentialType == CredentialType.KabaMobileCredential || c.CardType == CardType.CredentialID_Mobile)).Select(c => c.Id),
                            }).Where(u => u.Credentials.Any())
                        }).Where(p => p.Users.Any()).ToList()
                });

            List<DeviceAssignments> Results = await requestedEvoDeviceDetails.AsNoTracking().ToListAsync();
            // Within each device, a user keeps only the first timezone group they appear in. For
            // example, user 7 in the groups for timezones 3 and 5 stays only in whichever group
            // comes first. A group emptied this way stays in the list.
            foreach (DeviceAssignments t in Results)
            {
                var assignedUsers = new HashSet<int>();

                foreach (var p in t.Permissions)
                {
                    // HashSet.Add returns false for a user already seen on this device, which
                    // filters them out. ToList forces evaluation now, because a lazy Where would
                    // add to the set again on every later enumeration.
                    p.Users = p.Users
                        .Where(user => assignedUsers.Add(user.UserId))
                        .ToList();
                }
            }
            // These are the existing reader assignments, limited by a join to the requested
            // devices. It stays a query and only runs when grouped below.
            var inUseEvoRedaers = dbContext.EvoSaffireReaderAssignments
              .Join(requestedEvoDeviceDetails, readerAssignment => readerAssignment.KabaDeviceId, assignment => assignment.KabaEvoDeviceId, (readerAssignment, assignment) => readerAssignment);

            // The dictionary is keyed by Kaba device id. A device with no stored assignment has no
            // key at all, not an empty list.
            Dictionary<string, List<EvoSaffireReaderAssignment>> cachedReaderPermissions = await inUseEvoRedaers
            .GroupBy(r => r.KabaDeviceId) // Group by key
            .ToDictionaryAsync(r => r.Key, r => r.ToList()); // Convert to dictionary

            this._logger.LogInformation("EvoSaffire: Found {deviceCount} devices with {permissionCount} permissions already assigned.", cachedReaderPermissions.Count, cachedReaderPermissions.Sum(d => d.Value.Count));

            // Active masters are fetched without any partition or device filter. The query is also
            // reused to build the card id query below.
            var allMastersQuery = dbContext.Users
                .FilterSoftDeleted()
                .Include(u => u.Partitions)
                .Include(u => u.Cards)
                .Where(u => u.IsMaster && !u.Disabled && (u.ExpiresOn == null || u.ExpiresOn > DateTime.UtcNow))
                .Select(u => new UserPermission
                {
                    UserId = u.Id,
                    FirstName = u.FirstName,
                    LastName = u.LastName,
                    PartitionIds = u.Partitions.Select(p => p.PartitionId).ToArray(),
                    Credentials = u.Cards.Where(c => c.DeletedOn == null && !c.Disabled && (c.PinOnly || c.CredentialType == CredentialType.KabaCredential || c.CredentialType == CredentialType.KabaMobileCredential || c.CardType == CardType.CredentialID_Mobile)).Select(c => c.Id),
                });

            var allMasters = await allMastersQuery.AsNoTracking().ToListAsync();

            // Credentials or rather cards are applied to specific partitions
            // We need to cache card ids in to a buffer that we'll use later 
            var cardIds = requestedEvoDeviceDetails.SelectMany(t => t.Permissions.SelectMany(p => p.Users.SelectMany(u => u.Credentials)))
              .Concat(allMastersQuery.SelectMany(u => u.Credentials))
              .Distinct()
              ;

            // Cards are keyed by card id, with User loaded so error messages can show the holder's
            // name.
            var cachedCards = await dbContext.Cards
                .FilterSoftDeleted()
                .Include(c => c.User)
                .Join(cardIds, card => card.Id, id => id, (card, id) => card).ToDictionaryAsync(c => c.Id);

            // This is taken before the master groups are added, so timezone 0 never reaches the
            // lookup below.
            List<int> assignedTimezones = Results.SelectMany(t => t.Permissions).Select(p => p.UserTimeZoneId).Distinct().ToList();

            List<UserTimeZone> usertimezones = await dbContext.UserTimeZones
                .FilterSoftDeleted()
                .Include(t => t.TimeSpans)
                .AsNoTracking()
                .Where(t => assignedTimezones.Contains(t.Id))
                .ToListAsync();

            var schedule = new Dictionary<int, List<KabaSchedule>?>();

            foreach (var t in usertimezones)
            {
                SetSchedule(t, schedule);
            }
            // The entry is added after the loop, so key 0 exists even when there are no masters.
            schedule.Add(0, null); // zero index schedule is reserved for masters

            // install zoneless masters on all readers that target this partition
            if (allMasters.Count > 0)
            {
                foreach (int partitionId in cachedPartitionIds)
                {
                    // A device whose partition is not in cachedPartitionIds gets no master group.
                    var assignedReaderInPartition = Results
                        .Where(t => t.PartitionId == partitionId).ToList();

                    // The same list instance is shared by every reader in the partition.
                    var mastersPerPartition = allMasters.Where(m => m.PartitionIds.Contains(partitionId)).ToList();

                    // we are using cardIds as a way to determine if the permission should exist or no.
                    // if the master has a valid card, it is their credential.
                    // looping over all assigned readers to add the master permissions
                    assignedReaderInPartition.ForEach(reader => reader.Permissions.Add(new PermissionTimezone
                    {
                        UserTimeZoneId = 0,
                        Users = mastersPerPartition,
                    }));
                }
            }

            // This counts timezone groups, including the master group, not individual users.
            int totalPermissionsCount = Results.Sum(d => d.Permissions.Count());

            this._logger.LogInformation("EvoSaffire: Found {deviceCount} devices with {permissionCount} permissions in current configuration.", Results.Count, totalPermissionsCount);

            // Update status
            await NotifyStatus(tenantId, ByteTables.TableUpdateProcess_GatheringTableComplete);
            List<string> errorMessages = new List<string>();

            if (licenseExpired)
            {
                _logger.LogInformation("EvoSaffire: License expired, skipping credential creation and permission assignment.");
            }
            else
            {
                // Create any credentials that don't exist yet
                var keyCredentialsToCreate = cachedCards.Where(c => c.Value.KabaCredentialId == null);
                var newCredentialCount = keyCredentialsToCreate.Count();
                // The index starts at 1 so the status reads like 1 of 4.
                var credentialCreateIndex = 1;

                _logger.LogInformation("EvoSaffire: Creating {newCredentialCount} new credentials.", newCredentialCount);

                foreach (KeyValuePair<int, Card> keyCredentialToCreate in keyCredentialsToCreate)
                {
                    await NotifyStatus(tenantId, String.Format(ByteTables.UpdateProcess_Credentials, credentialCreateIndex, newCredentialCount));
                    credentialCreateIndex++;
                    using IDbContextTransaction tr = await dbContext.Database.BeginTransactionAsync();
                    // Each card gets its own transaction. When the call fails, the using
                    // declaration disposes the transaction at the end of the iteration without
                    // committing it, and the loop moves on to the next card.
                    var result = await _kabaHandler.HandleKabaCredential(keyCredentialToCreate.Value, tenantId, keyCredentialToCreate.Value.User);
                    if (result.ResponseObject is null)
                    {
                        errorMessages.Add(result.ErrorMessage!);
                    }
                    else
                    {
                        // Storing the returned id keeps the card out of this creation set on the
                        // next run and lets the error parser below match it.
                        keyCredentialToCreate.Value.KabaCredentialId = result.ResponseObject;
                        await dbContext.SaveChangesAsync();
                        await tr.CommitAsync();
                    }
                }

                // At this point errorMessages holds only credential failures, so its count is the
                // failed total. For example, 5 to create with 2 errors logs 3 created and 2
                // failed.
                this._logger.LogInformation("EvoSaffire: Created {successCredentialCount} credentials and failed {failedCredentialCount} credentials.", newCredentialCount - errorMessages.Count, errorMessages.Count);

                // Masters and the schedule map, including the null entry at key 0, are passed
                // alongside the device results.
                var permissionResult = await AssignKabaPermissions(tenantId, dbContext, Results, cachedReaderPermissions, cachedCards, allMasters, schedule);

                errorMessages.AddRange(permissionResult);
            }

            // This runs even when the license has expired, so stale permissions are still removed.
            var removeErrors = await RemoveKabaPermissions(tenantId, dbContext, Results, cachedReaderPermissions, cachedCards);
            errorMessages.AddRange(removeErrors);

            if (errorMessages.Count > 0) this._logger.LogError(Validation.UpdatingEvoLocksError + ": " + JsonConvert.SerializeObject(errorMessages));

            var errorMessageOutput = new List<string>();
            foreach (var error in errorMessages)
            {
                // Errors shaped as credentialId:::deviceId:::name become a sentence with the card
                // holder's name, the PIN, the device name and the error name. For example,
                // "K1:::D9:::Timeout" is rewritten when K1 is a card's KabaCredentialId and D9 is
                // a device in Results. Any other shape, or an id that isn't found, is passed
                // through raw.
                var errorComponents = error.Split(":::");
                if (errorComponents.Count() != 3)
                {
                    errorMessageOutput.Add(error);
                    continue;
                }
                var errorName = errorComponents[2];
                var device = Results.Find(r => r.KabaEvoDeviceId == errorComponents[1]);
                var card = cachedCards.Values.FirstOrDefault(c => c.KabaCredentialId == errorComponents[0]);
                if (device is null || card is null)
                {
                    errorMessageOutput.Add(error);
                    continue;
                }
                errorMessageOutput.Add(String.Format(ByteTables.UpdateProcess_ErrorWithDescription, $"{card.User.FirstName} {card.User.LastName}", card.PinNumber, device.Name, errorName));
            }

            return errorMessageOutput;
        }
        catch (Exception e)
        {
            // Any failure returns only the exception message, and the finally block still runs.
            this._logger.LogError(e, "EvoSaffire: Lockset update failed.");
            return new List<string> { e.Message };
        }
        finally
        {
            // The context is disposed before any follow-up run starts, so the two never share it.
            if (dbContext is not null)
                await dbContext.DisposeAsync();
            var cachedObject = _evoUpdating[tenantId];
            IAdminSession? followupSession;
            // PendingSession is read and cleared together under the lock, so a queued session is
            // taken exactly once. Updating stays true when there is one, handing the tenant's
            // update straight to the follow-up run.
            lock (cachedObject)
            {
                followupSession = cachedObject.PendingSession;
                cachedObject.PendingSession = null;
                cachedObject.Updating = followupSession != null;
            }

            if (followupSession is not null)
            {
                // The follow-up is started without being awaited, so this call returns its own
                // errors while the next run continues.
                _ = RunFollowUpEvoUpdate(tenantId, followupSession);
            }
        }
    }
}

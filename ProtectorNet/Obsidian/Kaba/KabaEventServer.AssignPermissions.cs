/*
 * Works out which card permissions each Kaba lock still needs, sends additions and withdrawals to
 * the Kaba server in batches, and records the outcome as EvoSaffireReaderAssignment rows.
 * AssignKabaPermissions walks each device's access levels and compares every Kaba-enabled card
 * against the stored assignment for that lock and credential, so unchanged permissions are
 * skipped. SyncRemovedPermssions handles withdrawals for one device. Both hand a per-batch
 * callback to BulkRequest. Each callback opens its own transaction, sends the batch, drops items
 * that failed, marks the rest as sent, commits, and then reports the committed rows to
 * _permissionTracker.OnSavedAsync.
 */
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Kaba;
using ProtectorNet.Kaba.DTO.Events;
using ProtectorNet.Kaba.DTO.Permissions;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.Obsidian.Features;
using ProtectorNet.RealTime;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Utilities;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Obsidian.Kaba
{
    public partial class KabaEventServer : IKabaEventServer, IObsidianFeature
    {
        /// <summary>
        /// Returns the error strings gathered from all batches, and an empty list when everything
        /// was accepted. storedAssignments is keyed by Kaba device id, credentials by card id, and
        /// existingSchedules by user time zone id.
        /// </summary>
        public async Task<List<string>> AssignKabaPermissions(Guid tenantId, MainDatabaseContext db, List<DeviceAssignments> assignments, Dictionary<string, List<EvoSaffireReaderAssignment>> storedAssignments, Dictionary<int, Card> credentials, List<UserPermission> masterUsers, Dictionary<int, List<KabaSchedule>> existingSchedules)
        {
            var credentialItems = new List<KabaBulkCredentialItem>();
            // Each outgoing item is mapped to the stored assignment it supersedes, whether that is
            // a previous Add or any other non-Remove request.
            var storedByItem = new Dictionary<KabaBulkCredentialItem, EvoSaffireReaderAssignment>();
            // An outgoing item that re-adds a credential whose last stored request was a Remove is
            // mapped to that stored row's Id.
            var replacedByItem = new Dictionary<KabaBulkCredentialItem, int>();

            foreach (var assignig in assignments)
            {
                var kabaDeviceId = assignig.KabaEvoDeviceId;
                var timezone = assignig.Timezone;
                // Stored rows are grouped by credential and only the first row per credential is
                // kept. If a device holds two rows for credential "A", just the first one is
                // compared against below.
                var storedAssignmentsForDevice = storedAssignments.ContainsKey(kabaDeviceId) ? storedAssignments[kabaDeviceId].GroupBy(r => r.CredentialId).ToDictionary(r => r.FirstOrDefault().CredentialId, r => r.FirstOrDefault()) : new Dictionary<string, EvoSaffireReaderAssignment>();

                foreach (var accessLevel in assignig.Permissions)
                {
                    // Will be empty list in "always"
                    var users = accessLevel.Users.SelectMany(u => u.Credentials);

                    foreach (var cardId in users)
                    {

                        // card is left null when the id is absent, so the check on the next line
                        // skips both unknown cards and cards without a Kaba credential id.
                        credentials.TryGetValue(cardId, out var card);
                        if (card?.KabaCredentialId is null)
                        {
                            continue; // this is not yet a kaba card.
                        }

                        // we have a schedule entry to sync
                        existingSchedules.TryGetValue(accessLevel.UserTimeZoneId, out var existingSchedulesForUser);

                        // if this was sent to panel with an empty schedule
                        // but the user tz has schedules then this could be a new 
                        // schedule items that was added before this permission was rebuilt
                        //
                        // we should skip this permission as the Access Level rule change
                        // will trigger the rebuild job and put the user back
                        if (accessLevel.UserTimeZoneId != 0 && (existingSchedulesForUser is null || existingSchedulesForUser.Count == 0))
                        {
                            continue;
                        }

                        // When the credential has no stored row for this device, storedAssignment
                        // stays null, and the item is later recorded in neither map.
                        var permissionExists = storedAssignmentsForDevice.TryGetValue(card.KabaCredentialId, out var storedAssignment);

                        // this permission was already assigned in a previous sync
                        if (permissionExists &&
                            storedAssignment.RequestType == EvoSaffirePermissionRequestType.Assign &&
                            (storedAssignment.UserTimeZoneId == accessLevel.UserTimeZoneId ||
                            (storedAssignment.UserTimeZoneId == null && accessLevel.UserTimeZoneId == 0)) &&
                            (accessLevel.UserTimeZoneId == 0 || storedAssignment.LastUpdated >= (existingSchedulesForUser.FirstOrDefault().LastUpdated)) &&
                            card.User.StartedOn == storedAssignment.StartedOn &&
                            card.User.ExpiresOn == storedAssignment.ExpiresOn &&
                            card.User.PrivacyOverride == storedAssignment.PrivacyOverride)
                        {
                            // Skips only when the last request was an Add and nothing has changed:
                            // the same time zone (a stored null equals 0), a stored row no older
                            // than the first schedule's LastUpdated, and the same start, expiry
                            // and privacy flag. Changing just ExpiresOn re-sends the permission.
                            continue;
                        }

                        var permission = new KabaCredentialPermission // user.Schedule can be null for this to work
                        {
                            Schedule = existingSchedulesForUser,
                            ValidUntil = card.User.ExpiresOn != null ? TimeZoneInfo.ConvertTimeFromUtc((DateTime)card.User.ExpiresOn, TimeZoneInfo.FindSystemTimeZoneById(timezone)).ToString("yyyy-MM-ddTHH:mm") : "2125-01-01T00:00", // Kaba has no notion of no expiration, so 100 years should be enough
                            PrivacyOverride = card.User.PrivacyOverride
                        };

                        // A start time that is missing or already in the past sends no ValidFrom.
                        // Only a future start is converted into local time the same way as the
                        // expiry.
                        if (card.User.StartedOn is null || card.User.StartedOn is not null && ((DateTime)card.User.StartedOn) < DateTime.UtcNow)
                        {
                            permission.ValidFrom = null; // we want this user to start *immediatly* even if started-on is now.
                        }
                        else
                        {
                            permission.ValidFrom = TimeZoneInfo.ConvertTimeFromUtc((DateTime)card.User.StartedOn, TimeZoneInfo.FindSystemTimeZoneById(timezone)).ToString("yyyy-MM-ddTHH:mm");
                        }

                        // Each item pairs the request payload with a new assignment row. That row
                        // stores time zone 0 as null, which is the form the skip test above
                        // accepts as equal.
                        var item = new KabaBulkCredentialItem
                        {
                            CredentialId = card.KabaCredentialId,
                            DeviceId = kabaDeviceId,
                            Permission = permission,
                            Assignment = new EvoSaffireReaderAssignment
                            {
                                CredentialId = card.KabaCredentialId,
                                CardId = card.Id,
                                KabaDeviceId = kabaDeviceId,
                                UserTimeZoneId = accessLevel.UserTimeZoneId == 0 ? null : accessLevel.UserTimeZoneId,
                                StartedOn = card.User.StartedOn,
                                ExpiresOn = card.User.ExpiresOn,
                                PrivacyOverride = card.User.PrivacyOverride,
                                LastUpdated = DateTime.UtcNow
                            },
                        };

                        // A previously removed credential being re-added is tracked by the old
                        // row's Id. Any other existing row is tracked by reference.
                        if (storedAssignment is { RequestType: EvoSaffirePermissionRequestType.Remove })
                        {
                            replacedByItem[item] = storedAssignment.Id;
                        }
                        else if (storedAssignment is not null)
                        {
                            storedByItem[item] = storedAssignment;
                        }

                        credentialItems.Add(item);
                    }
                }
            }

            _logger.LogInformation("EvoSaffire: Queueing {permissionTotal} permissions.", credentialItems.Count);
            // BulkRequest invokes the callback with an offset and a list of items. Each call
            // returns the error strings for its batch, and messages is what BulkRequest returns.
            var messages = await BulkRequest(credentialItems, async (offset, items) =>
            {

                var errorMessages = new List<string>(); // We need to sendd a n object to the caller to control email sending and message displaying
                // TotalItems is always the full count across all devices, not the size of this
                // batch.
                var kabaBulkCredential = new KabaBulkCredential
                {
                    Credentials = items, // kaba supports this array
                    CurrentOffset = offset,
                    TotalItems = credentialItems.Count
                };

                var saved = new List<EvoSaffireReaderAssignment>();
                // The transaction is scoped to one batch, so a failed batch never undoes batches
                // that were already committed.
                using var transaction = await db.Database.BeginTransactionAsync();
                try
                {
                    var KabaResponse = await _kabaServer.BulkAddCredentialPermission(tenantId, kabaBulkCredential);

                    // IsSuccess here covers the whole request. Individual credentials can still
                    // fail inside a successful response.
                    if (KabaResponse.IsSuccess)
                    {
                        // We need tracking ID to save on assignment record
                        var result = KabaResponse.ResponseObject.Where(r => r.IsSuccess).GroupBy(r => r.CredentialId).ToDictionary(g => g.Key, g => g.First());

                        var currentErrors = new List<string>();
                        foreach (var failure in KabaResponse.ResponseObject.Where(r => !r.IsSuccess))
                        {
                            currentErrors.Add(failure.ErrorMessage);

                            // Failed items are taken out of the batch list so no assignment is
                            // recorded for them. Matching uses both credential and device, and if
                            // no item matches, Remove(null) simply does nothing.
                            var existingItem = items.Find(c => c.CredentialId == failure.CredentialId && c.DeviceId == failure.DeviceId);
                            items.Remove(existingItem);
                        }

                        // We want them saved even if there are failures
                        foreach (var item in items)
                        {
                            // The item's new row is added to the context here (nothing else adds it).
                            db.EvoSaffireReaderAssignments.Add(item.Assignment);
                            // The correlation id is looked up by credential id alone, using the
                            // first successful response for that credential.
                            var tracking = result.TryGetValue(item.CredentialId, out var r) ? r.CorrelationId : null;
                            if (tracking is not null)
                            {
                                EvoSaffirePermissionTracker.MarkSent(db, item.Assignment, tracking, EvoSaffirePermissionRequestType.Assign);
                                // The new row takes the place of the stored row it supersedes.
                                if (storedByItem.TryGetValue(item, out var superseded)) db.EvoSaffireReaderAssignments.Remove(superseded);
                                if (replacedByItem.TryGetValue(item, out var replacedId)) db.EvoSaffireReaderAssignments.Remove(await db.EvoSaffireReaderAssignments.FindAsync(replacedId));
                            }
                            else
                            {
                                EvoSaffirePermissionTracker.MarkSent(db, item.Assignment, null, EvoSaffirePermissionRequestType.Assign);

                                // A credential that has no correlation id is flagged and removed
                                // from the EvoSaffireReaderAssignments set instead of being kept
                                // as a sent row.
                                item.Assignment.SyncStatus = EvoSaffireCredentialSyncState.Failed;
                                db.EvoSaffireReaderAssignments.Remove(item.Assignment);
                            }
                        }

                        await db.SaveChangesAsync();
                        await transaction.CommitAsync();
                        // saved is filled only after the commit succeeds. An unsuccessful response
                        // or an exception leaves it empty.
                        saved = items.Select(i => i.Assignment).ToList();

                        errorMessages.AddRange(currentErrors);
                    }
                    else
                    {
                        errorMessages.Add(KabaResponse.ErrorMessage);
                    }
                }
                catch (Exception e)
                {
                    // The exception becomes an error message. The using declaration then disposes
                    // the uncommitted transaction, which rolls back this batch's changes.
                    errorMessages.Add(e.Message);
                }

                // This runs for every batch, including failed ones, which pass an empty list.
                await _permissionTracker.OnSavedAsync(tenantId, saved);

                return errorMessages;
            });


            // The success count is the queued total minus the number of error messages. For
            // example, 120 queued and 3 messages logs 117 added and 3 failed.
            _logger.LogInformation("EvoSaffire: Added {permissionSuccessCount} permissions and failed {permissionFailCount}.", credentialItems.Count - messages.Count, messages.Count);
            return messages;
        }


        /// <summary>
        /// Withdraws the given assignments from a single device. It returns the collected error
        /// messages, and "Not found" failures are not counted as errors.
        /// </summary>
        public async Task<List<string>> SyncRemovedPermssions(Guid tenantId, MainDatabaseContext db, string kabaDeviceId, List<EvoSaffireReaderAssignment> removedAssignments)
        {
            var tryUpdate = await BulkRequest(removedAssignments, async (offset, items) =>
            {
                var errorMessages = new List<string>();

                // Every credential in the batch is deleted from the one device named by
                // kabaDeviceId.
                var kabaBulkCredential = new KabaBulkDeleteCredentials
                {
                    DeviceId = kabaDeviceId,
                    CredentialIds = items.Select(i => i.CredentialId).ToList(),
                    CurrentOffset = offset,
                    TotalItems = removedAssignments.Count
                };

                var saved = new List<EvoSaffireReaderAssignment>();
                using (var transaction = await db.Database.BeginTransactionAsync())
                {
                    try
                    {
                        var response = await _kabaServer.BulkDeleteCredentialPermissions(tenantId, kabaBulkCredential);
                        if (response.IsSuccess)
                        {
                            var accepted = response.ResponseObject
                                .Where(r => r.IsSuccess)
                                .GroupBy(r => r.CredentialId)
                                .ToDictionary(g => g.Key, g => g.First());

                            var currentErrors = new List<string>();
                            var alreadyGone = 0;
                            foreach (var failure in response.ResponseObject.Where(r => !r.IsSuccess))
                            {
                                // A null error message is treated as empty. It then fails the "Not
                                // found" test and is reported as an empty error string.
                                var error = failure.ErrorMessage ?? string.Empty;
                                // Only the text after the last ":::" is examined,
                                // case-insensitively. For example, "E7 ::: not found on lock"
                                // yields " not found on lock", which trims to a match.
                                if (error.Split(":::").Last().TrimStart().StartsWith("Not found", StringComparison.OrdinalIgnoreCase))
                                {
                                    alreadyGone++;
                                    // Credentials the lock no longer holds stay in items. Because
                                    // they are missing from accepted, the loop below marks them
                                    // without a correlation id and removes their rows.
                                    continue;
                                }

                                currentErrors.Add(error);
                                // The stored row is matched on both credential and device. Rows
                                // that are not found are left alone.
                                var existingItem = items.Find(c => c.CredentialId == failure.CredentialId && c.KabaDeviceId == failure.DeviceId);
                                if (existingItem is not null)
                                {
                                    items.Remove(existingItem);
                                }
                            }

                            if (alreadyGone > 0)
                            {
                                _logger.LogInformation("EvoSaffire: Device {deviceId} no longer had {permissionCount} permissions; removing their rows.", kabaDeviceId, alreadyGone);
                            }

                            foreach (var item in items)
                            {
                                var tracking = accepted.TryGetValue(item.CredentialId, out var r) ? r.CorrelationId : null;
                                if (tracking is not null)
                                {
                                    EvoSaffirePermissionTracker.MarkSent(db, item, tracking, EvoSaffirePermissionRequestType.Remove);
                                }
                                else
                                {
                                    EvoSaffirePermissionTracker.MarkSent(db, item, null, EvoSaffirePermissionRequestType.Remove);
                                    // The status is flagged only when the credential has no
                                    // accepted response at all. In every case the row is then
                                    // removed from the set.
                                    if (r is null) item.SyncStatus = EvoSaffireCredentialSyncState.Failed;
                                    db.EvoSaffireReaderAssignments.Remove(item);
                                }
                            }

                            await db.SaveChangesAsync();
                            await transaction.CommitAsync();

                            // Only rows that survived the failure filter, including the "Not
                            // found" ones, are passed to OnSavedAsync, and only after the commit.
                            saved = items;
                            errorMessages.AddRange(currentErrors);
                        }
                        else
                        {
                            errorMessages.Add(response.ErrorMessage);
                        }
                    }
                    catch (Exception e)
                    {
                        errorMessages.Add(e.Message);
                    }
                }

                await _permissionTracker.OnSavedAsync(tenantId, saved);

                return errorMessages;
            });

            // The result is empty when every batch succeeded or the only failures were credentials
            // already missing from the lock.
            return tryUpdate;
        }
    }
}

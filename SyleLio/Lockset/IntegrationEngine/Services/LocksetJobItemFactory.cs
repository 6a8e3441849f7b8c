/*
 * Turns a lockset's current state into pending job items for a sync job by comparing it against
 * stored snapshots. A Settings change is checked against the Settings snapshot hash and, when it
 * differs, is saved at once together with a pending-configure record that holds the payload.
 * CreateItemsAsync only adds items to the context without saving, so the caller must save. It adds
 * one FullConfig item when the lockset has no snapshot or too many credentials changed; otherwise
 * it adds Schedule and Holiday items plus batched credential Delete and Create items.
 * GetAccessibleCardIdsAsync supplies the desired card set for that comparison, and ComputeHash
 * gives a lowercase SHA-256 hex digest.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using System.Security.Cryptography;
using System.Text;
using ProtectorNet.Lockset.Abstract.Configuration;

namespace ProtectorNet.Lockset.IntegrationEngine.Services
{
    /// <summary>
    /// Stateless: every method works only through the context it is passed, so calls share state
    /// only through that context's change tracker and the database.
    /// </summary>
    public static class LocksetJobItemFactory
    {
        // Değişen kart sayısı threshold üstündeyse incremental sync yerine FullConfigure'a düşülür.
        private const int CredentialFullConfigThreshold = 10;

        public static async Task<bool> CreateSettingsItemAsync(MainDatabaseContext db, int jobId, int integrationConfigId, string lsId, string payloadJson, string newHash, DateTime now, CancellationToken ct)
        {
            var existing = await db.LocksetIntegrationSnapshots
                .FirstOrDefaultAsync(s => s.LocksetExternalId == lsId && s.RecordType == "Settings", ct);

            // A matching hash means nothing changed, so the method returns false and writes
            // nothing. With no snapshot the null hash never matches a non-null newHash, so an item
            // is queued.
            if (existing?.DataHash == newHash) return false;

            var item = new LocksetIntegrationJobItem
            {
                LocksetJobId = jobId,
                LocksetExternalId = lsId,
                RecordType = "Settings",
                RecordId = lsId,
                Operation = "Update",
                SyncMode = "Incremental",
                Status = "Pending",
                CreatedAt = now
            };
            db.LocksetIntegrationJobItems.Add(item);
            // Saved first so that the generated item.Id is filled in before the pending-configure
            // row refers to it.
            await db.SaveChangesAsync(ct);

            // The pending entry carries the payload and its hash and expires 30 minutes after now,
            // e.g. now at 10:00 gives ExpiresAt 10:30.
            db.LocksetIntegrationPendingConfigures.Add(new global::LocksetIntegrationPendingConfigure
            {
                LocksetExternalId = lsId,
                JobId = jobId,
                JobItemId = item.Id,
                IntegrationConfigId = integrationConfigId,
                RecordType = "Settings",
                RecordId = lsId,
                DataJson = payloadJson,
                DataHash = newHash,
                SentAt = now,
                ExpiresAt = now.AddMinutes(30)
            });
            await db.SaveChangesAsync(ct);
            return true;
        }

        /// <summary>
        /// Lists ids of cards that are active and belong to an active, unexpired user, further
        /// limited to that door when the lockset maps to a live door. With no matching door, every
        /// active card is returned.
        /// </summary>
        private static async Task<List<int>> GetAccessibleCardIdsAsync(MainDatabaseContext db, LocksetIntegrationDevice lockset, DateTime now, CancellationToken ct)
        {
            var door = await db.LocksetIntegrationDoors
                .Include(d => d.ParentPanel)
                .Where(d => d.ExternalDeviceId == lockset.ExternalEntityId && d.DeletedOn == null)
                .FirstOrDefaultAsync(ct);

            // Expiry is strict: a user whose ExpiresOn equals now is already excluded.
            var cardsQuery = db.Cards
                .Where(c => c.DeletedOn == null && !c.Disabled
                         && c.User != null && c.User.DeletedOn == null && !c.User.Disabled
                         && (!c.User.ExpiresOn.HasValue || c.User.ExpiresOn.Value > now));

            if (door != null)
            {
                var readerId = door.InsideReaderId;
                var partitionId = door.ParentPanel?.PartitionId;
                var masterCardId = door.MasterCredentialId;

                // Access groups are taken from the door's inside reader only.
                var doorApgIds = await db.Set<APGReaderAssignment>()
                    .Where(a => a.ReaderId == readerId)
                    .Select(a => a.AccessPrivilegeGroupId)
                    .ToListAsync(ct);

                // When the reader has no groups, hasApgs makes the group branch false instead of
                // testing membership in an empty list.
                var hasApgs = doorApgIds.Any();

                // A card passes as the door's master credential, as a master user's card in the
                // panel's partition, or through a shared access group. If none of these three
                // sources exists, the door yields no cards.
                cardsQuery = cardsQuery.Where(c =>
                    (masterCardId != null && c.Id == masterCardId) ||
                    (c.User.IsMaster && partitionId != null && c.User.Partitions.Any(p => p.PartitionId == partitionId)) ||
                    (hasApgs && c.User.AccessPrivillegeGroups.Any(a => doorApgIds.Contains(a.AccessPrivilegeGroupId)))
                );
            }

            return await cardsQuery.Select(c => c.Id).ToListAsync(ct);
        }

        public static async Task<int> CreateItemsAsync(
            MainDatabaseContext db,
            int jobId,
            LocksetIntegrationDevice lockset,
            DateTime now,
            CancellationToken ct,
            ILocksetHashProvider? hashProvider = null,
            Guid tenantId = default)
        {
            // The null-forgiving operator assumes ExternalEntityId is set.
            var lsId = lockset.ExternalEntityId!;
            var hasSnapshot = await db.LocksetIntegrationSnapshots
                .AnyAsync(s => s.LocksetExternalId == lsId, ct);

            // Without any snapshot there is nothing to compare against, so the whole configuration
            // goes out as one item.
            if (!hasSnapshot)
            {
                // In this method items are only added to the context and nothing is saved, so the
                // caller must call SaveChanges.
                db.LocksetIntegrationJobItems.Add(new LocksetIntegrationJobItem
                {
                    LocksetJobId = jobId,
                    LocksetExternalId = lsId,
                    RecordType = "FullConfig",
                    RecordId = lsId,
                    Operation = "Create",
                    SyncMode = "FullConfigure",
                    Status = "Pending",
                    CreatedAt = now
                });
                return 1;
            }

            var count = 0;

            // Schedule & Holiday Item'ları ekle
            var subRecordTypes = new[] { "Schedule", "Holiday" };
            // Schedule and Holiday each always yield one Incremental Update item, so count is 2
            // before credentials are counted.
            foreach (var rt in subRecordTypes)
            {
                string? lastConfigHash = null;
                if (hashProvider != null)
                {
                    lastConfigHash = await db.LocksetIntegrationSnapshots
                        .Where(s => s.LocksetExternalId == lsId && s.RecordType == rt)
                        .Select(s => s.DataHash)
                        .FirstOrDefaultAsync(ct);
                }

                string? currentHash = null;
                if (hashProvider != null)
                {
                    if (rt == "Schedule")
                        currentHash = await hashProvider.ComputeScheduleHashAsync(tenantId, lsId, lockset.IntegrationConfigId, ct);
                    else
                        currentHash = await hashProvider.ComputeHolidayHashAsync(tenantId, lsId, lockset.IntegrationConfigId, ct);
                }

                db.LocksetIntegrationJobItems.Add(new LocksetIntegrationJobItem
                {
                    LocksetJobId = jobId,
                    LocksetExternalId = lsId,
                    RecordType = rt,
                    RecordId = lsId,
                    Operation = "Update",
                    SyncMode = "Incremental",
                    Status = "Pending",
                    CreatedAt = now
                });
                count++;
            }

            // Gerçek credential değişikliklerini uygulanan desired SyncData ile snapshot hash'ini karşılaştırarak hesapla. (LS-8)
            var accessibleCardIds = await GetAccessibleCardIdsAsync(db, lockset, now, ct);
            // Card ids become strings to match the string RecordId of credential snapshots.
            var currentSet = accessibleCardIds.Select(id => id.ToString()).ToHashSet();

            var snapshotData = await db.LocksetIntegrationSnapshots
                .Where(s => s.LocksetExternalId == lsId && s.RecordType == "Credential")
                .Select(s => new { s.RecordId, s.DataHash })
                .ToListAsync(ct);

            var snapshotSet = snapshotData.Select(s => s.RecordId).ToHashSet();
            // ToDictionary throws on a duplicate RecordId, so each card may have at most one
            // Credential snapshot per lockset.
            var snapshotMap = snapshotData.ToDictionary(s => s.RecordId, s => s.DataHash);

            // Snapshot ids that are no longer accessible become deletions, accessible ids without
            // a snapshot become creations, and ids in both are only candidates until their hashes
            // are compared.
            var toDelete = snapshotSet.Where(id => !currentSet.Contains(id)).ToList();
            var toCreate = accessibleCardIds.Where(id => !snapshotSet.Contains(id.ToString())).ToList();
            var toCandidateHashChange = accessibleCardIds.Where(id => snapshotSet.Contains(id.ToString())).ToList();

            var toUpdate = new List<int>();
            if (hashProvider != null)
            {
                foreach (var cardId in toCandidateHashChange)
                {
                    var oldHash = snapshotMap.GetValueOrDefault(cardId.ToString());
                    var newHash = await hashProvider.ComputeCredentialHashAsync(tenantId, cardId, lsId, lockset.IntegrationConfigId, ct);
                    // A null new hash counts as changed, so a card whose hash cannot be computed
                    // is sent again.
                    if (newHash == null || oldHash != newHash)
                        toUpdate.Add(cardId);

                    // Hashing stops once the total already exceeds the threshold, because the
                    // result is then a full configure; e.g. 4 creates, 3 deletes and 4 updates
                    // give 11 and end the loop.
                    if (toCreate.Count + toDelete.Count + toUpdate.Count > CredentialFullConfigThreshold) break;
                }
            }
            else
            {
                // Without a hash provider, every card present in both sets counts as an update.
                toUpdate = toCandidateHashChange;
            }

            // Çok sayıda kart değişmişse incremental (25'lik batch'ler) yerine FullConfigure gönder.
            if (toCreate.Count + toDelete.Count + toUpdate.Count > CredentialFullConfigThreshold)
            {
                // Bu job'da bu loca için eklenmiş Item'lar takipten çıkarılıyor, ardından FullConfigure Item ekleniyor.
                foreach (var stale in db.LocksetIntegrationJobItems.Local
                    .Where(i => i.LocksetJobId == jobId && i.LocksetExternalId == lsId).ToList())
                {
                    // Detaching the Added Schedule and Holiday items, and any other unsaved item
                    // for this job and lockset, keeps them from being inserted, so the full
                    // configure replaces them. For example, 10 changes stay incremental and 11
                    // switch here.
                    db.Entry(stale).State = EntityState.Detached;
                }

                db.LocksetIntegrationJobItems.Add(new LocksetIntegrationJobItem
                {
                    LocksetJobId = jobId,
                    LocksetExternalId = lsId,
                    RecordType = "FullConfig",
                    RecordId = lsId,
                    Operation = "Create",
                    SyncMode = "FullConfigure",
                    Status = "Pending",
                    CreatedAt = now
                });
                // Returns 1 because the detached items are no longer counted.
                return 1;
            }

            void AddBatchedCredentialItems(int changeCount, string operation)
            {
                const int batchSize = 25;
                // Ceiling division: 0 changes give 0 batches, 25 give 1, and 26 give (26 + 24) /
                // 25 = 2. Reaching this point means at most ten changes in total, so each call
                // adds at most one item.
                var batches = (changeCount + batchSize - 1) / batchSize;
                for (int b = 0; b < batches; b++)
                {
                    // Batch items carry only the operation and the lockset; they name no card ids.
                    db.LocksetIntegrationJobItems.Add(new LocksetIntegrationJobItem
                    {
                        LocksetJobId = jobId,
                        LocksetExternalId = lsId,
                        RecordType = "CredentialBatch",
                        RecordId = lsId,
                        Operation = operation,
                        SyncMode = "Incremental",
                        Status = "Pending",
                        CreatedAt = now
                    });
                    count++;
                }
            }

            // Deletions are queued before creations, and updated cards go out with the new ones
            // under the Create operation.
            AddBatchedCredentialItems(toDelete.Count, "Delete");
            AddBatchedCredentialItems(toCreate.Count + toUpdate.Count, "Create");

            // Example: 3 deletes, 2 creates and 1 update give 2 + 1 + 1 = 4 items.
            return count;
        }

        public static string ComputeHash(string json)
        {
            // SHA-256 over the UTF-8 bytes gives a 64-character lowercase hex string. Identical
            // JSON text always hashes the same, while any change in the text, including whitespace
            // or property order, gives a different hash.
            var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(json));
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }
    }
}

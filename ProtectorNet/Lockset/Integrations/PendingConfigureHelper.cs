/*
 * Records a pending-configure row for a lock job item and marks the item as waiting for its
 * completion result. The rows are only added to the DbContext, so the caller must save. Both Add
 * overloads build the same row, and the second one also stores a JSON payload. AddDelete reuses
 * the second overload and puts a fixed DELETE marker in place of a data hash.
 */
using System;
using ProtectorNet.Db;

namespace ProtectorNet.Lockset.Integrations
{
    public static class PendingConfigureHelper
    {
        public static void Add(
            MainDatabaseContext db,
            LocksetIntegrationJobItem item,
            int integrationConfigId,
            string recordType,
            string recordId,
            string dataHash,
            int timeoutSeconds,
            string? externalId = null)
        {
            // A single timestamp feeds both SentAt and ExpiresAt, so the window is exactly
            // timeoutSeconds. For example, sent at 10:00:00 UTC with 90 seconds, the row expires
            // at 10:01:30 UTC. A zero timeout expires at once, and a negative one expires in the
            // past.
            var now = DateTime.UtcNow;
            // global:: selects the entity type from the global namespace.
            db.LocksetIntegrationPendingConfigures.Add(new global::LocksetIntegrationPendingConfigure
            {
                LocksetExternalId = item.LocksetExternalId,
                JobId = item.LocksetJobId,
                JobItemId = item.Id,
                IntegrationConfigId = integrationConfigId,
                RecordType = recordType,
                RecordId = recordId,
                ExternalId = externalId,
                DataHash = dataHash,
                SentAt = now,
                ExpiresAt = now.AddSeconds(timeoutSeconds),
            });
            // The item's status changes in memory together with the new row, so one SaveChanges
            // call stores both.
            item.Status = "WaitingCompletionResult";
        }

        /// <summary>
        /// Same as the overload above, but it also stores dataJson, which may be null.
        /// </summary>
        public static void Add(
            MainDatabaseContext db,
            LocksetIntegrationJobItem item,
            int integrationConfigId,
            string recordType,
            string recordId,
            string dataHash,
            string? dataJson,
            int timeoutSeconds,
            string? externalId = null)
        {
            var now = DateTime.UtcNow;
            db.LocksetIntegrationPendingConfigures.Add(new global::LocksetIntegrationPendingConfigure
            {
                LocksetExternalId = item.LocksetExternalId,
                JobId = item.LocksetJobId,
                JobItemId = item.Id,
                IntegrationConfigId = integrationConfigId,
                RecordType = recordType,
                RecordId = recordId,
                ExternalId = externalId,
                DataHash = dataHash,
                DataJson = dataJson,
                SentAt = now,
                ExpiresAt = now.AddSeconds(timeoutSeconds),
            });
            item.Status = "WaitingCompletionResult";
        }

        /// <summary>
        /// A delete has no data to hash, so DELETE fills DataHash. Because dataJson is a named
        /// argument, the call binds to the overload that stores it. C# allows timeoutSeconds to
        /// come after named arguments because each named one stays in its own position.
        /// </summary>
        public static void AddDelete(
            MainDatabaseContext db,
            LocksetIntegrationJobItem item,
            int integrationConfigId,
            string recordType,
            string recordId,
            int timeoutSeconds,
            string? externalId = null,
            string? dataJson = null)
            => Add(db, item, integrationConfigId, recordType, recordId,
                   dataHash: "DELETE",
                   dataJson: dataJson,
                   timeoutSeconds, externalId);
    }
}

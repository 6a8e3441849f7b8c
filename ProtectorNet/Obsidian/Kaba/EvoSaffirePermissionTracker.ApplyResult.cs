/*
 * Settles the pending reader assignment rows of one permission result: the rows carrying the result's
 * correlation take its state and the time it arrived. A result whose rows are not saved yet is held
 * for OnSavedAsync when rememberUnmatched is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Kaba.DTO.Events;

namespace ProtectorNet.Obsidian.Kaba
{
    public partial class EvoSaffirePermissionTracker
    {
        private async Task<List<EvoSaffireReaderAssignment>> ApplyResultAsync(MainDatabaseContext db, Guid tenantId, KabaPermissionEvent result, bool rememberUnmatched)
        {
            List<EvoSaffireReaderAssignment> rows = await PendingRows(db, result.CorrelationId).ToListAsync();
            if (rows.Count == 0)
            {
                if (rememberUnmatched)
                    RememberEarlyResult(tenantId, result);
                return rows;
            }

            DateTime now = DateTime.UtcNow;
            foreach (EvoSaffireReaderAssignment row in rows)
            {
                db.EvoSaffireReaderAssignments.Attach(row);
                row.SyncStatus = ResultOf(result.Action)!.Value;
                row.ConfirmedOn = now;
            }

            await db.SaveChangesAsync();
            return rows;
        }
    }
}

/*
 * Refreshes the status of every lockset that the session may update for one tenant, and sends
 * progress through NotifyRefreshProgress before and after each door. The shared EvoUpdate state
 * holds the total, the completed count, the current door name and the cancellation source. The
 * finally block always resets that state and sends a closing update, whose stopped flag tells a
 * cancellation apart from a normal end.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Kaba.DTO.Events;
using ProtectorNet.Obsidian.Features;
using ProtectorNet.StatusManager.Abstract;
using System.Collections.Concurrent;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.InteropServices;

namespace ProtectorNet.Obsidian.Kaba;

public partial class KabaEventServer : IKabaEventServer, IObsidianFeature
{
    private async Task RunRefreshAllDoorStatuses(Guid tenantId, IAdminSession session, EvoUpdate state, CancellationToken token)
    {
        // Set only on cancellation, whether seen between doors or thrown by an awaited call, so a
        // failure is reported as not stopped.
        var stopped = false;

        try
        {
            await using var db = await _databaseLocator.LocateDatabase(tenantId);
            if (db == null) throw new Exception(ProtectorNet.Lang.Validation.DbNotFound);

            IQueryable<DoorBase> query = db.EvoSaffireLocksets
                .Include(e => e.ParentPanel)
                    .ThenInclude(e => e.Site);

            // The whole list is loaded before any progress is sent, so RefreshTotal is known from
            // the first update.
            var doors = await query
                .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Update_Panel)
                .FilterSoftDeleted()
                .Select(e => e as EvoSaffireLockset)
                .ToListAsync(token);

            state.RefreshTotal = doors.Count;
            await NotifyRefreshProgress(tenantId, state);

            foreach (var door in doors)
            {
                // Checked once per door, so a stop takes effect only after the current
                // GetDeviceStatus returns, leaving RefreshCompleted at the doors finished, such as
                // 3 of 10.
                if (token.IsCancellationRequested)
                {
                    stopped = true;
                    break;
                }

                state.RefreshCurrentName = door.Name;
                await NotifyRefreshProgress(tenantId, state);

                await GetDeviceStatus(tenantId, door);

                state.RefreshCompleted++;
                await NotifyRefreshProgress(tenantId, state);
            }
        }
        catch (OperationCanceledException)
        {
            stopped = true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "EvoSaffire: Failed to refresh lockset statuses for tenant {tenantId}.", tenantId);
        }
        finally
        {
            state.Refreshing = false;
            state.RefreshCurrentName = null;
            state.RefreshCts?.Dispose();
            state.RefreshCts = null;

            // On failure stopped stays false, and the error is only logged.
            await NotifyRefreshProgress(tenantId, state, true, stopped);
        }
    }
}

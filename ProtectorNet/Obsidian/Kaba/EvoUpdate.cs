/*
 * A tenant's lockset work in progress: the status refresh (running flag, totals, the lockset in hand,
 * its cancellation) and the lockset update (running flag and the session of a run asked for meanwhile).
 */
using System.Threading;
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.Obsidian.Kaba;

public class EvoUpdate
{
    public bool Refreshing { get; set; }
    public int RefreshTotal { get; set; }
    public int RefreshCompleted { get; set; }
    public string RefreshCurrentName { get; set; }
    public CancellationTokenSource RefreshCts { get; set; }
    public bool Updating { get; set; }
    public IAdminSession PendingSession { get; set; }
}

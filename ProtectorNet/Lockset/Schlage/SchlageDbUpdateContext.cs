/*
 * Holds the database download state of one device, reached through a gateway session by link id
 * and serial number. Callers set Busy when a download begins, which stamps a UTC start time that
 * IsBusyStale checks against a timeout. Refresh asks the gateway for the device's download status
 * and maps it onto Status and the two percentages. IsOnline asks the same session whether the
 * device is connected.
 */
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.Lockset.Schlage.Middleware;

namespace ProtectorNet.Lockset.Schlage;

public class SchlageDbUpdateContext
{
    public TaskCompletionSource OnDbCompleted { get; set; } = new();


    private bool _busy;

    readonly GatewaySession _session;
    public SchlageDbUpdateContext(string linkId, string serialNumber, GatewaySession session)
    {
        LinkId = linkId;
        SerialNumber = serialNumber;
        _session = session;
    }

    public string SerialNumber { get; }


    public void ChangeLink(string linkId) => LinkId = linkId;

    /// <summary>
    /// Busy indicates database update is in progress.
    /// </summary>
    public bool Busy
    {
        get
        {
            return _busy;
        }
        set
        {
            this._busy = value;
            // Clearing Busy also clears BusySince, so a later stale check never uses an old start
            // time.
            BusySince = value ? DateTime.UtcNow : null;
        }
    }

    public DateTime? BusySince { get; private set; }

    public bool IsBusyStale(TimeSpan timeout)
    {
        // Example: busy since 10:00 with a 5-minute timeout becomes stale only after 10:05 UTC. A
        // context that is not busy is never stale.
        return Busy && BusySince.HasValue && (BusySince.Value.Add(timeout) < DateTime.UtcNow);
    }

    public DateTime? CompletionTime { get; set; }

    public string LinkId { get; protected set; }

    public DbDownloadStatus Status { get; set; }

    public int DownloadPercent { get; protected set; }

    public int ProcessPercent { get; protected set; }

    public bool IsOnline()
    {
        return _session.GetEdgeDeviceConnection(LinkId, SerialNumber);
    }

    public async Task Refresh()
    {

        // Without a link id the request path can't be built, so the previous status and
        // percentages are kept.
        if (string.IsNullOrEmpty(this.LinkId))
            return;

        var status = await _session.SendRequest<DbDownloadStatusResponse>(HttpMethod.Get, $"/edgeDevices/{LinkId}/dbDownloadStatus", null);
        if (status is null)
        {
            // A null response leaves every earlier value unchanged.
            return;
        }

        // When there is no download entry, the status counts as completed and both percentages are
        // reset to zero.
        if (status.downloadStatus is null)
        {
            this.Status = DbDownloadStatus.Completed;
            ProcessPercent = 0;
            DownloadPercent = 0;
            return;
        }

        // A status given by the gateway takes precedence. Otherwise the status is inferred from
        // the percentages, and anything other than 0/0 or 100/100 counts as in progress.
        if (status.downloadStatus.Status != null)
        {
            Status = status.downloadStatus.Status.Value;
        }
        else if (status.downloadStatus is not null
       && status.downloadStatus.ProcessPercentComplete == 100
       && status.downloadStatus.DownloadPercentComplete == 100)
        {
            // assume completed
            Status = DbDownloadStatus.Completed;
        }
        else if (status.downloadStatus is not null
            && status.downloadStatus.ProcessPercentComplete == 0
            && status.downloadStatus.DownloadPercentComplete == 0)
        {
            // assume not started
            Status = DbDownloadStatus.Completed;
        }
        else
        {
            Status = DbDownloadStatus.InProgress;
        }

        // The percentages are copied whether or not the gateway supplied a status.
        ProcessPercent = status.downloadStatus.ProcessPercentComplete;
        DownloadPercent = status.downloadStatus.DownloadPercentComplete;
    }
}

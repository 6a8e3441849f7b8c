/*
 * Carries one notification through delivery together with its tenant, its rule and metadata
 * results, and any matching alert rule.
 */
using System.Threading.Tasks;
using ProtectorNet.CommonActors;

namespace ProtectorNet.NCE.Common;

public class ProcessedNotification
{
    public Guid TenantId { get; set; }

    /// <summary>
    /// The notification being processed
    /// </summary>
    public IProcessableNotification Notification { get; set; }

    /// <summary>
    /// The results from the rule processor
    /// </summary>
    public RuleProcessorResult RuleResults { get; set; }

    /// <summary>
    /// The results from the metadata rule processor
    /// </summary>
    public MetadataRuleProcessorResult MetadataResults { get; set; }

    /// <summary>
    /// If this notification matches an alert rule then this is populated
    /// </summary>
    public IAlertRule? AlertRule { get; set; }

    /// <summary>
    /// Completed with a long once the notification is saved, so callers can await the save;
    /// OnSnapshot likewise yields the captured camera snapshots.
    /// </summary>
    public TaskCompletionSource<long> OnSaved { get; set; }

    public TaskCompletionSource<List<SnapshotResult>> OnSnapshot { get; set; }
}

public class SnapshotResult
{
    public int Id { get; set; }
    public int CameraId { get; set; }
    public string CameraName { get; set; }
    public byte[] Snapshot { get; set; }
    public bool Saved { get; set; }
}

/*
 * Records one credential or card assigned to a reader device, with its validity window, request
 * type, sync status and correlation id. Unlike EvoSaffireCredentialStatus, its dates are stored
 * exactly as they are set.
 */
namespace ProtectorNet.Db;

public class EvoSaffireReaderAssignment
{
    public int Id { get; set; }
    public string CredentialId { get; set; }
    public int? CardId { get; set; }
    public string KabaDeviceId { get; set; }

    public int? UserTimeZoneId { get; set; }
    public virtual UserTimeZone UserTimeZone { get; set; }
    public DateTime? StartedOn { get; set; }
    public DateTime? ExpiresOn { get; set; }
    public DateTime LastUpdated { get; set; }
    public string CorrelationId { get; set; }
    public EvoSaffirePermissionRequestType RequestType { get; set; }
    public EvoSaffireCredentialSyncState SyncStatus { get; set; }
    public DateTime? RequestedOn { get; set; }
    public DateTime? ConfirmedOn { get; set; }
    /// <summary>
    /// A new instance starts with this set to true.
    /// </summary>
    public bool PrivacyOverride { get; set; } = true;
}

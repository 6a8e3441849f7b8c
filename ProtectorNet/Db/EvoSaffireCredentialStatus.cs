/*
 * Reports the sync state of one card's permission on one door for a user. When it is serialized
 * with Newtonsoft.Json, the state and request type are written as enum names. Every date property
 * runs its incoming value through AsUtc before storing it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ProtectorNet.Data.Helpers;

namespace ProtectorNet.Db;

public class EvoSaffireCredentialStatus
{
    public int CardId { get; set; }
    public int UserId { get; set; }
    public int DoorId { get; set; }
    public string DoorName { get; set; }
    
    [JsonConverter(typeof(StringEnumConverter))]
    public EvoSaffireCredentialSyncState State { get; set; }
    
    /// <summary>
    /// Nullable, so an absent request type serializes as null rather than a name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public EvoSaffirePermissionRequestType? RequestType { get; set; }

    private DateTime? _startedOn;
    public DateTime? StartedOn
    {
        get => _startedOn;
        // Applies to setting only; the getter returns the stored value unchanged, as with the
        // other dates below.
        set => _startedOn = value.AsUtc();
    }

    private DateTime? _expiresOn;
    public DateTime? ExpiresOn
    {
        get => _expiresOn;
        set => _expiresOn = value.AsUtc();
    }
    public int? UserTimeZoneId { get; set; }
    
    private DateTime? _requestedOn;
    public DateTime? RequestedOn
    {
        get => _requestedOn;
        set => _requestedOn = value.AsUtc();
    }

    private DateTime? _confirmedOn;
    public DateTime? ConfirmedOn
    {
        get => _confirmedOn;
        set => _confirmedOn = value.AsUtc();
    }
}

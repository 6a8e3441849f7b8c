namespace ProtectorNet.Lockset.Schlage.Middleware;

/// <summary>
/// What one gateway's locks hold in their credential database: the door's auto-unlock events and
/// the credential schedules. The lock database generator refuses a database over either count.
/// </summary>
public class DeviceLimitations
{
    public int AutoEvent { get; set; } = 32;

    public int CredentialSchedule { get; set; } = 16;
}

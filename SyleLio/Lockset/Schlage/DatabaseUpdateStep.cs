namespace ProtectorNet.Lockset.Schlage;

/// <summary>
/// Where a gateway's lock database queue stands: nothing in hand, sending one, or waiting for the
/// lock to finish the download.
/// </summary>
public enum DatabaseUpdateStep
{
    Idle,
    Send,
    Wait
}

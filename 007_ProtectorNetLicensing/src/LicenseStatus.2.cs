namespace ProtectorNet.Licensing;

/// <summary>
/// The status of the license.
/// </summary>
public enum LicenseStatus
{
    Expired,
    Trial,
    Licensed,
    ExpiredGracePeriod
}

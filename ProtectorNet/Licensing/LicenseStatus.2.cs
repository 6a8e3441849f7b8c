namespace ProtectorNet.Licensing;

/// <summary>
/// The status of the license.
/// </summary>
public enum LicenseStatus
{
    Expired,
    Trial,
    Licensed,
    ExpiredGracePeriod,
    /// <summary>
    /// The licence could not be read or checked.
    /// </summary>
    Error
}

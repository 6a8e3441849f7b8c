/*
 * Lists license states; their values are 0 to 3 in declaration order.
 */
namespace ProtectorNet.Licensing;

public enum LicenseStatus
{
    Expired,
    Trial,
    Licensed,
    ExpiredGracePeriod
}

/*
 * Unknown = 0 makes an unset emergency alarm status read as unknown, not inactive.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum EmergencyAlarmStatus
{
    Unknown  = 0,
    Inactive = 1,
    Active   = 2,
}

/*
 * Kinds of device or record a report can cover, numbered from zero.
 */
namespace ProtectorNet.Reports
{
    public enum ReportDeviceType
    {
        Doors,
        Floors,
        Inputs,
        Outputs,
        ActionPlans,
        Users,
        Elevators,
        Alerts,
        RENBELIXAlarm,
        Camera
    }
}

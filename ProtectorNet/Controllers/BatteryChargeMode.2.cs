/*
 * Byte-coded battery charge modes; Unknown is 0, the default.
 */
namespace ProtectorNet.Controllers
{
    public enum BatteryChargeMode : byte
    {
        Unknown = 0,
        Charging = 1,
        Discharging = 2,
        Stable = 3,
    }
}

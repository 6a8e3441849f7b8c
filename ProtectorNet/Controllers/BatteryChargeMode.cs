/*
 * Lists a battery's charge direction as a byte, with Unknown at zero as the default.
 */
namespace ProtectorNet.Controllers
{
    public enum BatteryChargeMode : byte
    {
        Unknown = 0,
        Charging = 1,
        Discharging = 2,
        Stable = 3
    }
}

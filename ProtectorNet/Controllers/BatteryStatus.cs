/*
 * Lists battery condition as a byte from NotConnected to Full, with Unknown at zero.
 */
namespace ProtectorNet.Controllers
{
    public enum BatteryStatus : byte
    {
        Unknown = 0,
        NotConnected = 1,
        Shorted = 2,
        VeryLow = 3,
        Low = 4,
        Normal = 5,
        Full = 6
    }
}

/*
 * Byte-coded battery states from NotConnected (1) to Full (6); Unknown is 0.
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
        Full = 6,
    }
}

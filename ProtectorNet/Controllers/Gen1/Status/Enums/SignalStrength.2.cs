/*
 * Two signal levels; Good is 0 and so is the default.
 */
namespace ProtectorNet.Controllers.Gen1.Status.Enums
{
    public enum SignalStrength
    {
        Good,
        Obstructed
    }
}

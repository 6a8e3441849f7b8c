/*
 * Byte-coded floor override states numbered 0 to 3; OverrideOff is the default.
 */
namespace ProtectorNet.Controllers
{
    public enum FloorStatus : byte
    {
        OverrideOff = 0,
        OverrideOn = 1,
        OverrideAutoResume = 2,
        OverrideTimeDuration = 3,
    }
}

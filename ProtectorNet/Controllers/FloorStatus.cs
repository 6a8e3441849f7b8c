/*
 * Lists a floor's override state as a byte, with OverrideOff at zero as the default.
 */
namespace ProtectorNet.Controllers
{
    public enum FloorStatus : byte
    {
        OverrideOff = 00,
        OverrideOn = 01,
        OverrideAutoResume = 02,
        OverrideTimeDuration = 03
    }
}

/*
 * Byte-backed flags with two bits, so Unlocked | FloorTimeZoneChanged = 0x3.
 */
namespace ProtectorNet.Linking.Triggers
{
    [Flags]
    public enum FloorTriggers : byte
    {
        Unlocked = 0x1,
        FloorTimeZoneChanged = 0x2
    }
}

/*
 * Byte-backed flags with four bits, so combined values range up to 0xF.
 */
namespace ProtectorNet.Linking.Triggers
{
    [Flags]
    public enum InputTriggers : byte
    {
        Activated = 0x1,
        Deactivated = 0x2,
        Shorted = 0x4,
        Disconnected = 0x8,
    }
}

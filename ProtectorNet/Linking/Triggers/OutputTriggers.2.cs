/*
 * Byte-backed flags; On | Off yields 0x3.
 */
namespace ProtectorNet.Linking.Triggers
{
    [Flags]
    public enum OutputTriggers : byte
    {
        On = 0x1,
        Off = 0x2,
    }
}

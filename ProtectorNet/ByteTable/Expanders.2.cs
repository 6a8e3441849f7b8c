/*
 * Eight expander values, each one bit of a byte, so a single byte can combine them. None is 0.
 */
namespace ProtectorNet.ByteTable
{
    public enum Expanders : byte
    {
        None = 0,
        Expander1 = 1,
        Expander2 = 2,
        Expander3 = 0x04,
        Expander4 = 0x08,
        Expander5 = 0x10,
        Expander6 = 0x20,
        Expander7 = 0x40,
        Expander8 = 0x80
    }
}

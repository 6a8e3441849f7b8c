/*
 * Each expander owns one bit of a byte, so any set of them can be combined. For example, Expander1
 * | Expander3 gives 1 | 4 = 5.
 */
namespace ProtectorNet.ByteTable
{
    public enum Expanders : byte
    {
        None = 0,
        Expander1 = 1,
        Expander2 = 2,
        Expander3 = 4,
        Expander4 = 8,
        Expander5 = 16,
        Expander6 = 32,
        Expander7 = 64,
        Expander8 = 128,

    }
}

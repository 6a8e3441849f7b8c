/*
 * Flags that can be combined, one per power of two, filling a single byte.
 */
namespace ProtectorNet.Controllers;

[Flags]
public enum PreLoginInfoFlags
{
    Valnebex = 1,
    OSDP = 2,
    Reserved = 4,
    Reserved2 = 8,
    OEMValue1 = 16,
    OEMValue2 = 32,
    OEMValue3 = 64,
    Cloud = 128,
}

/*
 * MRamExists uses bit 0 (value 1), so any further flag needs its own power of two.
 */
namespace ProtectorNet.Controllers;

/// <summary>
/// Bits that can be read from login packet.
/// Each packet bit type is documented in the packet doc.
/// Only logical bits are represented here.
/// </summary>
[Flags]
public enum LoginBitField
{
    MRamExists = 1
}

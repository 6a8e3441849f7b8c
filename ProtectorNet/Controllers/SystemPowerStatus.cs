/*
 * Byte-sized system power status reported by a panel: zero is Unknown, and Normal is 3.
 */
namespace ProtectorNet.Controllers;

/// <summary>
/// Byte-backed. Zero is Unknown, and Normal is 3.
/// </summary>
public enum SystemPowerStatus : byte
{
    Unknown = 0,
    TooLow = 1,
    TooHigh = 2,
    Normal = 3
}

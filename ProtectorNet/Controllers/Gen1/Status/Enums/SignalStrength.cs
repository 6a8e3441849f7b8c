/*
 * Values rise in the listed order, from Excellent = 0 to Obstructed = 5.
 */
namespace ProtectorNet.Controllers.Gen1.Status.Enums;

public enum SignalStrength
{
    Excellent = 0,
    VeryGood,
    Good,
    Fair,
    Weak,
    Obstructed
}

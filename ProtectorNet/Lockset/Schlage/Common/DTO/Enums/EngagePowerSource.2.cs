/*
 * Enumerates five power source kinds, with zero meaning none detected.
 */
namespace ProtectorNet.Lockset.Schlage.Common.DTO.Enums
{
    public enum EngagePowerSource
    {
        NotDetected = 0,
        LinePower = 1,
        POE = 2,
        POEPlus = 3,
        Battery = 4,
    }
}

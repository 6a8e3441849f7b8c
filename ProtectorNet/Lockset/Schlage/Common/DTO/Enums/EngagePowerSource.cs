namespace ProtectorNet.Lockset.Schlage.Common.DTO.Enums
{
    /// <summary>
    /// Engage Power Source Statuses
    /// </summary>
    public enum EngagePowerSource
    {
        /// <summary>
        /// Only NotDetected is given a value; the rest count up from it, so Battery is 4.
        /// </summary>
        NotDetected = 0,
        LinePower,
        POE,
        POEPlus,
        Battery
    }
}

namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// Indicates that an item supports default values which can be applied.
    /// This could be at a panel level or a system level.
    /// </summary>
    public interface ISupportDefaultValues
    {
        /// <summary>Apply default values.</summary>
        void SetDefaults();
    }
}

namespace ProtectorNet.CommonActors
{
    public interface ITrackablePartition
    {
        int Id { get; set; }

        /// <summary>
        /// AutomaticUpdateset code that will run for a particlar period of time after the first changes was found
        /// </summary>
        bool EnableAutoUpdate { get; set; }

        /// <summary>
        /// Automatic change tracking timer
        /// </summary>
        int AutoUpdateTimer { get; set; }
        /// <summary>
        /// CustomerId and Name are read-only here, unlike Id and the auto-update settings.
        /// </summary>
        int CustomerId { get; }

        string Name { get; }
    }
}

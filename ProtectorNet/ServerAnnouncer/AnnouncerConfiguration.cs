namespace ProtectorNet.ServerAnnouncer
{
    /// <summary>
    /// Track settings for the announcer
    /// </summary>
    public class AnnouncerConfiguration
    {
        /// <summary>
        /// What port should the announcer send its UDP messages on?
        /// </summary>
        public int SendingPort { get; set; }

        /// <summary>
        /// Is the announcer enabled?
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// What is the minimum number of milliseconds between when a packet gets sent?
        /// </summary>
        public int MinimumTransmitFrequency { get; set; }

        /// <summary>
        /// What IP Should the announcer state is its address? If null, will try to use this computers IP
        /// </summary>
        public string AnnouncerAddress { get; set; }
    }
}

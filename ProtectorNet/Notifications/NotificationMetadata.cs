namespace ProtectorNet.Notifications
{
    /// <summary>
    /// Short tag strings attached to notifications. Changing a value changes the tag that other
    /// components see.
    /// </summary>
    public static class NotificationMetadata
    {
        /// <summary>
        /// Alert about something. State means: manifestation 
        /// Example of usage: "User.Attention", "Reader.NoConnection"
        /// </summary>
        public const string ALERT = "ALRT";

        /// <summary>
        /// Need operator attention (ack)
        /// </summary>
        public const string REQUIRES_ACK = "ACK";

        /// <summary>
        /// State that resolve bad state
        /// </summary>
        public const string POSITIVE = "PSTV";

        /// <summary>
        /// Has attached user image
        /// </summary>
        public const string HAS_USER_IMAGE = "UIMG";

        /// <summary>
        /// Ui customization state. STYLE-ENUM_VALUE - declares color for ui
        /// </summary>
        public const string STYLE = "STYLE-";

        /// <summary>
        /// Has media information (for real time play)
        /// </summary>
        public const string LIVE_CAMERA = "CAMERA";
    }
}

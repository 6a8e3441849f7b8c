/*
 * The categories notification states are grouped under, as the names the notification rules use.
 */
namespace ProtectorNet.Notifications
{
    public static class StateCategories
    {
        /// <summary>
        /// Each value is its constant's own name through nameof, so renaming a constant changes its
        /// string; the StateCategory attributes in StateIds pass plain literals such as
        /// "DOOR_DEVICE", which line up with these only while both spellings stay identical.
        /// </summary>
        public const string ACCESS = nameof(ACCESS);
        public const string ACE = nameof(ACE);
        public const string ALARM = nameof(ALARM);
        public const string APERIO = nameof(APERIO);
        public const string AUTO_OPENER = nameof(AUTO_OPENER);
        public const string CAMERA = nameof(CAMERA);
        public const string DOOR = nameof(DOOR);
        public const string DOOR_DEVICE = nameof(DOOR_DEVICE);
        public const string ELEVATOR = nameof(ELEVATOR);
        public const string IO = nameof(IO);
        public const string PANEL = nameof(PANEL);
        public const string READER = nameof(READER);
    }
}

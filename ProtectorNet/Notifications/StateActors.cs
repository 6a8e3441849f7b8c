/*
 * String names for the kinds of object a notification can involve, such as doors, readers, users
 * and alarm zones.
 */
namespace ProtectorNet.Notifications
{
    public static class StateActors
    {
        public const string PANEL = "PANEL";
        public const string DOOR = "DOOR";
        public const string AREA = "AREA";
        public const string ELEVATOR = "ELEVATOR";
        public const string FLOOR = "FLOOR";
        /// <summary>
        /// Same value as NotificationMetadata.LIVE_CAMERA.
        /// </summary>
        public const string CAMERA = "CAMERA";
        public const string INPUT = "INPUT";
        public const string OUTPUT = "OUTPUT";
        /// <summary>
        /// The value has no underscore, unlike the constant name.
        /// </summary>
        public const string ACTION_PLAN = "ACTIONPLAN";
        public const string READER = "READER";
        public const string USER = "USER";
        public const string CARD = "CARD";
        public const string ALARM_PANEL = "ALARM_PANEL";
        public const string ALARM_PARTITION = "ALARM_PARTITION";
        public const string ALARM_ZONE = "ALARM_ZONE";
    }
}

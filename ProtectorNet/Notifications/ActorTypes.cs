/*
 * The actor kinds a notification state can be reported for, as the names the notification rules use.
 */
namespace ProtectorNet.Notifications
{
    /// <summary>
    /// Each constant's value is its own identifier text, so these strings match the case labels in
    /// ExpressionHelper.GetActorVariable exactly. That switch also accepts ACTIONPLAN, APARTMENT
    /// and ADMINISTRATOR, which have no constant here.
    /// </summary>
    public static class ActorTypes
    {
        /// <summary>
        /// nameof makes each value follow its identifier, so renaming a constant changes the string
        /// it holds. The comparisons against these names are case-sensitive, so a renamed value can
        /// stop matching.
        /// </summary>
        public const string ALARM_PANEL = nameof(ALARM_PANEL);
        public const string ALARM_PARTITION = nameof(ALARM_PARTITION);
        public const string ALARM_SERVER = nameof(ALARM_SERVER);
        public const string ALARM_ZONE = nameof(ALARM_ZONE);
        public const string AREA = nameof(AREA);
        public const string CAMERA = nameof(CAMERA);
        public const string CAMERA_INTEGRATOR = nameof(CAMERA_INTEGRATOR);
        public const string CAMERA_PROFILE = nameof(CAMERA_PROFILE);
        public const string CARD = nameof(CARD);
        public const string DOOR = nameof(DOOR);
        public const string ELEVATOR = nameof(ELEVATOR);
        public const string FLOOR = nameof(FLOOR);
        public const string INPUT = nameof(INPUT);
        public const string INTERCOM = nameof(INTERCOM);
        public const string OUTPUT = nameof(OUTPUT);
        public const string PANEL = nameof(PANEL);
        public const string READER = nameof(READER);
        public const string RECORDING_STORAGE = nameof(RECORDING_STORAGE);
        public const string USER = nameof(USER);
    }
}

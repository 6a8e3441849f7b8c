namespace ProtectorNet.Alarm.Abstract.Enums
{
    /// <summary>
    /// Alarm arming state
    /// </summary>
    public enum AlarmArmState
    {
        /// <summary>
        /// Alarm system disarmed
        /// </summary>
        Disarmed,
        /// <summary>
        /// Alarm system armed in home mode
        /// </summary>
        Stay,
        /// <summary>
        /// Alarm system armed in away mode
        /// </summary>
        Away,
        /// <summary>
        /// Alarm system armed in basically stay mode but has different zones active. Aka instant mode.
        /// </summary>
        Night
    }
}

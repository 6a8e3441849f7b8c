namespace ProtectorNet.Alarm.Abstract.Enums
{
    /// <summary>
    /// Alarm exit delay state
    /// </summary>
    public enum AlarmExitDelayState
    {
        /// <summary>
        /// Audible exit delay. The system loudly announces the remaining exit delay seconds.
        /// </summary>
        AudibleExitDelay,
        /// <summary>
        /// Audible exit delay with urgency. The system loudly announces the remaining exit delay seconds.
        /// </summary>
        AudibleExitDelayWithUrgency,
        /// <summary>
        /// Infinite exit delay. Mainly used with inovonics wireless systems. Disarm your system to cancel it.
        /// </summary>
        InfiniteExitDelay,
        /// <summary>
        /// Silent exit delay. The system will not announce any exit delay second but controller lcd keypad will show the exit delay message.
        /// </summary>
        SilentExitDelay,
        /// <summary>
        /// Silent exit delay. The system will not announce any exit delay second but controller lcd keypad will show the exit delay message.
        /// </summary>
        SilentExitDelayWithUrgency,
        /// <summary>
        /// Audible exit delay restarted. The system loudly announces the remaining exit delay seconds.
        /// </summary>
        AudibleExitDelayRestarted,
        /// <summary>
        /// Audible exit delay restarted. The system loudly announces the remaining exit delay seconds.
        /// </summary>
        AudibleExitDelayWithUrgencyRestarted,
        /// <summary>
        /// Silent exit delay restarted. Your system will not announce any exit delay countdown but controller lcd keypad will show the exit delay message restarted.
        /// </summary>
        SilentExitDelayRestarted,
        /// <summary>
        /// Silent exit delay restarted. Your system will not announce any exit delay countdown but controller lcd keypad will show the exit delay message restarted.
        /// </summary>
        SilentExitDelayWithUrgencyRestarted
    }
}

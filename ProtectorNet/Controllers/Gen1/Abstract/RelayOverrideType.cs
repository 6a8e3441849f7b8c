namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// Byte codes for setting a relay override. ResumeLastState clears both the schedule and the
    /// override.
    /// </summary>
    public enum RelayOverrideType : byte
    {
        /// <summary>
        ///     <para lang="en">turn output off</para>
        /// </summary>
        Deactivate          = 0x00,
        /// <summary>
        ///     <para lang="en">turn output on</para>
        /// </summary>
        Activate            = 0x01,
        /// <summary>
        ///     <para lang="en">resume last ON/OFF state, clear Schedule/Override</para>
        /// </summary>
        ResumeLastState     = 0x02,
        /// <summary>
        ///     <para lang="en">resume last schedule</para>
        /// </summary>
        ResumeLastSchedule  = 0x03,
        /// <summary>
        ///     <para lang="en">THUS Core: toggle on/off the output</para>
        /// </summary>
        Toggle              = 0x04,
    }
}

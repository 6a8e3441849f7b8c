namespace Valnebex.Web.Silverlight.Core.Interactivity.Media
{
    /// <summary>
    /// Describes choices of possible changes over animation objects
    /// </summary>
    public enum ControlStoryboardOption
    {
        /// <summary>
        /// Animation is stored in the beginning
        /// </summary>
        Play,

        /// <summary>
        /// Animation is stopped from the playback
        /// </summary>
        Stop,

        /// <summary>
        /// If the animation is playing - it is paused and otherwise
        /// Start or resume option
        /// </summary>
        TogglePlayPause,

        /// <summary>
        /// Animation is paused
        /// </summary>
        Pause,

        /// <summary>
        /// Animation is resumed
        /// </summary>
        Resume,

        /// <summary>
        /// Animation is fast-forwarded
        /// </summary>
        SkipToFill
    }
}

namespace Valnebex.Web.Silverlight.Core.Interactivity
{
    /// <summary>
    /// Describes possible lists, which are available to obtain
    /// values from for the certain properties
    /// </summary>
    public enum CustomPropertyValueEditor
    {
        /// <summary>
        /// Value can be obtained from the list of dependent objects
        /// </summary>
        Element,

        /// <summary>
        /// Value can be obtained from the list of action storyboards
        /// </summary>
        Storyboard,

        /// <summary>
        /// Value can be obtained from the list of states
        /// </summary>
        StateName
    }
}

namespace Valnebex.Web.Silverlight.Core.Interactivity.Input
{
    /// <summary>
    /// Describes the key events, fired by the UI components
    /// </summary>
    public enum KeyTriggerFiredOn
    {
        /// <summary>
        /// Key is pressed
        /// </summary>
        KeyDown,

        /// <summary>
        /// Key is released
        /// </summary>
        KeyUp
    }
}

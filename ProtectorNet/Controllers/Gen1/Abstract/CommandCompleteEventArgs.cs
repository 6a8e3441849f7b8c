namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// Arguments for a command completed event.
    /// </summary>
    public class CommandCompleteEventArgs : EventArgs
    {
    }
}

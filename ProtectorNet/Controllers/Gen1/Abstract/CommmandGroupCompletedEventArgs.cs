namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// Arguments for a command group completed event (all commands in a batch completed).
    /// </summary>
    public class CommmandGroupCompletedEventArgs : EventArgs
    {
    }
}

namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// Arguments for a command successful event.
    /// </summary>
    public class CommandSuccessfulEventArgs : EventArgs
    {
    }
}

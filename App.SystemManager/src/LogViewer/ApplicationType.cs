namespace App.SystemManager.LogViewer
{
    /// <summary>
    /// The program whose log is read: the System Manager's own, or one of the web server's.
    /// </summary>
    public enum ApplicationType
    {
        WebServer,
        SystemManager
    }
}

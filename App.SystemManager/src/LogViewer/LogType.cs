namespace App.SystemManager.LogViewer
{
    /// <summary>
    /// A log file of the web server, read as {LogType}.log in its log folder.
    /// </summary>
    public enum LogType
    {
        WebServer
    }
}

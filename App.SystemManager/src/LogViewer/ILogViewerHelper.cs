namespace App.SystemManager.LogViewer
{
    /// <summary>
    /// Reads the log files of the System Manager and of the web server for the log viewer.
    /// </summary>
    public interface ILogViewerHelper
    {
        string FindLogViewerFile(ApplicationType applicationType, LogType? logType, int numberOfLines);
        long FindLogFileLineCount(ApplicationType applicationType, LogType? logType);
        string FindLogFilePath(ApplicationType applicationType, LogType? logType);
    }
}

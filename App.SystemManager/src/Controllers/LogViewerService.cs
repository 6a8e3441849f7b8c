/*
 * Exposes the tail of a chosen application's log file and its total line count through one
 * authenticated endpoint; both values come from a log viewer helper, which reads the file once per
 * value.
 */
namespace App.SystemManager.Controllers
{
  using System.Threading.Tasks;
  using App.SystemManager.LogViewer;
  using Microsoft.AspNetCore.Authorization;
  using Microsoft.AspNetCore.Mvc;

  [Authorize]
  public class LogViewerService : SystemManagerBaseController
  {
    private readonly ILogViewerHelper _logViewerHelper;

    public LogViewerService(ILogViewerHelper logViewerHelper) 
    {
      _logViewerHelper = logViewerHelper;
    }

    /// <summary>
    /// The log type segment is optional; without it the helper receives null for logType.
    /// </summary>
    [HttpGet("/api/Logs/{ApplicationType}/{NumberOfLines}")]
    [HttpGet("/api/Logs/{ApplicationType}/{LogType}/{NumberOfLines}")]
    public async Task<IActionResult> QueryLogs(ApplicationType applicationType, LogType? logType, int numberOfLines)
    {
      string logs = _logViewerHelper.FindLogViewerFile(applicationType, logType, numberOfLines);
      // Counted separately from the excerpt, so a log growing between the two calls can report a
      // count that does not match it.
      long lineCount = _logViewerHelper.FindLogFileLineCount(applicationType, logType);
      return Ok(new LogViewerResponse()
      {
        LogFile = logs,
        LineCount = lineCount
      });
    }

    public class LogViewerResponse
    {
      public string LogFile { get; set; }
      public long LineCount { get; set; }
    }
  }
}

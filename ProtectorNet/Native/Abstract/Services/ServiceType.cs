/*
 * Defines the categories used to select a service and the status values a service can report.
 */
namespace ProtectorNet.Native.Abstract.Services;

public enum ServiceCategory
{
    WebServer,
    SystemManager,
    Database,
    OS,
    SchlageServer,
    RecordingServer
}

public enum ServiceStatus
{
    Unknown,
    Stopped,
    Running,
    Starting,
    Stopping,
    Paused,
    Failed
}

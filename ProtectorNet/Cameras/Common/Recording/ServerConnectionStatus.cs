/*
 * Connection state of a server the web server keeps a session with (a recording server, an alarm
 * server). A recording server whose API version is not accepted is InvalidVersion.
 */
namespace ProtectorNet.Cameras.Common.Recording;

public enum ServerConnectionStatus
{
    Offline,
    Online,
    InvalidVersion
}

/*
 * Connection state of a server the web server keeps a session with (a recording server, an alarm
 * server). A recording server whose API version is not accepted is InvalidVersion, which callers
 * also read as Outdated; Disconnected and Connected are the alarm server's names for Offline and
 * Online.
 */
namespace ProtectorNet.Cameras.Common.Recording;

public enum ServerConnectionStatus
{
    Offline,
    Online,
    InvalidVersion,
    Outdated = InvalidVersion,
    Disconnected = Offline,
    Connected = Online
}

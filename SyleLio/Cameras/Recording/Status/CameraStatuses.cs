/*
 * Status enums reported for cameras, intercom calls and intercom connections.
 */
namespace ProtectorNet.Cameras.Recording.Status
{
    /// <summary>
    /// The first member, Offline, is the default value of this enum.
    /// </summary>
    public enum CameraConnectionStatus
    {
        Offline,
        Error,
        Unauthorized,
        Online,
        Idle,
        Recording
    }

    public enum IntercomCallStatus
    {
        Idle,
        Ringing,
        Active
    }

    public enum IntercomConnectionStatus
    {
        Offline,
        Online,
        Unauthorized
    }
}

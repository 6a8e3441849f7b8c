/*
 * Why a device rejected a camera setting (RecordingHub.ConfigValidationError). The server sends the
 * number; the hub passes it on to the administrators.
 */
namespace ProtectorNet.Cameras.Recording
{
    public enum SOAPValidationReason
    {
    }
}

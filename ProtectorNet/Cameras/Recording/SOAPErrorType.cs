/*
 * Kind of failure a recording server reports for a camera configuration call it made on the device
 * (RecordingHub.ConfigSOAPError). The server sends the number; the hub passes on its name.
 */
namespace ProtectorNet.Cameras.Recording
{
    public enum SOAPErrorType
    {
    }
}

/*
 * Result of a test peer connection: a status, an optional message and an optional answer.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public class TestPeerConnectionResponse
    {
        public CommandResult Result { get; set; }
        public string? Message { get; set; }
        public string? Answer { get; set; }
    }
}

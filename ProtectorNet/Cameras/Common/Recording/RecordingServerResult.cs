/*
 * Generic reply to a recording server command: a status, a message and an optional Id.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public class RecordingServerResult
    {
        public CommandResult Result { get; set; }
        public string Message { get; set; }
        public string? Id { get; set; }
    }
}

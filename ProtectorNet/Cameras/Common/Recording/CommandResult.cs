/*
 * Outcome of a command sent to a recording server; Successful is the same value as Success.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public enum CommandResult
    {
        Success,
        Successful = Success
    }
}

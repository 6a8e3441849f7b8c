/*
 * Reports one step's outcome; the private init setters mean instances come only from Ok or Fail.
 */
namespace ProtectorNet.Lockset.Abstract.Models;

public sealed class StepResult
{
    public bool Success { get; private init; }
    public string? ErrorCode { get; private init; }
    public string? Message { get; private init; }
    public Exception? Exception { get; private init; }

    public static StepResult Ok(string? message = null)
        => new() { Success = true, Message = message };

    /// <summary>
    /// A failure always passes an error code, while the message and exception are optional.
    /// </summary>
    public static StepResult Fail(string errorCode, string? message = null, Exception? ex = null)
        => new() { Success = false, ErrorCode = errorCode, Message = message, Exception = ex };
}

/*
 * A queued job: scope key, kind label, async body taking services and a token, priority and
 * correlation id.
 */
namespace ProtectorNet.Utilities.Queueing
{

  public enum WorkPriority { High, Normal }

  public sealed record ScopedWorkItem(
      string ScopeKey,
      string Kind,
      Func<IServiceProvider, CancellationToken, Task> ExecuteAsync,
      WorkPriority Priority = WorkPriority.Normal,
      string? CorrelationId = null);

}

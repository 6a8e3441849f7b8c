/*
 * Contract for starting, feeding and stopping the per-key work queue.
 */
namespace ProtectorNet.Utilities.Queueing
{
  public interface IScopedWorkQueue
  {
    void Start(CancellationToken ct);

    void Enqueue(ScopedWorkItem item);

    Task StopAsync();
  }


}

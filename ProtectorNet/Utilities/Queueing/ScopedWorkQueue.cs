/*
 * Queues work items per scope key, and each key owns an unbounded channel drained by a single
 * consumer task created on that key's first Enqueue; an idle key's entry and consumer are retired
 * and recreated on its next Enqueue. Items for one key therefore run in order, one
 * at a time, while a shared semaphore limits how many keys run an item at once. Each item gets its
 * own DI scope, and a failure is logged without stopping the consumer. StopAsync completes every
 * channel and waits for the consumers to drain.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Threading.Channels;


namespace ProtectorNet.Utilities.Queueing
{

  public sealed class ScopedWorkQueue : IScopedWorkQueue {

    private readonly ILogger<ScopedWorkQueue> _logger;
    private readonly IServiceScopeFactory _scopeFactory;

    // one unbounded channel per scope
    private readonly ConcurrentDictionary<string, ScopeState> _scopes = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Per-key state: the channel, a 0/1 flag that claims the consumer start, and the consumer
    /// task.
    /// </summary>
    private sealed class ScopeState {
      public Channel<ScopedWorkItem> WorkChannel { get; } =
          Channel.CreateUnbounded<ScopedWorkItem>(new UnboundedChannelOptions { SingleReader = true, SingleWriter = false });

      public int Started;
      public bool Retired;
      public Task? ConsumerTask;
    }

    // cap = max scopes processed in parallel
    private readonly SemaphoreSlim _globalConcurrency;
    /// <summary>
    /// Start sets this to 1; Enqueue reads it to decide whether new consumers get the stop token.
    /// </summary>
    private int _started;

    private CancellationToken _stopToken = CancellationToken.None;

    public ScopedWorkQueue(
      int maxParallelScopes,
      ILogger<ScopedWorkQueue> logger,
      IServiceScopeFactory scopeFactory) {

      _globalConcurrency = new SemaphoreSlim(maxParallelScopes);
      _logger = logger;
      _scopeFactory = scopeFactory;
    }

    public void Start(CancellationToken ct) {
      _stopToken = ct;
      Interlocked.Exchange(ref _started, 1);
    }

    public void Enqueue(ScopedWorkItem item) {
      while (true) {
      var state = _scopes.GetOrAdd(item.ScopeKey, _ => new ScopeState());

      // Only the caller that flips Started from 0 to 1 starts the consumer, so concurrent Enqueue
      // calls for one key never create two readers.
      if (Interlocked.CompareExchange(ref state.Started, 1, 0) == 0) {
        // CompareExchange with equal values only reads the flag; consumers created before Start
        // get CancellationToken.None.
        var token = Interlocked.CompareExchange(ref _started, 1, 1) == 1 ? _stopToken : CancellationToken.None;
        state.ConsumerTask = ConsumeScopeAsync(item.ScopeKey, state, token);
      }
      // An unbounded channel refuses writes only after it is completed, as happens in StopAsync.
      lock (state) {
        if (state.Retired)
          continue;
        if (!state.WorkChannel.Writer.TryWrite(item))
          throw new InvalidOperationException("Queue write failed.");
      }
      return;
      }
    }

    public async Task StopAsync() {
      // Complete channels so consumers can finish after draining remaining items.
      foreach (var kv in _scopes)
        kv.Value.WorkChannel.Writer.TryComplete();

      var tasks = _scopes.Values.Select(s => s.ConsumerTask).Where(t => t != null).Cast<Task>().ToArray();
      if (tasks.Length > 0)
        await Task.WhenAll(tasks);
    }

    private async Task ConsumeScopeAsync(string scopeKey, ScopeState state, CancellationToken ct) {

      var reader = state.WorkChannel.Reader;
      try {
        // WaitToReadAsync returns false once the channel is completed and empty, which ends the
        // loop.
        while (await reader.WaitToReadAsync(ct).ConfigureAwait(false)) {
          while (reader.TryRead(out var item)) {

            bool semaphoreTaken = false;
            try {
              // Global gate: max N scopes executing at the same time
              await _globalConcurrency.WaitAsync(ct).ConfigureAwait(false);
              semaphoreTaken = true;

              using var scope = _scopeFactory.CreateScope();
              await item.ExecuteAsync(scope.ServiceProvider, ct).ConfigureAwait(false);

            } catch (OperationCanceledException) when (ct.IsCancellationRequested) {
              // expected during shutdown
              return;
            } catch (Exception ex) {
              _logger.LogError(ex,"ScopedWorkItem failed. Scope={ScopeKey} Kind={Kind} CorrelationId={CorrelationId}",scopeKey, item.Kind, item.CorrelationId);
            } finally {
              // The semaphore is released only if the wait succeeded, so a cancelled wait does not
              // raise the count.
              if (semaphoreTaken)
                _globalConcurrency.Release();
            }
          }

          // Retire once idle; Enqueue writes under the same lock, so no item is left unread.
          lock (state) {
            if (!reader.TryPeek(out _)) {
              state.Retired = true;
              _scopes.TryRemove(new KeyValuePair<string, ScopeState>(scopeKey, state));
              return;
            }
          }
        }
      } catch (OperationCanceledException) when (ct.IsCancellationRequested) {
        // expected
      } catch (Exception ex) {
        _logger.LogError(ex, "Scope consumer crashed. Scope={ScopeKey}", scopeKey);
      }
    }
  }
}

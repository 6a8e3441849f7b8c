/*
 * Computes retry delays that double on each attempt, from a minimum (5 seconds by default) up to a
 * cap (10 minutes by default).
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Execution;

public sealed class ExponentialBackoffPolicy : IBackoffPolicy
{
    private readonly TimeSpan _min;
    private readonly TimeSpan _max;

    public ExponentialBackoffPolicy(TimeSpan? min = null, TimeSpan? max = null)
    {
        _min = min ?? TimeSpan.FromSeconds(5);
        _max = max ?? TimeSpan.FromMinutes(10);
    }

    public TimeSpan GetDelay(int attempt)
    {
        // 1 => min, 2 => 2*min, 3 => 4*min...
        if (attempt < 1) attempt = 1;

        // With the defaults, attempt 3 gives 5 × 2² = 20 s, and attempt 8 would give 640 s, which
        // is capped to 600 s.
        var seconds = Math.Min(_max.TotalSeconds, _min.TotalSeconds * Math.Pow(2, attempt - 1));
        return TimeSpan.FromSeconds(seconds);
    }
}

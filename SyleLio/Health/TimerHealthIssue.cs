/*
 * Polls a tenant's health check on a System.Timers.Timer: each tick runs the abstract RefreshAsync
 * and stamps LastCheck when it completes. UpdateTimerInterval takes the tick interval from the
 * tenant's settings for this issue type, and StartAsync calls it before starting the timer.
 * StopAsync only stops the timer and Dispose releases it. UpdateStatus stores the status, value
 * and change time and raises Changed only when the status differs.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Health.Abstract;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace ProtectorNet.Health;
public abstract class TimerHealthIssue : IHealthIssue, IDisposable
{
    public event EventHandler<HealthIssueChangedEventArgs> Changed;
    protected readonly IServiceProvider _serviceProvider;
    protected readonly IHealthSettingsManager _settingsManager;
    public abstract HealthIssueType Type { get; }
    public abstract HealthIssueSource Source { get; }
    public Guid TenantId { get; protected set; }
    public DateTime? LastChange { get; private set; }
    public DateTime? LastCheck { get; protected set; }
    public HealthStatus? Status { get; private set; }
    public string Value { get; private set; }
    protected readonly System.Timers.Timer _timer = new();
    /// <summary>
    /// This is an async void handler, so nothing awaits it. Any exception from RefreshAsync is
    /// swallowed here, which leaves LastCheck at the last successful refresh while the timer goes
    /// on firing.
    /// </summary>
    private async void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        try
        {
            await RefreshAsync();
            LastCheck = DateTime.UtcNow;
        }
        catch
        {
        }
    }
    public TimerHealthIssue(IServiceProvider serviceProvider, Guid tenantId)
    {
        _serviceProvider = serviceProvider;
        _settingsManager = _serviceProvider.GetRequiredService<IHealthSettingsManager>();
        TenantId = tenantId;
        // The handler is attached once here, so repeated StartAsync and StopAsync calls only
        // switch the timer on and off without stacking handlers.
        _timer.Elapsed += _timer_Elapsed;
    }
    public Task StartAsync()
    {
        // The timer starts only when settings exist, after the interval is refreshed from them;
        // otherwise StartAsync leaves it stopped.
        UpdateTimerInterval();
        if (TryGetSettings(out _))
            _timer.Start();
        return Task.CompletedTask;
    }
    public Task StopAsync()
    {
        _timer.Stop();
        return Task.CompletedTask;
    }
    public bool TryGetSettings(out IHealthSettings settings) => _settingsManager.TryGetSettings(TenantId, Type, out settings);
    /// <summary>
    /// Status starts null, so the first call records its status and raises Changed. Repeating the
    /// current status returns false and keeps the old Value.
    /// </summary>
    public bool UpdateStatus(HealthStatus status, string value)
    {
        if (Status == status)
            return false;
        var oldStatus = Status;
        Status = status;
        LastChange = DateTime.UtcNow;
        Value = value;
        Changed?.Invoke(this, new()
        {
            OldStatus = oldStatus,
            NewStatus = Status.Value,
            Type = Type,
            Value = value
        });
        return true;
    }
    public void Dispose()
    {
        _timer.Dispose();
    }
    public abstract Task RefreshAsync();
    public abstract string GetLocalizedMessage(CultureInfo culture = null);
    public abstract string GetLocalizedMessage(string value, CultureInfo culture = null);
    public bool UpdateTimerInterval()
    {
        // Without settings the timer keeps whatever interval it already has, and the method
        // returns false.
        if (!_settingsManager.TryGetSettings(TenantId, Type, out var settings))
            return false;
        // A null Interval falls back to 60000 ms. For example, a 30-second Interval gives 30000.
        // If the timer already runs at 30000, the method returns false and leaves the timer
        // untouched.
        var interval = settings.Interval?.TotalMilliseconds ?? 60000;
        if (interval != _timer.Interval)
        {
            _timer.Interval = interval;
            return true;
        }
        else return false;
    }
}

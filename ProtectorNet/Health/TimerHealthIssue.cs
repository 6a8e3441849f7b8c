/*
 * Base for health issues that are polled on a timer. The interval comes from the tenant's settings
 * for this issue type. Each tick calls the subclass's RefreshAsync and records LastCheck, and
 * UpdateStatus raises Changed only when the status differs from the previous one.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Health.Abstract;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;
using System.Timers;

namespace ProtectorNet.Health;

public abstract class TimerHealthIssue : IHealthIssue, IDisposable
{
    protected readonly IServiceProvider _serviceProvider;
    protected readonly IHealthSettingsManager _settingsManager;
    protected readonly Timer _timer = new Timer();

    public abstract HealthIssueType Type { get; }
    public abstract HealthIssueSource Source { get; }
    public event EventHandler<HealthIssueChangedEventArgs> Changed;

    public Guid TenantId { get; protected set; }
    public DateTime? LastChange { get; private set; }
    public DateTime? LastCheck { get; protected set; }
    public HealthStatus? Status { get; private set; }
    public string Value { get; private set; }

    public TimerHealthIssue(IServiceProvider serviceProvider, Guid tenantId)
    {
        _serviceProvider = serviceProvider;
        _settingsManager = _serviceProvider.GetRequiredService<IHealthSettingsManager>();
        TenantId = tenantId;

        _timer.Elapsed += _timer_Elapsed;
    }

    public Task StartAsync()
    {
        // The timer starts only when settings exist; without settings the
        // issue is refreshed only when RefreshAsync is called from outside.
        UpdateTimerInterval();
        if(TryGetSettings(out _))
            _timer.Start();

        return Task.CompletedTask;
    }

    public Task StopAsync()
    {
        _timer.Stop();

        return Task.CompletedTask;
    }

    public bool TryGetSettings(out IHealthSettings settings)
    {
        return _settingsManager.TryGetSettings(TenantId, Type, out settings);
    }

    /// <summary>
    /// An unchanged status returns false without storing the new value; the first report raises
    /// Changed with OldStatus null.
    /// </summary>
    public bool UpdateStatus(HealthStatus status, string value)
    {
        if (Status == status)
            return false;

        var oldStatus = Status;

        Status = status;
        LastChange = DateTime.UtcNow;
        Value = value;

        Changed?.Invoke(this, new HealthIssueChangedEventArgs
        {
            OldStatus = oldStatus,
            NewStatus = Status.Value,
            Type = Type,
            Value = value
        });

        return true;
    }

    public abstract Task RefreshAsync();
    public abstract string GetLocalizedMessage(CultureInfo culture = null, IAdminSession session = null);
    public abstract string GetLocalizedMessage(string value, CultureInfo culture = null, IAdminSession session = null);

    /// <summary>
    /// Exceptions from RefreshAsync are discarded and LastCheck is then left unchanged, so it marks
    /// the last successful refresh.
    /// </summary>
    private async void _timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        try
        {
            await RefreshAsync();
            LastCheck = DateTime.UtcNow;
        }
        catch { }
    }

    public void Dispose()
    {
        _timer.Dispose();
    }

    public bool UpdateTimerInterval()
    {
        if (!_settingsManager.TryGetSettings(TenantId, Type, out var settings))
            return false;

        // A missing interval defaults to one minute, e.g. null gives 60,000 ms and a five-minute
        // setting gives 300,000 ms.
        var interval = settings.Interval?.TotalMilliseconds ?? TimeSpan.FromMinutes(1).TotalMilliseconds;

        // Returns true only when the interval was changed; changing it on a running timer restarts
        // the countdown.
        if (interval != _timer.Interval)
        {
            _timer.Interval = interval;
            return true;
        }

        return false;
    }
}

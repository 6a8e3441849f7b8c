/*
 * Base for health issues driven by status tracker events rather than polling. StartAsync
 * subscribes OnStatus to each status id given to the constructor, and StopAsync removes those
 * subscriptions. Subclasses evaluate events in OnStatus and RefreshAsync and report through
 * UpdateStatus, which raises Changed only when the status really changes.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace ProtectorNet.Health;

public abstract class StatusHealthIssue : IHealthIssue
{
    protected readonly IServiceProvider _serviceProvider;
    protected readonly IHealthSettingsManager _settingsManager;
    protected readonly IStatusTracker _statusTracker;
    protected readonly string[] _statusProps;

    public abstract HealthIssueType Type { get; }
    public abstract HealthIssueSource Source { get; }
    public event EventHandler<HealthIssueChangedEventArgs> Changed;

    public Guid TenantId { get; protected set; }
    public DateTime? LastChange { get; protected set; }
    public DateTime? LastCheck { get; private set; }
    public HealthStatus? Status { get; private set; }
    public string Value { get; private set; }

    public StatusHealthIssue(IServiceProvider serviceProvider, Guid tenantId, params string[] statusProps)
    {
        _serviceProvider = serviceProvider;
        _settingsManager = _serviceProvider.GetRequiredService<IHealthSettingsManager>();
        _statusTracker = serviceProvider.GetRequiredService<IStatusTracker>();
        TenantId = tenantId;

        // A null array becomes empty, so start and stop then subscribe to nothing.
        _statusProps = statusProps ?? Array.Empty<string>();
    }

    public Task StartAsync()
    {
        foreach (var x in _statusProps)
            _statusTracker.SubscribeToStatusId(x, OnStatus);

        return Task.CompletedTask;
    }

    public Task StopAsync()
    {
        // Unsubscribing passes the same method group, which forms an equal delegate for this
        // instance, so the earlier subscriptions are matched.
        foreach (var x in _statusProps)
            _statusTracker.UnsubscribeToStatusId(x, OnStatus);

        return Task.CompletedTask;
    }

    public bool TryGetSettings(out IHealthSettings settings)
    {
        return _settingsManager.TryGetSettings(TenantId, Type, out settings);
    }

    /// <summary>
    /// Returns false and keeps the old Value when the status is unchanged, even if the value
    /// differs. The first report always raises Changed, with OldStatus null.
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
    protected abstract void OnStatus(IStatusEntity entity, StatusChangedEventArgs status);
}

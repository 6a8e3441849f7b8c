/*
 * Turns status-tracker notifications into a tenant's health state. StartAsync hands the abstract
 * OnStatus handler to the status tracker for one status id, and StopAsync passes the same handler
 * back to unsubscribe. Subclasses interpret each status entity in OnStatus and report through
 * UpdateStatus, which stores the status, value and change time and raises Changed only when the
 * status differs. Settings are looked up per tenant and issue type through the health settings
 * manager resolved in the constructor.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace ProtectorNet.Health;
public abstract class StatusHealthIssue : IHealthIssue
{
    protected readonly IServiceProvider _serviceProvider;
    protected readonly IHealthSettingsManager _settingsManager;
    protected readonly IStatusTracker _statusTracker;
    protected readonly string _statusProp;
    public abstract HealthIssueType Type { get; }
    public abstract HealthIssueSource Source { get; }
    public Guid TenantId { get; protected set; }
    public DateTime? LastChange { get; protected set; }
    public DateTime? LastCheck { get; private set; }
    public HealthStatus? Status { get; private set; }
    public string Value { get; private set; }
    public event EventHandler<HealthIssueChangedEventArgs> Changed;
    public StatusHealthIssue(IServiceProvider serviceProvider, Guid tenantId, string statusProp)
    {
        _serviceProvider = serviceProvider;
        // GetRequiredService throws when a service is not registered, so a missing settings
        // manager or status tracker fails at construction rather than on first use.
        _settingsManager = _serviceProvider.GetRequiredService<IHealthSettingsManager>();
        _statusTracker = serviceProvider.GetRequiredService<IStatusTracker>();
        TenantId = tenantId;
        _statusProp = statusProp;
    }
    public Task StartAsync()
    {
        _statusTracker.SubscribeToStatusId(_statusProp, OnStatus);
        return Task.CompletedTask;
    }
    public Task StopAsync()
    {
        _statusTracker.UnsubscribeToStatusId(_statusProp, OnStatus);
        return Task.CompletedTask;
    }
    public bool TryGetSettings(out IHealthSettings settings) => _settingsManager.TryGetSettings(TenantId, Type, out settings);
    /// <summary>
    /// Status starts null, so the first call records its status and raises Changed. A later call
    /// with the same status returns false and keeps the old Value even if the new value differs.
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
    public abstract Task RefreshAsync();
    public abstract string GetLocalizedMessage(CultureInfo culture = null);
    public abstract string GetLocalizedMessage(string value, CultureInfo culture = null);
    protected abstract void OnStatus(IStatusEntity entity, StatusChangedEventArgs status);
}

/*
 * Contract for a listener bound to one tenant and one config. It feeds raw events to a callback
 * between StartAsync and StopAsync, and normalization happens elsewhere.
 */
using System;

namespace ProtectorNet.Lockset.Abstract.Events;

/// <summary>
/// Harici sistemlerden gelen akışları dinler ham verileri <see cref="RawIntegrationEvent"/> olarak paylaşır. Normalizasyon süreci bu rolün dışındadır.
/// </summary>
public interface IIntegrationEventSource
{
    IntegrationKey IntegrationKey { get; }

    Guid TenantId { get; }

    int ConfigId { get; }

    Task StartAsync(Func<RawIntegrationEvent, CancellationToken, Task> onEvent, CancellationToken ct);

    Task StopAsync(CancellationToken ct);
}

/*
 * Immutable record for one vendor event before normalization. It carries the tenant, integration,
 * source, topic, JSON payload and time, plus optional external and correlation ids.
 */
using System;

namespace ProtectorNet.Lockset.Abstract.Events;

public sealed record RawIntegrationEvent(
    Guid TenantId,
    IntegrationKey IntegrationKey,
    string Source,
    string Topic,
    string PayloadJson,
    DateTime OccurredAt,
    string? ExternalEventId = null,
    string? GatewayExternalId = null,
    string? LocksetExternalId = null,
    string? CorrelationId = null
);

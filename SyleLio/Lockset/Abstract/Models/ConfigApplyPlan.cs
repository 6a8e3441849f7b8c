/*
 * Describes one planned configuration push, with tenant, queue and operation ids, the target
 * gateway and lockset, the desired hash and JSON payloads.
 */
using System;

namespace ProtectorNet.Lockset.Abstract.Models;

public sealed record ConfigApplyPlan(
    Guid TenantId,
    int QueueItemId,
    int IntegrationConfigId,
    IntegrationKey IntegrationKey,
    string GatewayExternalId,
    string LocksetExternalId,
    int OperationId,
    int OperationItemId,
    string DesiredHash,
    string ConfigJson,
    string? BodyJson = null
);

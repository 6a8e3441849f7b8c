/*
 * Holds normal and fast refresh intervals plus timeouts for gateway and lock status, with an
 * optional hybrid fallback interval.
 */
using System;

namespace ProtectorNet.Lockset.Abstract.Status;

public sealed record StatusRefreshConfig(
    StatusMode Mode,
    TimeSpan GatewayNormal,
    TimeSpan GatewayFast,
    TimeSpan LockNormal,
    TimeSpan LockFast,
    TimeSpan GatewayTimeout,
    TimeSpan LockTimeout,
    TimeSpan? HybridFallbackInterval = null
);

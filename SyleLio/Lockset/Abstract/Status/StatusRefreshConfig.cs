/*
 * How a provider's gateway and lock status is kept fresh: the mode, the push timeout, the fallback
 * poll and resend intervals, the status timeout, the system devices' refresh, the cycle tick and an
 * optional login retry interval.
 */
using System;

namespace ProtectorNet.Lockset.Abstract.Status;

public sealed record StatusRefreshConfig
{
    public StatusRefreshConfig(StatusMode mode, TimeSpan pushTimeout, TimeSpan fallbackPollHz, TimeSpan resendEvery, TimeSpan statusTimeout,
        TimeSpan systemDevicesRefreshInterval, TimeSpan cycleTick, TimeSpan? loginRetryEvery)
    {
        Mode = mode;
        PushTimeout = pushTimeout;
        FallbackPollHz = fallbackPollHz;
        ResendEvery = resendEvery;
        StatusTimeout = statusTimeout;
        SystemDevicesRefreshInterval = systemDevicesRefreshInterval;
        CycleTick = cycleTick;
        LoginRetryEvery = loginRetryEvery;
    }

    public StatusMode Mode { get; }
    public TimeSpan PushTimeout { get; }
    public TimeSpan FallbackPollHz { get; }
    public TimeSpan ResendEvery { get; }
    public TimeSpan StatusTimeout { get; }
    public TimeSpan SystemDevicesRefreshInterval { get; }
    public TimeSpan CycleTick { get; }
    public TimeSpan? LoginRetryEvery { get; }
}

/*
 * Returns the status-refresh timing for an integration provider: one recognised key gets
 * push-with-heartbeat and fallback polling on second-scale intervals, and every other key falls
 * back to plain polling with ten-minute intervals.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Status;

namespace ProtectorNet.Lockset.IntegrationWorker.Status;

public sealed class DefaultStatusRefreshConfigProvider : IStatusRefreshConfigProvider
{
    public StatusRefreshConfig Get(IntegrationKey provider)
    {
        // The key is cast to string and compared with ==, which is an ordinal, case-sensitive
        // match, so any other spelling takes the poll default.
        if ((string)provider == "Dorma")
        {
            return new StatusRefreshConfig(
                mode: StatusMode.PushHeartbeatFallbackPoll,

                pushTimeout: TimeSpan.FromSeconds(180),
                fallbackPollHz: TimeSpan.FromSeconds(90),
                resendEvery: TimeSpan.FromSeconds(90),
                statusTimeout: TimeSpan.FromSeconds(15),

                systemDevicesRefreshInterval: TimeSpan.FromSeconds(15),
                cycleTick: TimeSpan.FromSeconds(25),
                loginRetryEvery: null
            );
        }

        // default: Poll
        return new StatusRefreshConfig(
            mode: StatusMode.Poll,

            pushTimeout: TimeSpan.FromMinutes(10),
            fallbackPollHz: TimeSpan.FromMinutes(10),
            resendEvery: TimeSpan.FromMinutes(10),
            statusTimeout: TimeSpan.FromMinutes(10),

            systemDevicesRefreshInterval: TimeSpan.Zero,
            cycleTick: TimeSpan.Zero,
            loginRetryEvery: null
        );
    }
}

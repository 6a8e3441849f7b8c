/*
 * Declares timer control: two parameterless start calls and two set calls keyed by tenant Guid.
 */
using System;

namespace ProtectorNet.STID.Server
{
    public interface IStidTimerServer
    {
        void SetOrangeTimer(Guid tenantId);
        void StartVisitorPassTimer();
        void SetVisitorTimer(Guid tenantId);
        void StartActivateOrangeCredentialsTimer();
    }
}

/*
 * Declares timer calls: two set a timer for one tenant id, and two take no arguments.
 */
using System;

namespace ProtectorNet.STID.Server
{
    public interface IStidTimerServer
    {
        public void SetOrangeTimer(Guid tenantId);
        public void StartVisitorPassTimer();
        public void SetVisitorTimer(Guid tenantId);
        public void StartActivateOrangeCredentialsTimer();
    }
}

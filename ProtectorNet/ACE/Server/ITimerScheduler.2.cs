/*
 * Schedules an action plan trigger for a tenant and cancels scheduled work by string id.
 */
using ProtectorNet.Db;

namespace ProtectorNet.ACE.Server
{
    public interface ITimerScheduler
    {
        void Schedule(Guid tenantId, ActionPlanTrigger trigger);
        void Cancel(string id);
    }
}

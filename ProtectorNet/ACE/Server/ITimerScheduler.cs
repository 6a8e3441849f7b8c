/*
 * Schedules timer action-plan triggers per tenant and cancels them by string id.
 */
namespace ProtectorNet.ACE.Server;

using ProtectorNet.Db;

public interface ITimerScheduler
{
    void Schedule(Guid tenantId, ActionPlanTrigger trigger);
    void Cancel(string id);
}

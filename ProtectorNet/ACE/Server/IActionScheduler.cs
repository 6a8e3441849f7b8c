/*
 * Queues either a whole action plan or a single action for a tenant and customer, usually within a
 * partition.
 */
namespace ProtectorNet.ACE.Server;

using ProtectorNet.ACE.Abstract;

public interface IActionScheduler
{
    void Start();
    void Stop();

    Task ScheduleAction(Guid tenantId, int customerId, int partitionId, IExecutableActionPlan actionPlan, IActionContext context);
    Task ScheduleAction(Guid tenantId, int customerId, int partitionId, IExecutableAction action, IActionContext context);
    /// <summary>
    /// This overload has no partition id and accepts only whole plans.
    /// </summary>
    Task ScheduleAction(Guid tenantId, int customerId, IExecutableActionPlan actionPlan, IActionContext context);
}

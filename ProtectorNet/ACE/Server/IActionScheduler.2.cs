/*
 * Started and stopped as a whole; schedules either a full executable plan or a single action with
 * its context, per tenant, customer and partition.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;

namespace ProtectorNet.ACE.Server
{
    public interface IActionScheduler
    {
        void Start();
        void Stop();
        Task ScheduleAction(Guid tenantId, int customerId, int partitionId, IExecutableActionPlan actionPlan, IActionContext context);
        Task ScheduleAction(Guid tenantId, int customerId, int partitionId, IExecutableAction action, IActionContext context);
    }
}

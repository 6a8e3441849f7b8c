/*
 * Sink for action plan log events. Every method is asynchronous and carries customer and partition
 * ids, and all but ActionPlanInvalid also take the running IActionContext. ActionPlanInvalid takes
 * a tenant id and the rejected plan instead, so a plan can be reported without a running context.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Abstract
{
    public interface ILinkingLoggingManager
    {
        Task ActionPlanStarted(IActionContext context, int customerId, int partitionId);
        Task ActionPlanFinished(IActionContext context, int customerId, int partitionId);
        Task ActionPlanInvalid(Guid tenantId, int customerId, int partitionId, IActionPlan invalidPlan, string message);
        Task MessageDebug(IActionContext context, int customerId, int partitionId, string message);
        Task MessageSuccess(IActionContext context, int customerId, int partitionId, string message);
        Task MessageInfo(IActionContext context, int customerId, int partitionId, string message);
        Task MessageError(IActionContext context, int customerId, int partitionId, string message); 
    }
}

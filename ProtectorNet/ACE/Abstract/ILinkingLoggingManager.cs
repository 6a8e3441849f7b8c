/*
 * Sink for action plan logs: the start and end of a run, and messages at four levels, each given a
 * context plus customer and partition ids.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Abstract
{
    public interface ILinkingLoggingManager
    {

        Task ActionPlanStarted(IActionContext context, int customerId, int partitionId);

        Task ActionPlanFinished(IActionContext context, int customerId, int partitionId);

        /// <summary>
        /// Reporting an invalid plan takes a tenant id and the plan instead of a context. This
        /// overload has no partition id; the next one adds it.
        /// </summary>
        Task ActionPlanInvalid(Guid tenantId, int customerId, IActionPlan invalidPlan, string message);

        Task ActionPlanInvalid(Guid tenantId, int customerId,int partitionId, IActionPlan invalidPlan, string message);

        Task MessageDebug(IActionContext context, int customerId, int partitionId, string message);

        Task MessageSuccess(IActionContext context, int customerId, int partitionId, string message);

        Task MessageInfo(IActionContext context, int customerId, int partitionId, string message);

        Task MessageError(IActionContext context, int customerId, int partitionId, string message);


    }

}

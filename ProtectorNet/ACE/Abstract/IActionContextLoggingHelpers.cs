/*
 * Extension methods on IActionContext that pass plan start and end events and log messages to the
 * context's LoggingManager, awaiting each call. The customer and partition ids come from the
 * caller, not from the context's own CustomerId and PartitionId. Messages about a single action
 * are built from LinkingMessages format strings.
 */
using ProtectorNet.Lang;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Abstract
{
    public static class IActionContextLoggingHelpers
    {
        public static async Task LogStartActionPlan(this IActionContext context, int customerId, int partitionId)
        {
            await context.LoggingManager.ActionPlanStarted(context, customerId, partitionId);
        }

        public static async Task LogEndActionPlan(this IActionContext context, int customerId, int partitionId)
        {
            await context.LoggingManager.ActionPlanFinished(context, customerId, partitionId);
        }

        public static async Task LogDebug(this IActionContext context, int customerId, int partitionId, string message)
        {
            await context.LoggingManager.MessageDebug(context, customerId, partitionId, message);
        }

        public static async Task LogInfo(this IActionContext context, int customerId, int partitionId, string message)
        {
            await context.LoggingManager.MessageInfo(context, customerId, partitionId, message);
        }

        public static async Task LogError(this IActionContext context, int customerId, int partitionId, string message)
        {
            await context.LoggingManager.MessageError(context, customerId, partitionId, message);
        }

        public static async Task LogActionStarted(this IActionContext context, int customerId, int partitionId, IExecutableActionPlan actionPlan, IExecutableAction action)
        {
            // Type.ToString gives the full type name, and taking the last piece after splitting on
            // dots keeps only the short name, so a type named A.B.SendEmail is logged as
            // SendEmail. The plan name and this short name are the first two format arguments.
            await context.LoggingManager.MessageDebug(context, customerId, partitionId, string.Format(LinkingMessages.ActionPlanActionStart, actionPlan.Name, action.ActionType.ToString().Split('.').Last()));
        }

        public static async Task LogActionSuccess(this IActionContext context, int customerId, int partitionId, IExecutableActionPlan actionPlan, IExecutableAction action, long timeTaken)
        {
            await context.LoggingManager.MessageDebug(context, customerId, partitionId, string.Format(LinkingMessages.ActionPlanActionSuccessEnd, actionPlan.Name, action.ActionType.ToString().Split('.').Last(), timeTaken));
        }

        public static async Task LogActionFailed(this IActionContext context, int customerId, int partitionId, IExecutableActionPlan actionPlan, IExecutableAction action, long timeTaken, string reason)
        {
            // Failures go to the error channel rather than debug. The reason is the fourth format
            // argument, after the plan name, the short action name and the time taken.
            await context.LoggingManager.MessageError(context, customerId, partitionId, string.Format(LinkingMessages.ActionPlanActionFailEnd, actionPlan.Name, action.ActionType.ToString().Split('.').Last(), timeTaken, reason));
        }

    }
}

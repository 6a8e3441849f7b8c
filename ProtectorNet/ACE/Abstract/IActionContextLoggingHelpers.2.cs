/*
 * Extension methods on IActionContext that forward plan and action log events to the context's
 * LoggingManager, passing the context itself together with customer and partition ids.
 * Action-level helpers build their text from LinkingMessages format strings, using the plan name
 * and the short type name of the action. Each helper awaits the manager call, so callers see its
 * completion and any exception it raises.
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

        /// <summary>
        /// The ids come from the arguments, not from context.CustomerId or context.PartitionId, so
        /// callers choose which ids get logged.
        /// </summary>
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
            // Type.ToString gives the full name; splitting on '.' and taking the last piece keeps
            // only the simple name, so A.B.Foo becomes Foo.
            await context.LoggingManager.MessageDebug(context, customerId, partitionId, string.Format(LinkingMessages.ActionPlanActionStart, actionPlan.Name, action.ActionType.ToString().Split('.').Last()));
        }
        
        public static async Task LogActionSuccess(this IActionContext context, int customerId, int partitionId, IExecutableActionPlan actionPlan, IExecutableAction action, long timeTaken)
        {
            // timeTaken fills the third format argument and is logged as given, whatever unit the
            // caller measured.
            await context.LoggingManager.MessageDebug(context, customerId, partitionId, string.Format(LinkingMessages.ActionPlanActionSuccessEnd, actionPlan.Name, action.ActionType.ToString().Split('.').Last(), timeTaken));
        }
        
        public static async Task LogActionFailed(this IActionContext context, int customerId, int partitionId, IExecutableActionPlan actionPlan, IExecutableAction action, long timeTaken, string reason)
        {
            // Failures go to MessageError rather than MessageDebug, with the reason as the fourth
            // format argument.
            await context.LoggingManager.MessageError(context, customerId, partitionId, string.Format(LinkingMessages.ActionPlanActionFailEnd, actionPlan.Name, action.ActionType.ToString().Split('.').Last(), timeTaken, reason));
        }
    }
}

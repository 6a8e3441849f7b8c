/*
 * Exposes the action plan store and the trigger store together.
 */
namespace ProtectorNet.ACE.Server
{
    public interface ILinkingCachedDataManager
    {
        IActionPlanCachedDataManger ActionPlans { get; }
        IActionTriggerCachedDataManager Triggers { get; }
    }
}

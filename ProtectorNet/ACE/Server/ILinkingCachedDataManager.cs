/*
 * Groups the cached action-plan store and the cached trigger lookups behind one accessor.
 */
namespace ProtectorNet.ACE.Server;

public interface ILinkingCachedDataManager
{
    IActionPlanCachedDataManger ActionPlans { get; }
    IActionTriggerCachedDataManager Triggers { get; }
}

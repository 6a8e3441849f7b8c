/*
 * Says whether a plan is System (0, the default) or Trigger (1).
 */
namespace ProtectorNet.ACE.Abstract
{
    public enum ActionPlanType
    {
        System = 0,
        Trigger = 1
    }
}

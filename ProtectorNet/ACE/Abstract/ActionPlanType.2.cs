/*
 * The two kinds of action plan, with System as the default.
 */
namespace ProtectorNet.ACE.Abstract {
    public enum ActionPlanType
    {
        System,
        Trigger
    }
}

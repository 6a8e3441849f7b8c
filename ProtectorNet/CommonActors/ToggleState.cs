/*
 * Three toggle actions with explicit values: Activate 0, Deactivate 1, Toggle 2.
 */
namespace ProtectorNet.CommonActors
{
    public enum ToggleState
    {
        Activate = 0,
        Deactivate = 1,
        Toggle = 2
    }
}

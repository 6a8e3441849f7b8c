namespace ProtectorNet.ACE.ActionVariables
{
    /// <summary>
    /// Base class of action variable.
    /// </summary>
    public abstract class ActionVariableBase
    {
    }
}

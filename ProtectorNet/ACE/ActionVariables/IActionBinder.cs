/*
 * Applies a dictionary of changes onto an action model of type T.
 */
using ProtectorNet.ACE.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.ACE.ActionVariables
{
    public interface IActionBinder
    {
        void Bind<T>(T model, Dictionary<string, object> changes) where T : IAction;
    }
}

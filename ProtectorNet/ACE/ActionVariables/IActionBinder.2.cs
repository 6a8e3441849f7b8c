/*
 * Binds a string-keyed dictionary of changes to an IAction model.
 */
using ProtectorNet.ACE.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.ACE.ActionVariables {
    public interface IActionBinder {
        void Bind<T>(T model, Dictionary<string, object> changes) where T : IAction;
    }
}

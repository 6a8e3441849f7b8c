/*
 * Lists action types by string key and builds an executable action from a JSON action definition.
 */
using System.Collections.Generic;
using ProtectorNet.ACE.Abstract;
using static ProtectorNet.ACE.Parsers.JsonActionPlanParser;

namespace ProtectorNet.ACE
{
    public interface IActionLocator
    {
        IDictionary<string, System.Type> GetActions();
        IExecutableAction GetExecutableAction(JSONAction actionDef, int customerId, int partitionId);
    }
}

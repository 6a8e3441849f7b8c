/*
 * Lists the available action types by key, and builds an executable action from a parsed JSON
 * action for a customer and partition.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Parsers;

namespace ProtectorNet.ACE
{
    public interface IActionLocator
    {
        IDictionary<string, Type> GetActions();
        IExecutableAction GetExecutableAction(JsonActionPlanParser.JSONAction actionDef, int customerId, int partitionId);
    }
}

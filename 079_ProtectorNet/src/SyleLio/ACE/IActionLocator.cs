/*
 * Lists the available action types by key, and builds an executable action from a parsed JSON
 * action for a customer and partition.
 */
using System;
using System.Collections.Generic;
using SyleLio.ACE.Abstract;
using SyleLio.ACE.Parsers;

namespace SyleLio.ACE
{
    public interface IActionLocator
    {
        IDictionary<string, Type> GetActions();
        IExecutableAction GetExecutableAction(JsonActionPlanParser.JSONAction actionDef, int customerId, int partitionId);
    }
}

/*
 * Describes an action's result as its runtime type plus the variables it exposes; the variable
 * list is created empty, so it starts non-null.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.ACE.DocGenerator
{
    public class ActionResultDefinition
    {
        public ActionResultDefinition()
        {
            Variables = new List<ActionResultVariableDefinition>();
        }

        public Type Type { get; set; }
        public List<ActionResultVariableDefinition> Variables { get; set; }
    }
}

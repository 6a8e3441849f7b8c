/*
 * Builds an executable action plan from a plan's JSON contents. The text is deserialized into a
 * tree of JSONAction nodes, with nesting bounded by the configured maximum depth. The tree is then
 * walked from the root: the action locator creates one executable action per node, and the walk
 * attaches each node's Then, Fail and Always children to it. Any failure during deserialization or
 * construction surfaces as InvalidActionPlanDefinitionException carrying the original message.
 */
using Newtonsoft.Json;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Parsers;
using ProtectorNet.ACE.Server;
using System;
using System.Collections.Generic;
using System.IO;

namespace ProtectorNet.ACE.Parsers
{
    public class JsonActionPlanParser : IActionPlanParser
    {
        private readonly IActionLocator _actionLocator;
        /// <summary>
        /// Supplies MaxActionDepth, which limits how deeply the JSON may nest and so how deep the
        /// recursive walk can go.
        /// </summary>
        private readonly ActionSchedulerConfig _options;

        public JsonActionPlanParser(IActionLocator locator, ActionSchedulerConfig options)
        {
            _actionLocator = locator;
            _options = options;
        }

        public IExecutableActionPlan Parse(IActionPlan actionPlan)
        {
            using (StringReader stringReader = new StringReader(actionPlan.Contents))
            {
                return Parse(actionPlan.Name, actionPlan.Id, actionPlan.CustomerId, actionPlan.PartitionId, stringReader);
            }
        }

        private IExecutableActionPlan Parse(string name, int actionId, int customerId, int partitionId, StringReader parseFrom)
        {
            // Parse JSON Document
            try
            {
                using (JsonTextReader reader = new JsonTextReader(parseFrom))
                {
                    JsonSerializer parser = new JsonSerializer();
                    // JSON nested deeper than this makes the deserializer throw, and the catch
                    // below turns that into an invalid-definition error.
                    parser.MaxDepth = _options.MaxActionDepth;

                    // Empty contents deserialize to null, which fails on the first property access
                    // in ParseFromJsonDefinition and is also wrapped by the catch.
                    JSONActionDoc document = parser.Deserialize<JSONActionDoc>(reader);

                    return ParseFromJsonDefinition(name, actionId, customerId, partitionId, document);
                }
            }
            catch (Exception e)
            {
                // Wraps everything thrown inside the try, including locator errors and the
                // missing-root check, so callers face a single exception type.
                throw new InvalidActionPlanDefinitionException(e.Message, e);
            }
        }

        private IExecutableActionPlan ParseFromJsonDefinition(string name, int actionId, int customerId, int partitionId, JSONActionDoc parseFrom)
        {

            // Retrieve root action definition json object type
            JSONAction rootActionDef = parseFrom.Action;

            // Verify it exists
            if (rootActionDef == null) throw new InvalidOperationException("No starting action defined");
            
            // Instantiate root action
            IExecutableAction rootAction = _actionLocator.GetExecutableAction(rootActionDef, customerId, partitionId);

            // Reqursively parse the rest of the actions
            ParseRecursively(rootAction, rootActionDef, customerId, partitionId);

            // Create and return action plan
            return new ExecutableActionPlan(actionId, customerId, partitionId, name, parseFrom.InitVar, rootAction);
        }

        /// <summary>
        /// Builds depth-first: the whole Then subtree is built before Fail, and Fail before Always,
        /// so locator calls happen in that order. A missing branch leaves the matching property as
        /// it was.
        /// </summary>
        private void ParseRecursively(IExecutableAction action, JSONAction jsonAction, int customerId, int partitionId)
        {
            // _Then
            if (jsonAction.Then != null)
            {
                action.Then = _actionLocator.GetExecutableAction(jsonAction.Then, customerId, partitionId);

                ParseRecursively(action.Then, jsonAction.Then, customerId, partitionId);
            }

            // _Fail
            if (jsonAction.Fail != null)
            {
                action.Fail = _actionLocator.GetExecutableAction(jsonAction.Fail, customerId, partitionId);

                ParseRecursively(action.Fail, jsonAction.Fail, customerId, partitionId);
            }

            // _Always
            if (jsonAction.Always != null)
            {
                action.Always = _actionLocator.GetExecutableAction(jsonAction.Always, customerId, partitionId);

                ParseRecursively(action.Always, jsonAction.Always, customerId, partitionId);
            }
        }

        /// <summary>
        /// Describes one action node; Then, Fail and Always each nest a further node, so every
        /// action has at most one follower per branch.
        /// </summary>
        public class JSONAction
        {
            public string _Type { get; set; }

            public Dictionary<string, object> Parameters { get; set; }

            public int? TimeOut { get; set; }

            public JSONAction Then { get; set; }

            public JSONAction Fail { get; set; }

            public JSONAction Always { get; set; }
        }

        public class JSONActionDoc
        {
            public JSONActionDoc()
            {
                // Gives InitVar an empty dictionary when the JSON omits that property, so the plan
                // still receives a variable set.
                InitVar = new Dictionary<string, object>();
            }

            public JSONAction Action { get; set; }

            public Dictionary<string, object> InitVar { get; set; }
        }
    }
}

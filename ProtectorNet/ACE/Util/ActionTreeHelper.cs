/*
 * For each given result, clones the context with that result and rebuilds the action tree, pairing
 * each rebuilt tree with its cloned context.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.ACE.Abstract;

namespace ProtectorNet.ACE.Util
{
    public static class ActionTreeHelper
    {
        /// <summary>
        /// Returns one pair per result, in input order; no results give an empty list. Each clone
        /// starts from original.UnderlyingAction.ToExecutable().
        /// </summary>
        public static IEnumerable<Tuple<IActionContext, IExecutableAction>> CloneFromLastResultCollection(this IExecutableAction original, IActionContext origContext, params IActionResult[] lastResults)
        {
            var retVal = new List<Tuple<IActionContext, IExecutableAction>>();

            foreach(var result in lastResults)
            {
                var ctx = origContext.Clone(result);
                var act = original.UnderlyingAction.ToExecutable();
                Copy(original, act);
                retVal.Add(new Tuple<IActionContext, IExecutableAction>(ctx, act));
            }
            return retVal;
        }

        /// <summary>
        /// Walks Then, Fail and Always depth-first, creating each clone node from the original
        /// node's underlying action, so the clone's shape matches the original's.
        /// </summary>
        private static void Copy(IExecutableAction orig, IExecutableAction clone)
        {
            if (orig.Then != null) {
                var act = orig.Then.UnderlyingAction.ToExecutable();
                clone.Then = act;
                Copy(orig.Then, clone.Then);
            }

            if (orig.Fail != null) {
                var act = orig.Fail.UnderlyingAction.ToExecutable();
                clone.Fail = act;
                Copy(orig.Fail, clone.Fail);
            }

            if (orig.Always != null) {
                var act = orig.Always.UnderlyingAction.ToExecutable();
                clone.Always = act;
                Copy(orig.Always, clone.Always);
            }
        }
    }
}

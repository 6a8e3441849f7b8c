/*
 * Copies an executable action together with its whole Then, Fail and Always subtree, once for each
 * earlier result. Each copy is paired with a clone of the original context built around that
 * result.
 */
using ProtectorNet.ACE.Abstract;
using System.Collections.Generic;


namespace ProtectorNet.ACE.Util {

    public static class ActionTreeHelper {

        /// <summary>
        /// Returns one context and action pair per entry in lastResults, in the same order; an
        /// empty lastResults gives an empty list. The original tree is only read.
        /// </summary>
        public static IEnumerable<System.Tuple<IActionContext, IExecutableAction>> CloneFromLastResultCollection(this IExecutableAction original, IActionContext origContext, params IActionResult[] lastResults) {

            var clones = new List<System.Tuple<IActionContext, IExecutableAction>>();
            foreach (var res in lastResults) {
                var newContext = origContext.Clone(res);
                var clone = original.UnderlyingAction.ToExecutable();
                Copy(original, clone);
                clones.Add(new System.Tuple<IActionContext, IExecutableAction>(newContext, clone));
            }
            return clones;
        }

        /// <summary>
        /// Each node comes fresh from its UnderlyingAction via ToExecutable, and the recursion
        /// reproduces only the Then, Fail and Always links between nodes.
        /// </summary>
        private static void Copy(IExecutableAction orig, IExecutableAction clone) {
            if (orig.Then != null) {
                var child = orig.Then.UnderlyingAction.ToExecutable();
                clone.Then = child;
                Copy(orig.Then, clone.Then);
            }
            if (orig.Fail != null) {
                var child = orig.Fail.UnderlyingAction.ToExecutable();
                clone.Fail = child;
                Copy(orig.Fail, clone.Fail);
            }
            if (orig.Always != null) {
                var child = orig.Always.UnderlyingAction.ToExecutable();
                clone.Always = child;
                Copy(orig.Always, clone.Always);
            }
        }

    }

}

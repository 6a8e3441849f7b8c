using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.ACE.Abstract
{
    /// <summary>
    /// The result of an action's execution
    /// </summary>
    public class ActionResult
    {
        /// <summary>
        /// Private so results come only from the factory methods, which keep success, error and
        /// cancel states consistent.
        /// </summary>
        private ActionResult()
        {

        }

        /// <summary>
        /// The process wasn't canceled and finished without issues
        /// </summary>
        public bool IsSuccessful { get; private set; }

        /// <summary>
        /// Containts information about errors that take place during execution
        /// </summary>
        public Exception ErrorResult { get; private set; }

        /// <summary>
        /// It is a action plan's execution is canceled by user.
        /// </summary>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Contains results from the specific actions as objects
        /// </summary>
        public IActionResult Result { get; private set; }

        /// <summary>
        /// If an action has branches, it will populate this
        /// Generally, this will be used by actions that logic
        /// and "If" and "Switch" and calls actions accordingly
        /// </summary>
        public IEnumerable<IActionResult> Branches { get; private set; }

        /// <summary>
        /// If true, all exceptions encountered during the <see cref="ActionPlan"/>
        /// and <see cref="CompiledActionPlanVersion"/> 's <typeparamref name="IAction"/> execution will not be logged
        /// </summary>
        public bool ErrorIsSilent { get; set; }

        /// <summary>
        /// True if <see cref="Branches"/> are populated
        /// </summary>
        public bool HasBranches => Branches != null && Branches.Any();

        /// <summary>
        /// Generates an <see cref="ActionResult"></see> that represents a canceled action execution
        /// </summary>
        /// <returns>a cancel  <see cref="ActionResult"/></returns>
        public static ActionResult Canceled()
        {
            // A canceled result counts as unsuccessful and carries no error, so callers must check
            // IsCanceled before treating a failure as an error.
            return new ActionResult() { IsCanceled = true, ErrorResult = null, IsSuccessful = false };
        }
        public static ActionResult Canceled(IActionResult ar)
        {
            // Same as Canceled(), and also keeps the partial result produced before cancellation.
            return new ActionResult() { IsCanceled = true, ErrorResult = null, IsSuccessful = false, Result = ar };
        }
        /// <summary>
        /// Generates an <see cref="ActionResult"></see> that represents a faulted action execution
        /// </summary>
        /// <param name="ex">Exception that is the reason of the fault</param>
        /// <returns>a faulty <see cref="ActionResult"/></returns>
        public static ActionResult Error(Exception ex)
        {
            return new ActionResult() { IsCanceled = false, ErrorResult = ex, IsSuccessful = false };
        }

        /// <summary>
        /// Generates an <see cref="ActionResult"></see> that represents a faulted action execution
        /// </summary>
        /// <param name="message">Message that is the reason of the fault</param>
        /// <returns>a faulty <see cref="ActionResult"/></returns>
        public static ActionResult Error(string message)
        {
            // The message is wrapped in a plain Exception, so ErrorResult is never null on an
            // error result built here.
            return new ActionResult() { IsCanceled = false, ErrorResult = new Exception(message), IsSuccessful = false };
        }

        /// <summary>
        /// Generates an <see cref="ActionResult"></see> that represents a faulted action execution
        /// </summary>
        /// <param name="ex">Exception that is the reason of the fault</param>
        /// <returns>a faulty <see cref="ActionResult"/></returns>
        public static ActionResult Error(Exception ex, IActionResult ar)
        {
            // Keeps both the fault and whatever result the action produced before failing.
            return new ActionResult() { IsCanceled = false, ErrorResult = ex, IsSuccessful = false, Result = ar };
        }

        /// <summary>
        /// Generates an <see cref="ActionResult"></see> that represents a faulted action execution
        /// </summary>
        /// <param name="message">Message that is the reason of the fault</param>
        /// <returns>a faulty <see cref="ActionResult"/></returns>
        public static ActionResult Error(string message, IActionResult ar)
        {
            // Combines a message-only error with the action's partial result.
            return new ActionResult() { IsCanceled = false, ErrorResult = new Exception(message), IsSuccessful = false, Result = ar };
        }

        /// <summary>
        /// Generates an <see cref="ActionResult"></see> that represents a successful action execution
        /// </summary>
        /// <returns>a successful <see cref="ActionResult"/></returns>
        public static ActionResult Success()
        {
            // Result stays null here; callers reading Result must allow for a success with no
            // payload.
            return new ActionResult() { IsCanceled = false, ErrorResult = null, IsSuccessful = true };
        }

        /// <summary>
        /// Generates an <see cref="ActionResult"></see> that represents a successful action execution with some results
        /// </summary>
        /// <param name="ar">Result that should be included in this action result</param>
        /// <returns>a successful <see cref="ActionResult"/></returns>
        public static ActionResult Success(IActionResult ar)
        {
            // Branches stays null, so HasBranches is false for a plain success.
            return new ActionResult() { IsCanceled = false, ErrorResult = null, IsSuccessful = true, Result = ar };
        }

        /// <summary>
        /// Generates an <see cref="ActionResult"></see> that represents a successful action execution where the 
        /// final result branching occured. Final result branching basically happens when an action generates
        /// actions withing itsel instead of letting the action plan system execute the action one by one
        /// </summary>
        /// <param name="branchingLastResults">Results of the last action in the action execution sequences for each action trees</param>
        public static ActionResult SuccessWithBranching(params IActionResult[] branchingLastResults)
        {
            // Result stays null while Branches holds the params array. Calling with no arguments
            // gives an empty array, and HasBranches is then false.
            return new ActionResult() { IsCanceled = false, ErrorResult = null, IsSuccessful = true, Branches = branchingLastResults };
        }
    }
}

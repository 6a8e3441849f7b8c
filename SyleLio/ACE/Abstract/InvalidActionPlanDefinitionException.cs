/*
 * An exception type that passes its message, and optionally an inner exception, straight to
 * Exception.
 */
using System;

namespace ProtectorNet.ACE.Abstract
{
    public class InvalidActionPlanDefinitionException : Exception
    {
        public InvalidActionPlanDefinitionException(string message) : base(message)
        {
        }

        /// <summary>
        /// The causing exception becomes InnerException, so its details and stack trace survive the
        /// rethrow.
        /// </summary>
        public InvalidActionPlanDefinitionException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}

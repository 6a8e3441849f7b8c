/*
 * Exception for an invalid action plan definition, with an optional inner exception that carries
 * the underlying cause.
 */
using System;

namespace ProtectorNet.ACE.Abstract
{
    public class InvalidActionPlanDefinitionException : Exception
    {
        public InvalidActionPlanDefinitionException(string message) : base(message)
        {

        }


        public InvalidActionPlanDefinitionException(string message, Exception ex) : base(message, ex)
        {

        }
    }
}

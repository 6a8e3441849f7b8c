/*
 * Carries the action plan that could not be obtained, with the underlying exception as
 * InnerException.
 */
using System;
using ProtectorNet.ACE.Abstract;

namespace ProtectorNet.ACE;

public class FailedToGetActionPlanException : Exception
{
    public FailedToGetActionPlanException(IActionPlan ap, Exception ex) : base("Failed to get action plan", ex)
    {
        ActionPlan = ap;
    }

    public IActionPlan ActionPlan { get; set; }
}

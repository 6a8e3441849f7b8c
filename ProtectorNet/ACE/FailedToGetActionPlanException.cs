/*
 * Wraps the underlying failure under a fixed message and keeps the action plan involved, so
 * handlers can inspect it.
 */
using ProtectorNet.ACE.Abstract;
using System;

namespace ProtectorNet.ACE
{
    public class FailedToGetActionPlanException : Exception
    {
        public FailedToGetActionPlanException(IActionPlan ap, Exception ex) : base("Failed to get action plan", ex)
        {
            ActionPlan = ap;
        }

        public IActionPlan ActionPlan { get; set; }
    }
}

/*
 * Turns a stored action plan into an executable action plan.
 */
using ProtectorNet.ACE.Abstract;

namespace ProtectorNet.ACE.Parsers
{
    public interface IActionPlanParser
    {
        IExecutableActionPlan Parse(IActionPlan actionPlan);
    }
}

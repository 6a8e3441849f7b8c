/*
 * Turns a stored action plan into an executable action plan.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using ProtectorNet.ACE.Abstract;

namespace ProtectorNET.ACE.Parsers
{
    public interface IActionPlanParser
    {
        IExecutableActionPlan Parse(IActionPlan actionPlan);
    }
}

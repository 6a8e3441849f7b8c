/*
 * Turns a stored action plan into an executable action plan.
 */
using ProtectorNet.Database.Model.Features.NotificationMessaging;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Database.Model;

namespace ProtectorNet.ACE.Parsers
{
    public interface IActionPlanParser
    {
        IExecutableActionPlan Parse(IActionPlan actionPlan);
    }
}

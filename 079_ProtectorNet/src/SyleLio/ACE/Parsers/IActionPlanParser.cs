/*
 * Turns a stored action plan into an executable action plan.
 */
using SyleLio.Database.Model.Features.NotificationMessaging;
using SyleLio.ACE.Abstract;
using SyleLio.Database.Model;

namespace SyleLio.ACE.Parsers
{
    public interface IActionPlanParser
    {
        IExecutableActionPlan Parse(IActionPlan actionPlan);
    }
}

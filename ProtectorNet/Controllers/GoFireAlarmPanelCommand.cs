/*
 * Carries no fields; PopulateFieldsFromData ignores the data and returns an empty instance.
 */
namespace ProtectorNet.Controllers
{
    public class GoFireAlarmPanelCommand
    {
        private GoFireAlarmPanelCommand()
        { }

        public static GoFireAlarmPanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new GoFireAlarmPanelCommand();
        }
    }
}

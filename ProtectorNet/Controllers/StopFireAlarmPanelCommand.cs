namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Carries no fields; the payload is ignored.
    /// </summary>
    public class StopFireAlarmPanelCommand
    {
        private StopFireAlarmPanelCommand() {}

        public static StopFireAlarmPanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new StopFireAlarmPanelCommand();
        }
    }
}

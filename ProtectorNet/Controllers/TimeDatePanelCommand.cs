namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Carries no fields; the payload is ignored.
    /// </summary>
    public class TimeDatePanelCommand
    {
       
        private TimeDatePanelCommand() { }

       
        public static TimeDatePanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new TimeDatePanelCommand();
        }
    }
}

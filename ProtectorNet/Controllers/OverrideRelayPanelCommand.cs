/*
 * Each reply yields a fresh object with no fields, so nothing in the passed byte array is read.
 */
namespace ProtectorNet.Controllers
{
    public class OverrideRelayPanelCommand
    {
        
        private OverrideRelayPanelCommand() { }

       
        public static OverrideRelayPanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new OverrideRelayPanelCommand();
        }
    }
}

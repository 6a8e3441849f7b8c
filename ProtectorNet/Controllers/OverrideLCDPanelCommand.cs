/*
 * Returns a new object with no fields for each reply; the bytes passed in go unread.
 */
namespace ProtectorNet.Controllers
{
    public class OverrideLCDPanelCommand
    {
        private OverrideLCDPanelCommand() { }

        public static OverrideLCDPanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new OverrideLCDPanelCommand();
        }
    }
}

/*
 * Acknowledges a reply by returning a new object with no fields; the given bytes are never read.
 */
namespace ProtectorNet.Controllers
{
    public class OverrideDoorPanelCommand
    {
       
        private OverrideDoorPanelCommand() { }

       
        public static OverrideDoorPanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new OverrideDoorPanelCommand();
        }
    }
}

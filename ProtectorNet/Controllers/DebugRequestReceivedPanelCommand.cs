/*
 * Field-less result for this panel packet; PopulateFieldsFromData ignores the bytes and returns an
 * empty instance.
 */
namespace ProtectorNet.Controllers
{
    public class DebugRequestReceivedPanelCommand
    {
        private DebugRequestReceivedPanelCommand()
        { }

        public static DebugRequestReceivedPanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new DebugRequestReceivedPanelCommand();
        }
    }
}

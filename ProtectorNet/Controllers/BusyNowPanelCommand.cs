/*
 * Field-less result for this panel packet; PopulateFieldsFromData ignores its data argument
 * entirely.
 */
namespace ProtectorNet.Controllers
{
    public class BusyNowPanelCommand
    {
        private BusyNowPanelCommand()
        { }

        public static BusyNowPanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new BusyNowPanelCommand();
        }
    }
}

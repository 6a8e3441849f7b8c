/*
 * Field-less result for this panel packet; PopulateFieldsFromData ignores the bytes and returns an
 * empty instance.
 */
namespace ProtectorNet.Controllers
{
    public class ForcedFlashBankErasePanelCommand
    {
        private ForcedFlashBankErasePanelCommand()
        { }

        public static ForcedFlashBankErasePanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new ForcedFlashBankErasePanelCommand();
        }
    }
}

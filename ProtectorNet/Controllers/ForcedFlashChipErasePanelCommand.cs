/*
 * Field-less result for this panel packet; PopulateFieldsFromData ignores the bytes and returns an
 * empty instance.
 */
namespace ProtectorNet.Controllers
{
    public class ForcedFlashChipErasePanelCommand
    {
        private ForcedFlashChipErasePanelCommand()
        { }

        public static ForcedFlashChipErasePanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new ForcedFlashChipErasePanelCommand();
        }
    }
}

/*
 * Carries no fields; PopulateFieldsFromData ignores the bytes and returns an empty instance
 * through the private constructor.
 */
namespace ProtectorNet.Controllers
{
    public class AperioCommandPanelCommand
    {
        private AperioCommandPanelCommand()
        { }

        public static AperioCommandPanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new AperioCommandPanelCommand();
        }
    }
}

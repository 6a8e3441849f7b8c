/*
 * Carries no fields; PopulateFieldsFromData ignores the data and returns an empty instance.
 */
namespace ProtectorNet.Controllers
{
    public class Error2PanelCommand
    {
        private Error2PanelCommand()
        { }

        public static Error2PanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new Error2PanelCommand();
        }
    }
}

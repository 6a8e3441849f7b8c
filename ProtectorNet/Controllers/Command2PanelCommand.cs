/*
 * Carries no fields; PopulateFieldsFromData ignores the data and returns an empty instance.
 */
namespace ProtectorNet.Controllers
{
    public class Command2PanelCommand
    {
        private Command2PanelCommand()
        { }

        public static Command2PanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new Command2PanelCommand();
        }
    }
}

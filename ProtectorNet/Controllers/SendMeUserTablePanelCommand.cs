/*
 * Holds a user table reply as its raw, unparsed byte array.
 */
namespace ProtectorNet.Controllers
{
    public class SendMeUserTablePanelCommand
    {
       
        private SendMeUserTablePanelCommand() {}

        public byte[] UserTableData { get; private set; }

        public static SendMeUserTablePanelCommand PopulateFieldsFromData(byte[] data)
        {
            SendMeUserTablePanelCommand obj = new SendMeUserTablePanelCommand();
            // Stores the caller's array reference itself, with no copy and no length check.
            obj.UserTableData = data;

            return obj;
        }

    }
}

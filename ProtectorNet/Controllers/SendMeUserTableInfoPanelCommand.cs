/*
 * Wraps a user table info reply without parsing it; the bytes are exposed exactly as they arrive.
 */
namespace ProtectorNet.Controllers
{
    public class SendMeUserTableInfoPanelCommand
    {
        private SendMeUserTableInfoPanelCommand() {}

        public byte[] UserTableData { get; private set; }

        public static SendMeUserTableInfoPanelCommand PopulateFieldsFromData(byte[] data)
        {
            SendMeUserTableInfoPanelCommand obj = new SendMeUserTableInfoPanelCommand();
            
            // The array reference is stored, not copied, so later edits to the caller's array show
            // through here.
            obj.UserTableData = data;            

            return obj;
        }

    }
}

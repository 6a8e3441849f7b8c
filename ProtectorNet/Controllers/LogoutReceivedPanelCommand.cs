namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Carries no fields; it only marks that a logout reply arrived.
    /// </summary>
    public class LogoutReceivedPanelCommand
    {
        /// <summary>
        /// This constructor is private to prevent direct instantiation of this class
        /// 
        /// This was done to ensure that this LogoutPanelCommand is only used in response to a logout command
        /// </summary>
        private LogoutReceivedPanelCommand()
        {
            
        }

        /// <summary>
        /// This method populates a new instance of the class with the data contained in the given byte array
        /// </summary>
        /// <param name="data">The data to based the new instance of this class on</param>
        /// <returns>A new instance of the class populated with the contents of the given byte array</returns>
        public static LogoutReceivedPanelCommand PopulateFieldsFromData(byte[] data)
        {
            // The payload is ignored.
            return new LogoutReceivedPanelCommand();
        }
    }
}

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Carries no fields; the payload is ignored.
    /// </summary>
    public class NullPacketPanelCommand
    {
        /// <summary>
        /// Private constructor to prevent direct construction since this object needs to be populated by a command class and is capable of throwing exceptions
        /// </summary>
        private NullPacketPanelCommand() { }

        /// <summary>
        /// This method populates a new instance of the class with the data contained in the given byte array
        /// </summary>
        /// <param name="data">The data to based the new instance of this class on</param>
        /// <returns>A new instance of the class populated with the contents of the given byte array</returns>
        public static NullPacketPanelCommand PopulateFieldsFromData(byte[] data)
        {
            // Returns an empty instance for any data, including null.
            return new NullPacketPanelCommand();
        }
    }
}

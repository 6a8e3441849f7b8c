namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Carries no fields; it acknowledges a firmware update reply.
    /// </summary>
    public class UpdateFirmwareAcknowledgePanelCommand
    {
        /// <summary>
        /// Private constructor to prevent direct construction since this object needs to be populated by a command class and is capable of throwing exceptions
        /// </summary>
        private UpdateFirmwareAcknowledgePanelCommand() { }

        /// <summary>
        /// This method populates a new instance of the class with the data contained in the given byte array
        /// </summary>
        /// <param name="data">The data to based the new instance of this class on</param>
        /// <returns>A new instance of the class populated with the contents of the given byte array</returns>
        public static UpdateFirmwareAcknowledgePanelCommand PopulateFieldsFromData(byte[] data)
        {
            // The payload is ignored.
            return new UpdateFirmwareAcknowledgePanelCommand();
        }
    }
}

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Carries no fields; it acknowledges a single-door override reply.
    /// </summary>
    public class OverrideSingleDoorPanelCommand
    {       
        private OverrideSingleDoorPanelCommand() { }

        /// <summary>
        /// This method populates a new instance of the class with the data contained in the given byte array
        /// </summary>
        /// <param name="data">The data to based the new instance of this class on</param>
        /// <returns>A new instance of the class populated with the contents of the given byte array</returns>
        public static OverrideSingleDoorPanelCommand PopulateFieldsFromData(byte[] data)
        {
            // The payload is ignored.
            return new OverrideSingleDoorPanelCommand();
        }
    }
}

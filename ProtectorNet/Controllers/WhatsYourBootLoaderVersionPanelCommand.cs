using ProtectorNet.ByteTools;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Carries the bootloader version date of a boot loader version reply.
    /// </summary>
    public class WhatsYourBootLoaderVersionPanelCommand
    {
        /// <summary>
        /// Private constructor to prevent direct construction since this object needs to be populated by a command class and is capable of throwing exceptions
        /// </summary>
        private WhatsYourBootLoaderVersionPanelCommand() { }

        /// <summary>
        /// This method populates a new instance of the class with the data contained in the given byte array
        /// </summary>
        /// <param name="data">The data to based the new instance of this class on</param>
        /// <returns>A new instance of the class populated with the contents of the given byte array</returns>
        public static WhatsYourBootLoaderVersionPanelCommand PopulateFieldsFromData(byte[] data)
        {
            // The version is the last four bytes (after the packet id in the new format), read as
            // a bootloader version; its date is kept.
            var result = new WhatsYourBootLoaderVersionPanelCommand();
            if (data != null && data.Length >= 4)
            {
                using var parser = new ByteParser(data[^4..]);
                result.BootloaderVersion = parser.ReadBootLoaderVersion().FirmwareDate;
            }
            return result;
        }

        public DateTime BootloaderVersion { get; private set; }
    }
}

using System;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Parsed panel ID reply.
    /// </summary>
    public class WhatsYourIDPanelCommand
    {
        

        /// <summary>
        /// Private constructor to prevent direct construction since this object needs to be populated by a command class and is capable of throwing exceptions
        /// </summary>
        private WhatsYourIDPanelCommand()
        {

        }
        #region Properties
        /// <summary>
        /// This property returns the unique id of the panel for actuaing a fire alarm. The Software Control Communications Server does not 
        /// do any validation on this property.
        /// </summary>
        public UInt32 PanelsId { get; private set; }

        #endregion

        /// <summary>
        /// This method populates a new instance of the class with the data contained in the given byte array
        /// </summary>
        /// <param name="data">The data to based the new instance of this class on</param>
        /// <returns>A new instance of the class populated with the contents of the given byte array</returns>
        public static WhatsYourIDPanelCommand PopulateFieldsFromData(byte[] data)
        {
            WhatsYourIDPanelCommand obj = new WhatsYourIDPanelCommand();
            // Reads the first 4 bytes in host byte order and throws if fewer than 4 are present.
            obj.PanelsId = BitConverter.ToUInt32(data, 0);

            return obj;
        }

       
    }
}

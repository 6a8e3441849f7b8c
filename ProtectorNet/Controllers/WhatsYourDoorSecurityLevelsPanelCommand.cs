using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Maps each byte's position in the reply to its security level value.
    /// </summary>
    public class WhatsYourDoorSecurityLevelsPanelCommand
    {
        /// <summary>
        /// Private constructor to prevent direct construction since this object needs to be populated by a command class and is capable of throwing exceptions
        /// </summary>
        private WhatsYourDoorSecurityLevelsPanelCommand() { }

        /// <summary>
        /// Gets the results of the command, using an offset (0-63) as a key, and
        /// a byte (0-63) to represent the user's security level.
        /// </summary>
        public Dictionary<int, int> Results { get; private set; }
        
        /// <summary>
        /// This method populates a new instance of the class with the data contained in the given byte array
        /// </summary>
        /// <param name="data">The data to based the new instance of this class on</param>
        /// <returns>A new instance of the class populated with the contents of the given byte array</returns>
        public static WhatsYourDoorSecurityLevelsPanelCommand PopulateFieldsFromData(byte[] data)
        {
            WhatsYourDoorSecurityLevelsPanelCommand obj = new WhatsYourDoorSecurityLevelsPanelCommand();

            obj.Results = new Dictionary<int, int>();

            int i = 0;
            // Keys run from zero to data.Length minus one, so duplicates cannot occur, and an
            // empty payload gives an empty dictionary.
            foreach (byte b in data)
            {
                obj.Results.Add(i, b);
                i++;
            }

            return obj;
        }


    }
}

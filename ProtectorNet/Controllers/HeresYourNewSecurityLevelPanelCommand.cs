/*
 * Maps keys 0 to 7 to bytes 0 to 7 of the panel data, widened to uint. The data must hold at least
 * 8 bytes, and any later bytes are ignored.
 */
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class HeresYourNewSecurityLevelPanelCommand
    {
        private HeresYourNewSecurityLevelPanelCommand()
        { }

        public Dictionary<uint, uint> Levels { get; set; }

        public static HeresYourNewSecurityLevelPanelCommand PopulateFieldsFromData(byte[] data)
        {
            var result = new HeresYourNewSecurityLevelPanelCommand();
            result.Levels = new Dictionary<uint, uint>();
            for (uint relay = 0; relay < 8; relay++)
            {
                result.Levels.Add(relay, data[relay]);
            }

            return result;
        }
    }
}

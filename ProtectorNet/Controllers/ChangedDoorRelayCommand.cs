/*
 * Decodes the strike and opener relay states of eight doors from a panel packet, one bit per door.
 */
namespace ProtectorNet.Controllers
{
    using System.Collections.Generic;

    public class ChangedDoorRelayCommand
    {
        public ChangedDoorRelayCommand()
        {
            this.RelayStates = new List<DoorRelayState>();
        }

        public List<DoorRelayState> RelayStates { get; set; }

        public static ChangedDoorRelayCommand PopulateFieldsFromData(byte[] data)
        {
            var result = new ChangedDoorRelayCommand();
            var selectors = new int[8] { 1, 2, 4, 8, 16, 32, 64, 128 };
            for (uint relay = 0; relay < 8; relay++)
            {
                // Bit i of data[1] gives door i's strike state and bit i of data[2] its opener
                // state; data[0] is not read. For example, data[1] = 0x05 sets Strike for doors 0
                // and 2.
                result.RelayStates.Add(new DoorRelayState() { DoorIndex = relay, Strike = (data[1] & selectors[relay]) == selectors[relay], Opener = (data[2] & selectors[relay]) == selectors[relay] });
            }

            return result;
        }
    }
}

/*
 * Enumerates the one-byte device type codes used in configuration tables, grouped by range: doors
 * from 1, readers from 10, standalone Aperio at 20 and IO8 expanders at 30.
 */
namespace ProtectorNet.ByteTable
{
    public enum DeviceType : byte
    {
        /// <summary>
        /// Zero marks a disabled slot, and it is also what an uninitialised byte reads as.
        /// </summary>
        Disabled = 0,
        Door_1Door1Reader = 1,      // Device Group index 0 can be 1 reader door with a relay controlling an electric lock
        Door_1Door2Reader = 2,      // Device Group index 0 can be reader in + reader out door with 2 relays, one controlling relock strike
        Door_2Door2Reader = 3,      // deprecated to allow 1 reader input to another
        Door_Aperio = 4,            // deprecated to have aperio merged with door
        Reader_1Reader = 10,        // Device Group index 1 can be only reader door with one reader - to override door group for dual 1 reader doors
        Reader_2Reader = 11,        // deprecated
        Reader_Aperio = 12,            // deprecated to have aperio merged with door
        Reader_OSDP = 13,
        // standalone Aperio
        Door_Contact_Aperio = 20,
        IO8_Board = 30,         // NCE/PRS specific Non-Door Device IO expander
        IO8_Elevator = 31, // NCE/PRS specific Non-Door Device IO Elevator expander
    }
}

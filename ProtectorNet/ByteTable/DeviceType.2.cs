/*
 * Byte-sized device type codes in numeric blocks: doors 1–4, readers 10–13, an Aperio door contact
 * at 20 and IO8 boards at 30–31. 0 means disabled.
 */
namespace ProtectorNet.ByteTable
{
    public enum DeviceType : byte
    {
        Disabled = 0,
        Door_1Door1Reader = 1,
        Door_1Door2Reader = 2,
        Door_2Door2Reader = 3,
        Door_Aperio = 4,
        Reader_1Reader = 10,
        Reader_2Reader = 11,
        Reader_Aperio = 12,
        Reader_OSDP = 13,
        Door_Contact_Aperio = 20,
        IO8_Board = 30,
        IO8_Elevator = 31
    }
}

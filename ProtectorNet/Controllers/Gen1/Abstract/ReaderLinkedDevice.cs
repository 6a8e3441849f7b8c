/*
 * Byte codes naming what a reader is linked to: nothing (0), a door outside or inside, an
 * elevator, or stand-alone.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum ReaderLinkedDevice : byte
    {
        Reader_Linked_None               = 0x00,
        Reader_Linked_Door_Outside       = 0x01,
        Reader_Linked_Door_Inside        = 0x02,
        Reader_Linked_Elevator           = 0x03,
        Reader_Linked_StandAlone         = 0x04,
    }
}

/*
 * Three reader kinds; Wiegand is 0 and so is the default.
 */
namespace ProtectorNet.Controllers.Gen1.Status.Enums
{
    public enum ReaderEntityType
    {
        Wiegand,
        Aperio,
        OSDP
    }
}

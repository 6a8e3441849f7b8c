/*
 * Reader kinds numbered implicitly: Wiegand is 0, Aperio 1 and OSDP 2.
 */
namespace ProtectorNet.Controllers.Gen1.Status.Enums;

public enum ReaderEntityType
{
    Wiegand = 0,
    Aperio,
    OSDP
}

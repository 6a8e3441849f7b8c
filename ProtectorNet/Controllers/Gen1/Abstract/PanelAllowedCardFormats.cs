/*
 * Byte setting choosing Cyvonix-only cards (0) or all formats (0x50).
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum PanelAllowedCardFormats : byte
    {
        CyvonixOnly = 0,
        AllFormats = 0x50
    }
}

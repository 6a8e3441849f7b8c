/*
 * Flags field for login; bit 0x01 marks that MRAM exists.
 */
namespace ProtectorNet.Controllers
{
    [Flags]
    public enum LoginBitField
    {
        MRamExists = 0x01
    }
}

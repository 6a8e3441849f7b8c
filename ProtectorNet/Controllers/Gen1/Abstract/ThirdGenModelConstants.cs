/*
 * Sizes of the third-generation panel hardware: an I/O board carries 8 inputs and 8 relays.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public static class ThirdGenModelConstants
{
    public const uint BoardSize = 8;
}

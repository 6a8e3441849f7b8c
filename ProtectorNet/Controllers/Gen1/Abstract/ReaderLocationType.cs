/*
 * Reader location as Inside (0) or Outside (1), explicitly numbered.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum ReaderLocationType
    {
        Inside  = 0,
        Outside = 1,
    }
}

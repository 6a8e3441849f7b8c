/*
 * Reader tamper state: 0 for normal, 1 for tampered.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum ReaderTamper
    {
        Normal      = 0,
        Tampered    = 1,
    }
}

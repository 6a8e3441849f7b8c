/*
 * Log levels with fixed numbers, from None at 0 up to Debug at 4.
 */
namespace ProtectorNet.ACE.Abstract
{
    public enum ACELogLevel
    {
        None = 0,
        Success = 1,
        Info = 2,
        Error = 3,
        Debug = 4
    }
}

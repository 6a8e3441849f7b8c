/*
 * Log message levels; INFO shares the value of Info, so the two compare equal.
 */
namespace ProtectorNet.ACE.Abstract {
    public enum ACELogLevel
    {
        None,
        Success,
        Info,
        Error,
        Debug,
        NotifyMain,
        INFO = Info
    }
}

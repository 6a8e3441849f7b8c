/*
 * Reader link states, implicitly 0 to 3, ending with secure login failure.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum ReaderConnection
    {
        NoConnection,
        NormalMode,
        SecureMode,
        SecureLoginFail
    }
}

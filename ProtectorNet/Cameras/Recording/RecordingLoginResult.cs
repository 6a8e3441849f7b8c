/*
 * Outcome of a recording server's login to the host.
 */
namespace ProtectorNet.Cameras.Recording
{
    public enum RecordingLoginResult
    {
        Success,
        AlreadyLoggedIn,
        DatabaseFailure,
        SecretDecryptionFailure,
        Unauthorized,
        Incompatible
    }
}

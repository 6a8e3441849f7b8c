/*
 * Outcome of a request to start or keep a camera stream. Success is NoError (the stream service answers Success, the
 * notification hub forwards all but NoError to the browser as a StreamError).
 */
namespace ProtectorNet.Cameras.Recording
{
    public enum StreamErrorType
    {
        NoError,
        Success = NoError,
        CameraNotFound,
        CameraNotActive,
        Unauthorized,
        KickedOut,
        LicenseValidationFailure,
        NoReservationFound
    }
}

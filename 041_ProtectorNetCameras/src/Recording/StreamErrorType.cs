/*
 * Outcome of a request to start or keep a camera stream.
 */
namespace ProtectorNet.Cameras.Recording
{
    public enum StreamErrorType
    {
        NoError,
        Success,
        CameraNotFound,
        CameraNotActive,
        Unauthorized,
        KickedOut,
        LicenseValidationFailure,
        NoReservationFound
    }
}

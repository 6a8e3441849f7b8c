/*
 * Outcomes of ringing an intercom call; the default value is Error.
 */
namespace ProtectorNet.Cameras.Recording.Services
{
    public enum CallRingResponse
    {
        Error,
        Offline,
        Success
    }  
}

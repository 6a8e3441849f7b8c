/*
 * Outcome of a recording server's search for an intercom at an address.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public enum IntercomSearchResult
    {
        Success,
        NoResponse,
        InvalidAddress,
        InvalidAuth,
        ServerError
    }
}

/*
 * Kind of disk behind a recording storage as the recording server reports it.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public enum MediaType
    {
    }
}

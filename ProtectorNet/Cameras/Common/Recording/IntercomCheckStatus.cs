/*
 * Outcome of one connection check of an intercom.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public enum IntercomCheckStatus
    {
        Warning,
        Failed
    }
}

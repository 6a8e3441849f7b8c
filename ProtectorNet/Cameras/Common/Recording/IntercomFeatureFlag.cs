/*
 * Features an intercom found by a recording server's search reports.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public enum IntercomFeatureFlag
    {
    }
}

/*
 * What a snapshot from a recording server is taken for: none, or a thumbnail.
 */
namespace ProtectorNet.Cameras.Common.Enums
{
    public enum AnalyticsType
    {
        None,
        Thumbnail
    }
}

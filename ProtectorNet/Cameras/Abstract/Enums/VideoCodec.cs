/*
 * Video codec names, numbered from zero in declaration order.
 */
namespace ProtectorNet.Cameras.Abstract.Enums
{
    public enum VideoCodec
    {
        H264,
        H265,
        JPEG,
        MPEG
    }
}

/*
 * Audio codec names as an enum, numbered from zero in declaration order.
 */
namespace ProtectorNet.Cameras.Abstract.Enums
{
    public enum AudioCodec
    {
        G711,
        G726,
        AAC,
        PCMU,
        MP4ALATM,
        PCMA
    }
}

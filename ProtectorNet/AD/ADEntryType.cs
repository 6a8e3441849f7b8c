/*
 * Classifies a directory entry as user or group; 255 marks anything else.
 */
namespace ProtectorNet.AD
{
    public enum ADEntryType : byte
    {
        User,
        Group,
        Unknown = 255
    }
}

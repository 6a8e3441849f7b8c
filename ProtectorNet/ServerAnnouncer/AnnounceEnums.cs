/*
 * Byte codes that GetPacketData writes into a packet's flags, sender, receiver and command bytes.
 */
namespace ProtectorNet.ServerAnnouncer
{
    public enum AnnouncePacketFlags : byte 
    { 
        BroadcastPacket = 0, 
    }
    
    public enum AnnouncerType : byte
    {
        AnyServer = 0,
        AnyPanel = 1
    }

    public enum AnnounceCommand : byte
    {
        SendIPToPanel = 1
    }
}

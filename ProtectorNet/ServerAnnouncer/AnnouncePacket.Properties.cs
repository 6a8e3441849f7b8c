/*
 * Holds an announcement packet's header fields and payload, which GetPacketData serializes; the
 * four-argument constructor leaves Flags, SenderId and ReceivedId at zero.
 */
namespace ProtectorNet.ServerAnnouncer
{
    public abstract partial class AnnouncePacket
    {
        /// <summary>
        /// Reads a static field, so every packet instance reports the same value.
        /// </summary>
        public byte TransactionId { get => nextTransactionId; }
        public virtual AnnouncePacketFlags Flags { get; protected set; }
        public virtual AnnouncerType SenderType { get; protected set; }
        public virtual AnnouncerType ReceiverType { get; protected set; }
        public virtual uint SenderId { get; protected set; }
        public virtual uint ReceivedId { get; protected set; }
        public virtual AnnounceCommand CommandType { get; protected set; }
        public virtual byte[] Data { get; protected set; }
        /// <summary>
        /// The cast keeps the low eight bits, so a 300-byte payload reports 44.
        /// </summary>
        public virtual byte DataLength => (byte)Data.Length;
        public AnnouncePacket() { }

        public AnnouncePacket(AnnouncerType senderType, AnnouncerType receiverType, AnnounceCommand commandType, byte[] data)
        {
            SenderType = senderType;
            ReceiverType = receiverType;
            CommandType = commandType;
            Data = data;
        }
    }
}

/*
 * Serializes a packet as a fixed 15-byte header followed by the payload bytes, with both ids
 * stored low byte first.
 */
using System;

namespace ProtectorNet.ServerAnnouncer
{
    public abstract partial class AnnouncePacket
    {
    /// <summary>
    /// The extra byte holds the data length at index 14, so the payload starts at index 15.
    /// </summary>
    const int totalPacketLength = 14 + 1; // 14 is the packet total length that is shared among all announcement types with 0 data attached
    static readonly byte nextTransactionId;
    const byte HeaderByte = 0x5A;

    public virtual byte[] GetPacketData()
    {
        // An IPv4 payload of 4 bytes gives a 19-byte buffer.
        var buffer = new byte[totalPacketLength + this.Data.Length];
        buffer[0] = HeaderByte;
        buffer[1] = this.TransactionId;
        buffer[2] = (byte)this.Flags;
        buffer[3] = (byte)this.SenderType;
        buffer[4] = (byte)this.ReceiverType;
        // SenderId 0x01020304 becomes bytes 04 03 02 01.
        buffer[5] = (byte)this.SenderId;
        buffer[6] = (byte)(this.SenderId >> 8);
        buffer[7] = (byte)(this.SenderId >> 16);
        buffer[8] = (byte)(this.SenderId >> 24);
        buffer[9] = (byte)this.ReceivedId;
        buffer[10] = (byte)(this.ReceivedId >> 8);
        buffer[11] = (byte)(this.ReceivedId >> 16);
        buffer[12] = (byte)(this.ReceivedId >> 24);
        buffer[13] = (byte)this.CommandType;
        buffer[14] = this.DataLength;
        // Bounded by the byte-cast length, so a 300-byte payload copies only 44 bytes.
        for (var i = 0; i < this.DataLength; i++)
            buffer[totalPacketLength + i] = this.Data[i];
        return buffer;
    }
}
}

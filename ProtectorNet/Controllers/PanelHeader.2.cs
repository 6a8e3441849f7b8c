using ProtectorNet.ByteTools;

namespace ProtectorNet.Controllers;

/// <summary>
/// Represents the header section of a packet received from a panel
/// </summary>
public class PanelHeader : IPanelHeader
{
	/// <summary>
	/// The expected header byte for all valid packets
	/// </summary>
	private const byte EXPECTED_HEADER = 165;

	/// <summary>
	/// Prevents a default instance of the <see cref="PanelHeader" /> class from being created.
	/// </summary>
	private PanelHeader()
	{ }

	/// <summary>
	/// Gets or sets the type of the packet
	/// </summary>
	public PanelPacketType PacketType { get; set; }

	/// <summary>
	/// Gets or sets the panel identifier.
	/// </summary>
	/// <value>
	/// The panel identifier.
	/// </value>
	public uint PanelId { get; set; }

	/// <summary>
	/// Gets or sets the header byte.
	/// </summary>
	/// <value>
	/// The header byte.
	/// </value>
	public byte HeaderByte { get; set; }

	/// <summary>
	/// Gets or sets the content.
	/// </summary>
	/// <value>
	/// The content.
	/// </value>
	public byte[] Content { get; set; }

	/// <summary>
	/// Indicates If The Body Of The Packet Is Encrypted
	/// And Uses a Per Panel Key To Do So
	/// </summary>
	public bool IsEncrypted { get; set; }
	
	/// <summary>
	/// Holds the Packet ID of the Packet.
	/// If PanelKey is Valid
	/// </summary>
	public byte? PacketId { get; set; }

	/// <summary>
	/// Converts the specified data into a <see cref="PanelHeader" />
	/// </summary>
	/// <param name="data">The data to parse.</param>
	/// <param name="offset">The offset in <paramref name="data" /> to parse from</param>
	/// <param name="bytesRemaining">The number of bytes in <paramref name="data" /> to parse</param>
	/// <param name="header">The header.</param>
	/// <param name="bytesProcessed">The bytes processed.</param>
	/// <returns><c>true</c> if the specified data represents a complete packet., <c>false</c> otherwise</returns>
	/// <exception cref="System.InvalidOperationException">Invalid Header Received From Panel</exception>
	public static bool FromBytes(PanelSession session, byte[] data, int offset, int bytesRemaining, out PanelHeader header, out int bytesProcessed)
	{
		// The fixed header is 8 bytes: marker byte, one-byte packet type, four-byte panel id and
		// two-byte length. With fewer bytes, nothing is consumed and the caller waits for more
		// data.
		if((bytesRemaining < 8) || (data == null))
		{
			bytesProcessed = 0;
			header = null;
			return false;
		}

		var tempHeader = new PanelHeader();

		var length = 0;
		using(var ms = new MemoryStream(data, offset, bytesRemaining))
			using(var parser = new ByteParser(ms, true))
			{
				tempHeader.HeaderByte = parser.ReadByte();
				// Any other first byte throws instead of returning false, so an out-of-step stream
				// is not skipped over silently.
				if(tempHeader.HeaderByte != EXPECTED_HEADER) throw new InvalidOperationException($"Invalid Header Received From Panel {session.MacAddress}. {tempHeader.HeaderByte}");
				tempHeader.PacketType = parser.ReadEnum<PanelPacketType>();

				if(tempHeader.PacketType == PanelPacketType.Encryped2) tempHeader.IsEncrypted = true;

				tempHeader.PanelId = parser.ReadUInt32();

				length = parser.ReadInt16();

				bytesProcessed = 8;
				if((bytesRemaining - 8) >= length)
				{
					// Login and prelogin packets are read raw, with no packet id, even in the new
					// format.
					if(session.IsNewFormat && (tempHeader.PacketType != PanelPacketType.Login && tempHeader.PacketType != PanelPacketType.Prelogin))
					{
						if(tempHeader.IsEncrypted)
						{
							if((session.EncryptionKey == null) || (session.EncryptionKey.Length == 0))
								throw new DecryptionFailedException($"Failed to decrypt packet from panel {session.MacAddress}. No decryption key is set");
							// length covers the whole encrypted body. The decrypted content size
							// comes from assumedLength instead.
							var decryptedPacket = EncryptionHelper.DecryptPacket(session, length, parser.ReadBytes(length), out var type, out var assumedLength);
							if(type == PanelPacketType.NullPacket) throw new DecryptionFailedException($"Failed to decrypt packet from panel {session.MacAddress}");
							using(var bParser = new ByteParser(decryptedPacket))
							{
								bParser.MoveTo(4);
								tempHeader.PacketId = bParser.ReadByte();
								tempHeader.PacketType = type;
								// assumedLength includes the packet id byte, hence the minus one.
								tempHeader.Content = bParser.ReadBytes(assumedLength - 1);
								// Advances by the encrypted length, not the decrypted size, so the
								// next packet starts right after this one.
								bytesProcessed += 1 + (length - 1);
							}
						}
						else
						{
							tempHeader.PacketId = parser.ReadByte();
							// length includes the packet id byte. Example: length 10 gives a
							// 1-byte id and 9 content bytes, for 18 bytes processed in total.
							tempHeader.Content = parser.ReadBytes(length - 1);
							bytesProcessed += length;
						}
					}
					else
					{
						tempHeader.Content = parser.ReadBytes(length);
						bytesProcessed += length;
					}
				}
				else
				{
					// The body is incomplete. bytesProcessed is reset to 0 so the whole packet is
					// parsed again once more data arrives.
					bytesProcessed = 0;
					header = null;
					return false;
				}

				header = tempHeader;
				// Returns true only when bytes remain after this packet. A packet that exactly
				// fills the buffer still sets header but returns false.
				return (bytesRemaining - bytesProcessed) > 0;
			}
	}
}

/*
 * Holds a fixed-size row of hex digits and a write cursor, and KeyGenerator adds two such rows
 * position by position. Write, Skip and WriteChecksum each advance Position and return the line,
 * so calls can be chained. Writes past the end are dropped, and a Skip that would pass the end
 * does nothing.
 */
using System.Text;

namespace ProtectorNet.Licensing.Abstract.Keygen;
public class KeyLine
{
    private byte _size;
    private byte[] _line;

    public byte[] Line { get => _line; }
    public int Size { get => _size; }
    public byte Position { get; private set; } = 0;

    public KeyLine(byte size = 25)
    {
        _size = size;
        _line = new byte[size];
    }

    public KeyLine Skip(byte count = 1)
    {
        if ((count + Position) > _size)
            return this;

        Position += count;

        return this;
    }

    public KeyLine Write(string byteString)
    {
        // Each character is parsed as a single hex digit, so "1F" fills two positions with 1 and
        // 15; a character that is not hex throws FormatException.
        foreach (var b in byteString.Select(e => byte.Parse(e.ToString(), System.Globalization.NumberStyles.HexNumber)))
        {
            if (Position >= _size)
                break;

            _line[Position] = b;
            Position++;
        }

        return this;
    }

    /// <summary>
    /// Simple check-sum: just add all bytes in hex value and only keep lower 2 digits.
    /// </summary>
    /// <param name="byteString"></param>
    /// <returns></returns>
    public KeyLine WriteChecksum(string byteString)
    {
        // For example, "AB" sums to 65+66=131=0x83, which is written as the two digits 8 and 3.
        byte[] bytes = Encoding.ASCII.GetBytes(byteString);

        int val = 0;

        foreach (var b in bytes) val += b;
        val &= 0xFF;

        Write(val.ToString("X2"));
        return this;
    }
}

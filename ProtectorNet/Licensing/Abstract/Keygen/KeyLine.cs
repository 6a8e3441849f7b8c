/*
 * Holds a fixed-size line of nibbles (values 0–15) that are written one after another at a moving
 * Position. Write parses hex digits, Skip leaves positions untouched, and WriteChecksum stores a
 * two-digit checksum.
 */
using System.Linq;
using System.Text;

namespace ProtectorNet.Licensing.Abstract.Keygen;

public class KeyLine
{
    public byte Position { get; private set; } = 0;
    private byte _size;
    private byte[] _line;

    public byte[] Line { get => _line; }
    public int Size { get => _size; }

    public KeyLine(byte size = 25)
    { 
        _size = size;
        _line = new byte[size];
    }

    public KeyLine Skip(byte count = 1)
    {
        // A skip that would pass the end leaves Position unchanged rather than moving it part of
        // the way.
        if (count + Position > _size)
        {
            return this;
        }

        Position += count;

        return this;
    }


    public KeyLine Write(string byteString)
    {
        // Each character is one hex digit and becomes one nibble; "A5" stores 10 and 5. Digits
        // beyond the line's size are dropped.
        foreach (var val in byteString.Select(e => byte.Parse(e.ToString(), System.Globalization.NumberStyles.HexNumber)))
        {
            if (Position >= _size)
                break;

            _line[Position] = val;

            ++Position;
        }

        return this;
    }

    /// <summary>
    /// Sums the ASCII codes and keeps the low 8 bits, then writes them as two nibbles; for example,
    /// "AB" gives 65+66=131 = 0x83, stored as 8 and 3.
    /// </summary>
    public KeyLine WriteChecksum(string byteString)
    {

        var bytes = Encoding.ASCII.GetBytes(byteString);
        int checksum = 0;

        foreach (var b in bytes)
        {
            checksum += b;
        }

        checksum &= 0xff;

        this.Write(checksum.ToString("X2"));
        return this;
    }
}

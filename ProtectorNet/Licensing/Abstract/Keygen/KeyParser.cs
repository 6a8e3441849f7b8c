/*
 * Decodes a key produced by KeyGenerator. ParseKey normalises the text, restores the group order
 * and turns each character into its CharacterMap index. Callers then subtract the nibble lines
 * they know with ExtractValue and ExtractChecksum, and read or validate the remaining nibbles at
 * fixed positions. ParseKey must run first because it creates _data; every other method reads it.
 * Each method returns this so the calls can be chained.
 */
using System;
using System.Linq;
using System.Text;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Licensing.Abstract.Keygen;

public class KeyParser
{
    private readonly IKeygenParameters _keygenParams;
    private byte[] _data;

    public KeyParser(IKeygenParameters keygenParams)
    {
        _keygenParams = keygenParams;
    }

    public KeyParser ParseKey(string licenseKey)
    {
        // Dashes are removed and the generator's 'O'→'Y' swap is undone, so lowercase input is
        // also accepted.
        licenseKey = licenseKey.ToUpper().Replace("-", "").Replace("Y", "O");
        // The order index is the CharacterMap index of the last character. If that character is
        // absent, the index is -1, which formats as "FFFFFFFF" and makes byte.Parse throw.
        var order = byte.Parse(Array.IndexOf(_keygenParams.CharacterMap, licenseKey.Last()).ToString("X"), System.Globalization.NumberStyles.HexNumber);

        var mess = string.Empty;

        for (int i = 1; i <= 4; ++i)
        {
            // Finds the slot where group number i was placed and takes those 5 characters, which
            // restores groups 1 to 4 in their natural order.
            mess += licenseKey.Substring(Array.IndexOf(_keygenParams.OrderMap[order], i) * 5, 5);
        }

        // append last part
        mess += licenseKey[20..];

        _data = new byte[mess.Length];

        for (int i = 0; i < _data.Length; ++i)
        {
            var indexof = Array.IndexOf(_keygenParams.CharacterMap, mess[i]);

            // A character missing from CharacterMap gives -1 and rejects the key.
            if (indexof < 0 || indexof > _keygenParams.CharacterMap.Length)
                throw new InvalidOperationException("Invalid Key");

            _data[i] = (byte)indexof;
        }

        return this;
    }

    /// <summary>
    /// Subtracts one nibble per hex digit, starting at position, which undoes the generator's
    /// per-position sum. Digits that would run past the data are ignored.
    /// </summary>
    public KeyParser ExtractValue(byte position, string byteString)
    {
        int count = 0;
        foreach (var val in byteString.Select(e => byte.Parse(e.ToString(), System.Globalization.NumberStyles.HexNumber)))
        {
            var index = position + count;

            if (index >= _data.Length)
                break;

            _data[index] -= val;
            ++count;
        }

        return this;
    }

    /// <summary>
    /// Removes the two checksum nibbles that WriteChecksum added for the same string.
    /// </summary>
    public KeyParser ExtractChecksum(byte position, string byteString)
    {
        var checksum = CalculateChecksum(byteString);
        this.ExtractValue(position, checksum.ToString("X2"));
        return this;
    }

    /// <summary>
    /// Joins the two nibbles at position into one byte; for example, 8 and 3 give "83" = 131. If
    /// that byte does not match the checksum of byteString, the check is repeated with leading '0'
    /// characters removed before it throws.
    /// </summary>
    public KeyParser ValidateChecksum(byte position, string byteString, string label)
    {
        // validate checksum
        var checksumString = _data[position].ToString("x") + _data[position + 1].ToString("x");
        var checksum16 = byte.Parse(checksumString.ToString(), System.Globalization.NumberStyles.HexNumber);

        if (checksum16 != CalculateChecksum(byteString))
        {
            // try with zero
            if (checksum16 != CalculateChecksum(byteString.TrimStart('0')))
                throw new ArgumentOutOfRangeException($"Checksum validation failed for {label}");
        }

        return this;
    }

    /// <summary>
    /// Checks a slot where two checksums were written on top of each other. For example, 0x83 and
    /// 0x2A must leave 8+2=10 at position and 3+10=13 at position+1.
    /// </summary>
    public KeyParser ValidateChecksum(byte position, string byteString, string byteString2, string label)
    {
        // validate checksum
        var checksum1 = CalculateChecksum(byteString);
        var checksum2 = CalculateChecksum(byteString2);

        var b11 = int.Parse(checksum1.ToString("X2")[0].ToString(), System.Globalization.NumberStyles.HexNumber);
        var b12 = int.Parse(checksum2.ToString("X2")[0].ToString(), System.Globalization.NumberStyles.HexNumber);
        var b21 = int.Parse(checksum1.ToString("X2")[1].ToString(), System.Globalization.NumberStyles.HexNumber);
        var b22 = int.Parse(checksum2.ToString("X2")[1].ToString(), System.Globalization.NumberStyles.HexNumber);

        var c1 = b11 + b12;
        var c2 = b21 + b22;

        if (c1 != _data[position] || c2 != _data[position + 1])
        {
            throw new ArgumentOutOfRangeException($"Checksum validation failed for {label}");
        }

        return this;
    }

    /// <summary>
    /// Joins two nibbles as hex digits; for example, 10 and 5 give "A5" = 165.
    /// </summary>
    public KeyParser ReadByte(byte position, out byte val)
    {
        val = byte.Parse(String.Join("", _data.Skip(position).Take(2).Select(a => a.ToString("X"))), System.Globalization.NumberStyles.HexNumber);
        return this;
    }

    /// <summary>
    /// Reads four nibbles in the same way to form a 16-bit value.
    /// </summary>
    public KeyParser ReadUShort(byte position, out ushort val)
    {
        val = ushort.Parse(String.Join("", _data.Skip(position).Take(4).Select(a => a.ToString("X"))), System.Globalization.NumberStyles.HexNumber);
        return this;
    }

    public KeyParser ReadHex(byte position, int count, out string hexString)
    {
        hexString = String.Join("", _data.Skip(position).Take(count).Select(a => a.ToString("X")));
        return this;
    }
    /// <summary>
    /// Reads five nibbles as one hex number and formats it as six decimal digits, YYMMDD, with "20"
    /// put before the year. When the first two nibbles are both 15, no date is returned.
    /// </summary>
    public KeyParser ReadDateTime(byte position, out DateTime? val)
    {
        var year = Convert.ToInt32(String.Join("", _data.Skip(position).Take(5).Select(a => a.ToString("X"))), 16).ToString("D6");

        if (_data[(int)position] == 0xF && _data[position + 1] == 0xF)
        {
            val = null;
            return this;
        }

        val = new DateTime(Convert.ToInt32("20" + year.Substring(0, 2)), Convert.ToInt32(year.Substring(2, 2)), Convert.ToInt32(year.Substring(4, 2)));
        return this;
    }

    /// <summary>
    /// Computes the same checksum as KeyLine.WriteChecksum, so values written by the generator can
    /// be compared here.
    /// </summary>
    private byte CalculateChecksum(string byteString)
    {
        var bytes = Encoding.ASCII.GetBytes(byteString);
        int checksum = 0;

        foreach (var b in bytes)
        {
            checksum += b;
        }

        checksum &= 0xff;

        return (byte)checksum;
    }
}

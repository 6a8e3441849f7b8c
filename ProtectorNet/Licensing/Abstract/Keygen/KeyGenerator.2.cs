/*
 * Turns two digit lines into a dashed key; callers fill the lines through Line1 and Line2 first.
 * Generate adds each position's digits to pick a CharacterMap character. It then reorders the
 * first four five-character blocks by OrderMap[order], appends the fifth block unchanged and swaps
 * O for Y.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Licensing.Abstract.Keygen;
public class KeyGenerator
{
    private readonly IKeygenParameters _data;

    public KeyLine Line1 { get; private set; } = new KeyLine(25);
    public KeyLine Line2 { get; private set; } = new KeyLine(25);

    public KeyGenerator(IKeygenParameters keygenParameters)
    {
        _data = keygenParameters;
    }

    public string Generate(int order)
    {
        var line = string.Empty;
        
        for(int i=0; i<Line1.Size; i++)
            line += _data.CharacterMap[Line1.Line[i] + Line2.Line[i]].ToString();

        List<string> lines = new List<string>();
        var orders = _data.OrderMap[order];

        for (int i = 0; i < orders.Length; i++)
            lines.Add(line.Substring((orders[i] - 1) * 5, 5));

        // The fifth block is never reordered, so KeyParser can read its last character before
        // undoing the shuffle.
        lines.Add(line.Substring(20));
        return string.Join("-", lines).Replace('O', 'Y');
    }
}

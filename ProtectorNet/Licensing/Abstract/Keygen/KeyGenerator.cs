/*
 * Builds a 25-character license key from two nibble lines filled by callers through KeyLine. Each
 * position's two nibbles are summed and mapped to a character through the parameters'
 * CharacterMap. The first 20 characters are then emitted as four 5-character groups in the
 * sequence chosen by OrderMap[order]. The last 5 characters follow unchanged, and KeyParser
 * reverses these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
        var mess = string.Empty;

        for (int i = 0; i < Line1.Size; i++)
        {
            // The sum of two nibbles ranges from 0 to 30, so CharacterMap needs at least 31
            // entries.
            mess += _data.CharacterMap[(Line1.Line[i] + Line2.Line[i])];
        }

        List<string> groups = [];

        //split into 4 groups of 5
        var maps = _data.OrderMap[order];
        for (int i = 0; i < maps.Length; i++)
        {
            // Each map entry is a 1-based group number; for example, a map of {3,1,4,2} emits
            // characters 10–14, then 0–4, 15–19 and 5–9.
            groups.Add(mess.Substring((maps[i] - 1) * 5, 5));
        }

        // add 5 to end
        groups.Add(mess[20..]);

        // Every 'O' becomes 'Y'; KeyParser maps it back before decoding.
        return string.Join("-", groups).Replace('O', 'Y');
    }
}

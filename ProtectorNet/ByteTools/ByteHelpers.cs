/*
 * Splits an integer at a bit position: the bits above baseVal become the returned value and the
 * low baseVal bits become outVal2. Each part is converted to an enum or through
 * Convert.ChangeType.
 */
using System;
namespace ProtectorNet.ByteTools
{
    public static class ByteHelpers
    {
        public static V1T ExtractShiftedValues<V1T, V2T>(uint inputVal, int baseVal, out V2T outVal2)
        {
            var outVal = inputVal >> baseVal;
            // Subtracting the shifted-back high part leaves the low bits, so 0x1234 with baseVal 8
            // gives 0x12 and 0x34.
            var temp = inputVal - ((inputVal >> baseVal) << baseVal);
            outVal2 = typeof(V2T).IsEnum ? (V2T)Enum.ToObject(typeof(V2T), temp) : (V2T)Convert.ChangeType(temp, typeof(V2T));
            return typeof(V1T).IsEnum ? (V1T)Enum.ToObject(typeof(V1T), outVal) : (V1T)Convert.ChangeType(outVal, typeof(V1T));
        }

        public static V1T ExtractShiftedValues<V1T, V2T>(int inputVal, int baseVal, out V2T outVal2)
        {
            var outVal = inputVal >> baseVal;
            var temp = inputVal - ((inputVal >> baseVal) << baseVal);
            outVal2 = typeof(V2T).IsEnum ? (V2T)Enum.ToObject(typeof(V2T), temp) : (V2T)Convert.ChangeType(temp, typeof(V2T));
            return typeof(V1T).IsEnum ? (V1T)Enum.ToObject(typeof(V1T), outVal) : (V1T)Convert.ChangeType(outVal, typeof(V1T));
        }
    }
}

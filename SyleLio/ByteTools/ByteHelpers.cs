/*
 * Splits an integer at a bit boundary into a high part and a low part, and converts each part to a
 * requested enum or numeric type. The uint and int overloads run the same steps.
 */
using System;

namespace ProtectorNet.ByteTools
{
    public static class ByteHelpers
    {
        public static V1T ExtractShiftedValues<V1T, V2T>(uint inputVal, int baseVal, out V2T outVal2)
        {
            var val1 = inputVal >> baseVal;
            // Subtracting the value with its low bits cleared leaves only those low bits. With
            // input 0x1234 and base 8, the method returns 0x12 and outputs 0x34. With int -1 and
            // base 4, the high part is -1 and the low part is 15.
            var val2 = inputVal - ((inputVal >> baseVal) << baseVal);
            // Convert.ChangeType throws OverflowException when a part does not fit the target
            // type, for example 300 into byte.
            outVal2 = typeof(V2T).IsEnum ? (V2T)Enum.ToObject(typeof(V2T), val2) : (V2T)Convert.ChangeType(val2, typeof(V2T));
            return typeof(V1T).IsEnum ? (V1T)Enum.ToObject(typeof(V1T), val1) : (V1T)Convert.ChangeType(val1, typeof(V1T));
        }
        public static V1T ExtractShiftedValues<V1T, V2T>(int inputVal, int baseVal, out V2T outVal2)
        {
            var val1 = inputVal >> baseVal;
            var val2 = inputVal - ((inputVal >> baseVal) << baseVal);
            outVal2 = typeof(V2T).IsEnum ? (V2T)Enum.ToObject(typeof(V2T), val2) : (V2T)Convert.ChangeType(val2, typeof(V2T));
            return typeof(V1T).IsEnum ? (V1T)Enum.ToObject(typeof(V1T), val1) : (V1T)Convert.ChangeType(val1, typeof(V1T));
        }

    }
}

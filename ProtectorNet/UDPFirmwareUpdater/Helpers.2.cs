using System;
using System.Linq;

namespace ProtectorNet.UDPFirmwareUpdater
{ 
    public static class Helpers
    {
        /// <summary>
        /// Converts a string of hex characters to a byte array
        /// </summary>
        /// <param name="inputStrings">An variable length string. The length of each string must be evenly divisible by 2.</param>
        /// <returns></returns>
        /// <exception cref="Exception">Thrown if a length of one of the string parameters is not evenly divisible by 2</exception>
        public static byte[] ConvertToHex(params string[] inputStrings)
        {
            int totalStringLength = inputStrings.Sum(a => a.Length);

            var result = new byte[totalStringLength/2];

            int totalIndex = 0;

            foreach (var input in inputStrings)
            {
                int innerTotal = 0;
 
                for (int i = 0; i < input.Length; i += 2)
                {
                    
                    result[totalIndex + innerTotal] = byte.Parse(input.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                    innerTotal++;
               }

                totalIndex += innerTotal;
                
            }

            return result;
            
        }


        /// <summary>
        /// Nibble table for a CRC-16 with polynomial 0x1021 and initial value 0.
        /// </summary>
        static readonly ushort[] crc_table = new ushort[] { 0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50a5, 0x60c6, 0x70e7,
                                                             0x8108, 0x9129, 0xa14a, 0xb16b, 0xc18c, 0xd1ad, 0xe1ce, 0xf1ef, };
        /// <summary>
        /// Processes each byte high nibble first, then low nibble; a length of 0 returns 0. The
        /// range from startAddress must lie inside data.
        /// </summary>
        internal static ushort CalculateCrc(byte[] data, int length, int startAddress = 0)
        {
            uint c;
            ushort crc = 0;


            int cnt = length;

            while (cnt-- != 0)
            {
                c = (uint)((crc >> 12) ^ (data[startAddress] >> 4));
                crc = (ushort)(crc_table[c & 0xF] ^ (crc << 4));

                c = (uint)((crc >> 12) ^ data[startAddress]);
                crc = (ushort)(crc_table[c & 0xF] ^ (crc << 4));

                startAddress++;
            }

            return (ushort)(crc & 0xFFFF);
        }
    }
}

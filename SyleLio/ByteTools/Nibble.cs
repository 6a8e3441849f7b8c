/*
 * Packs two 4-bit values into one byte, low in bits 0–3 and high in bits 4–7.
 * ByteWriter.WriteNibble writes that byte.
 */
namespace ProtectorNet.ByteTools
{
    public struct Nibble
    {
        public byte values;
        public byte GetHighValue() { return (byte)((values & 0xF0) >> 4); }
        public byte GetLowValue() { return (byte)((values & 0x0F)); }
        /// <summary>
        /// Inputs are not masked. Low 3 with hi 2 gives 0x23, but a low value above 15 spills into
        /// the high bits.
        /// </summary>
        public void SetValue(int low, int hi) { values = (byte)(low + (hi << 4)); }

        public Nibble(int low, int hi)
        {
            values = (byte)(low + (hi << 4));
        }
    }
}

/*
 * Packs two 4-bit values into one byte, low in bits 0-3 and high in bits 4-7, so (3, 10) gives
 * 0xA3. Low values above 15 spill into the high half.
 */
namespace ProtectorNet.ByteTools
{
    public struct Nibble
    {
        public byte values;

        public byte GetHighValue() => (byte)((values & 0xf0) >> 4);
        public byte GetLowValue() => (byte)((values & 0x0f));

        public void SetValue(int low, int hi)
        {
            values = (byte)(low + (hi << 4));
        }

        public Nibble(int low, int hi)
        {
            values = (byte)(low + (hi << 4));
        }
    }
}

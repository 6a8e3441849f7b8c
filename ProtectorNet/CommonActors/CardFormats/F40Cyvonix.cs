/*
 * Encodes and decodes a 40-bit card layout. The bits of an 8-bit site code and a 16-bit card
 * number are scattered through it, some repeated inverted, among ten check bits, each derived from
 * a pair of card bits. Encode builds the layout as a 40-character binary string and packs it into
 * five bytes, most significant first. Decode picks the site and card bits out of fixed byte
 * positions, flipping back bits stored only inverted, and ignores the other copies and check bits.
 */
namespace ProtectorNet.CommonActors.CardFormats
{
    public class F40Cyvonix : BaseCardFormat
    {
        public override CardType Type => CardType.Standard;

        public override int BitLength => 40;

        public override bool FullFormat => true;

        public override uint? FixedSiteCode => null;

        public override int SiteCodeRange => 0xFF;

        public override int CardNumberRange => 0xFFFF;

        public override byte[] Encode(uint siteCode, long cardNumber)
        {
            // Convert the site code and card number to their respective binary representations
            var a = Convert.ToString(int.Parse(siteCode + ""), 2).ToString();
            var b = Convert.ToString(int.Parse(cardNumber + ""), 2).ToString();

            // The indexing below counts from the left. b[c - 1] is the lowest card bit and a[d -
            // 8] the highest site bit only while the strings are exactly 16 and 8 characters long,
            // which holds for card up to 65535 and site up to 255. int.Parse throws
            // OverflowException for a card number above int.MaxValue.
            b = b.PadLeft(16, '0');
            a = a.PadLeft(8, '0');

            var c = 16;
            var d = 8;

            // Each check bit counts the '1's in a two-character string by splitting on '1'; "10"
            // splits into two pieces, which means one '1'. The == 0 forms give the XOR of the two
            // bits and the != 0 forms its inverse. So e is b[15] XOR b[13], and f is 1 when b[11]
            // equals b[10].
            var e = (string.Concat(b[c - 1], b[c - 3]).Split('1').Length - 1) % 2 == 0 ? "0" : "1";
            var f = (string.Concat(b[c - 5], b[c - 6]).Split('1').Length - 1) % 2 != 0 ? "0" : "1";
            var g = (string.Concat(b[c - 2], b[c - 4]).Split('1').Length - 1) % 2 == 0 ? "0" : "1";
            var h = (string.Concat(b[c - 9], b[c - 1]).Split('1').Length - 1) % 2 != 0 ? "0" : "1";
            var i = (string.Concat(b[c - 1], b[c - 3]).Split('1').Length - 1) % 2 != 0 ? "0" : "1";
            var j = (string.Concat(b[c - 3], b[c - 12]).Split('1').Length - 1) % 2 == 0 ? "0" : "1";
            var k = (string.Concat(b[c - 1], b[c - 2]).Split('1').Length - 1) % 2 == 0 ? "0" : "1";
            var l = (string.Concat(b[c - 12], b[c - 13]).Split('1').Length - 1) % 2 != 0 ? "0" : "1";
            var m = (string.Concat(b[c - 8], b[c - 9]).Split('1').Length - 1) % 2 == 0 ? "0" : "1";
            var n = (string.Concat(b[c - 4], b[c - 5]).Split('1').Length - 1) % 2 != 0 ? "0" : "1";

            // The chain starts with the string returned by inverseBit, so every later char is
            // appended as text; a leading bare char would add character codes numerically. The 40
            // characters run most significant first, so the first one becomes bit 7 of byte 0.
            var r = inverseBit(a[d - 5]) +
                         a[d - 4] +
                         inverseBit(b[c - 14]) +
                         e +
                         b[c - 1] +
                         b[c - 15] +
                         f +
                         b[c - 8] +
                         a[d - 8] +
                         inverseBit(b[c - 2]) +
                         inverseBit(b[c - 3]) +
                         a[d - 1] +
                         b[c - 11] +
                         g +
                         inverseBit(b[c - 1]) +
                         b[c - 7] +
                         h +
                         a[d - 2] +
                         inverseBit(b[c - 9]) +
                         i +
                         inverseBit(b[c - 10]) +
                         b[c - 3] +
                         j +
                         a[d - 7] +
                         b[c - 6] +
                         inverseBit(b[c - 10]) +
                         b[c - 13] +
                         inverseBit(b[c - 9]) +
                         b[c - 4] +
                         k +
                         a[d - 3] +
                         inverseBit(b[c - 10]) +
                         inverseBit(b[c - 1]) +
                         l +
                         b[c - 5] +
                         m +
                         b[c - 16] +
                         a[d - 6] +
                         b[c - 12] +
                         n;

            return ConvertBinaryStringToHex(r);
        }

        protected string inverseBit(char bit)
        {
            return bit == '1' ? "0" : "1";
        }

        /// <summary>
        /// There is no length check, so fewer than five bytes throws IndexOutOfRangeException.
        /// Decode's table reads the bytes in the reverse order of Encode's output, so it turns them
        /// round first: Encode puts card bit 0 at mask 0x08 of its first byte, read as data[4] &amp; 0x08.
        /// </summary>
        public override Tuple<uint, long> Decode(byte[] data)
        {
            // Desktop K40 Wiegand Key Card Decoder
            data = new[] { data[4], data[3], data[2], data[1], data[0] };

            uint siteCode = 0;
            if ((data[3] & 0x10) != 0) siteCode = 1;
            if ((data[2] & 0x40) != 0) siteCode = siteCode | 2;
            if ((data[1] & 0x02) != 0) siteCode = siteCode | 4;
            if ((data[4] & 0x40) != 0) siteCode = siteCode | 8;
            if ((data[4] & 0x80) == 0) siteCode = siteCode | 0x10;
            if ((data[0] & 0x04) != 0) siteCode = siteCode | 0x20;
            if ((data[2] & 0x01) != 0) siteCode = siteCode | 0x40;
            if ((data[3] & 0x80) != 0) siteCode = siteCode | 0x80;

            long cardCode = 0;
            if ((data[4] & 0x08) != 0)
                cardCode = 1;
            if ((data[3] & 0x40) == 0)
                cardCode = cardCode | 2;
            if ((data[2] & 0x04) != 0)
                cardCode = cardCode | 4;
            if ((data[1] & 0x08) != 0)
                cardCode = cardCode | 8;
            if ((data[0] & 0x20) != 0)
                cardCode = cardCode | 0x10;
            if ((data[1] & 0x80) != 0)
                cardCode = cardCode | 0x20;
            if ((data[3] & 0x01) != 0)
                cardCode = cardCode | 0x40;
            if ((data[4] & 0x01) != 0)
                cardCode = cardCode | 0x80;
            if ((data[2] & 0x20) == 0)
                cardCode = cardCode | 0x100;
            if ((data[2] & 0x08) == 0)
                cardCode = cardCode | 0x200;
            if ((data[3] & 0x08) != 0)
                cardCode = cardCode | 0x400;
            if ((data[0] & 0x02) != 0)
                cardCode = cardCode | 0x800;
            if ((data[1] & 0x20) != 0)
                cardCode = cardCode | 0x1000;
            if ((data[4] & 0x20) == 0)
                cardCode = cardCode | 0x2000;
            if ((data[4] & 0x04) != 0)
                cardCode = cardCode | 0x4000;
            if ((data[0] & 8) != 0)
                cardCode = cardCode | 0x8000;

            return new Tuple<uint, long>(siteCode, cardCode);
        }

        private byte[] ConvertBinaryStringToHex(string binary)
        {
            if (string.IsNullOrEmpty(binary))
            {
                return Array.Empty<byte>();
            } // Calculate the number of bytes

            // A length that is not a multiple of 8 is padded with leading zeros to whole bytes, so
            // 10 characters become 16 and yield two bytes. Encode's 40 characters fill exactly
            // five bytes.
            int numBytes = (int)Math.Ceiling((decimal)binary.Length / 8);
            List<byte> byteList = new();
            if (binary.Length % 8 != 0)
            {
                binary = binary.PadLeft(numBytes * 8, '0');
            }

            // Convert binary string to bytes
            for (int i = 0; i < binary.Length; i += 8)
            {
                byteList.Add(Convert.ToByte(binary.Substring(i, 8), 2));
            }

            return byteList.ToArray();
        }

    }
}

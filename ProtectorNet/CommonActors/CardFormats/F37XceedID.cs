/*
 * Encodes and decodes a 37-bit layout: four zero bits, a 12-bit site code and a 19-bit card
 * number, framed by a leading and a trailing parity bit. Encode builds it as a binary string and
 * returns it as five big-endian bytes.
 */
namespace ProtectorNet.CommonActors.CardFormats
{
    public class F37XceedID : BaseCardFormat
    {
        public override CardType Type => CardType.XceedID37;

        public override int BitLength => 37;

        public override bool FullFormat => true;

        public override uint? FixedSiteCode => null;

        public override int SiteCodeRange => 4095;

        public override int CardNumberRange => 0x7FFFF;

        public override byte[] Encode(uint siteCode, long cardNumber)
        {
            if (siteCode > SiteCodeRange)
                throw new ArgumentOutOfRangeException(nameof(siteCode), $"Site code must be between 0 and {SiteCodeRange}.");
            if (cardNumber < 0 || cardNumber > CardNumberRange)
                throw new ArgumentOutOfRangeException(nameof(cardNumber), $"Card number must be between 0 and {CardNumberRange}.");

            string siteCodeBin = Convert.ToString((int)siteCode, 2).PadLeft(12, '0');
            string cardNumberBin = Convert.ToString((int)cardNumber, 2).PadLeft(19, '0');

            string unwrapped = "0000" + siteCodeBin + cardNumberBin;

            // p0 makes the ones in the first 18 characters plus itself even, and p1 makes the ones
            // in characters 17–34 plus itself odd; the two groups share character 17. Site 1 and
            // card 1 give p0 '1' and p1 '0', so the value is 2^36 + 2^20 + 2 and the bytes are 10
            // 00 10 00 02.
            char p0 = CountOnes(unwrapped[..18]) % 2 == 0 ? '0' : '1';
            char p1 = CountOnes(unwrapped.Substring(17, 18)) % 2 == 1 ? '0' : '1';

            string wrapped = $"{p0}{unwrapped}{p1}";
            ulong cardValue = Convert.ToUInt64(wrapped, 2);

            return new byte[]
            {
            (byte)((cardValue >> 32) & 0x1F),
            (byte)((cardValue >> 24) & 0xFF),
            (byte)((cardValue >> 16) & 0xFF),
            (byte)((cardValue >> 8) & 0xFF),
            (byte)(cardValue & 0xFF)
            };
        }

        public override Tuple<uint, long> Decode(byte[] data)
        {
            if (data == null || data.Length != 5)
                throw new ArgumentException("Data must be a 5-byte array.", nameof(data));

            ulong bits = ((ulong)(data[0] & 0x1F) << 32)
                       | ((ulong)data[1] << 24)
                       | ((ulong)data[2] << 16)
                       | ((ulong)data[3] << 8)
                       | data[4];

            // After p1 is dropped, the card number is the low 19 bits and the site code the next
            // 12. p0 lands above the 0xFFF mask, so the example decodes to site 1, card 1, and
            // neither parity bit is checked.
            bits >>= 1;

            uint cardNumber = (uint)(bits & 0x7FFFF);
            uint siteCode = (uint)((bits >> 19) & 0xFFF);

            return new Tuple<uint, long>(siteCode, cardNumber);
        }

        private static int CountOnes(string bits)
        {
            int count = 0;
            for (int i = 0; i < bits.Length; i++)
            {
                if (bits[i] == '1') count++;
            }
            return count;
        }
    }
}

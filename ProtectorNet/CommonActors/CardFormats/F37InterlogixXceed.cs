/*
 * Encodes and decodes a 37-bit layout: five LeadingBits, a 12-bit site code, a 19-bit card number
 * and a final parity bit computed over the other 36 bits. The result is emitted as five big-endian
 * bytes.
 */
namespace ProtectorNet.CommonActors.CardFormats
{
    public class F37InterlogixXceed : BaseCardFormat
    {
        public override CardType Type => CardType.Interlogix;

        public override int BitLength => 37;

        public override bool FullFormat => true;

        public override uint? FixedSiteCode => null;

        public override int SiteCodeRange => 4095;

        public override int CardNumberRange => 524287;

        /// <summary>
        /// LeadingBits sits in bits 32–36. Subclasses can override it, Encode rejects values
        /// outside 0–31, and Decode never reads it back.
        /// </summary>
        public virtual int LeadingBits => 0x03;

        public override byte[] Encode(uint siteCode, long cardNumber)
        {
            if (siteCode > SiteCodeRange)
                throw new ArgumentOutOfRangeException(nameof(siteCode), $"Site code must be between 0 and {SiteCodeRange}.");
            if (cardNumber < 0 || cardNumber > CardNumberRange)
                throw new ArgumentOutOfRangeException(nameof(cardNumber), $"Card number must be between 0 and {CardNumberRange}.");
            if (LeadingBits < 0 || LeadingBits > 31)
                throw new ArgumentOutOfRangeException(nameof(LeadingBits), "LeadingBits must fit in 5 bits.");

            ulong bits = ((ulong)LeadingBits << 32)
                       | ((ulong)siteCode << 20)
                       | (ulong)(cardNumber << 1);

            // The parity bit makes the count of ones across the whole value odd. With LeadingBits
            // 3, site 1 and card 1 the value has four ones, so the parity bit is 1 and the bytes
            // are 03 00 10 00 03.
            int oddParityBit = ComputeOddParityBit(bits);
            ulong fullBits = bits | (ulong)oddParityBit;

            return new byte[]
            {
            (byte)((fullBits >> 32) & 0x1F),
            (byte)((fullBits >> 24) & 0xFF),
            (byte)((fullBits >> 16) & 0xFF),
            (byte)((fullBits >> 8) & 0xFF),
            (byte)(fullBits & 0xFF)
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

            // Shifting out the parity bit leaves the card number in the low 19 bits and the site
            // code in the next 12. The 0xFFF mask cuts off LeadingBits, so the example decodes to
            // site 1, card 1.
            bits >>= 1;

            uint cardNumber = (uint)(bits & 0x7FFFF);
            uint siteCode = (uint)((bits >> 19) & 0xFFF);

            return new Tuple<uint, long>(siteCode, cardNumber);
        }

        private static int ComputeOddParityBit(ulong value)
        {
            int ones = CountBits(value);
            return ones % 2 == 0 ? 1 : 0;
        }

        private static int CountBits(ulong value)
        {
            int count = 0;
            while (value > 0)
            {
                count += (int)(value & 1);
                value >>= 1;
            }
            return count;
        }
    }
}

/*
 * Packs and unpacks two card formats as big-endian byte arrays. The 36-bit layout holds a prefix,
 * an 8-bit site code and a 16-bit card number; the 50-bit layout holds a 16-bit site code, a
 * 32-bit card number and a trailing flag bit. Encode validates the ranges, ORs the shifted fields
 * into one ulong and splits it into bytes. Decode rebuilds the ulong, drops bit 0 and masks the
 * fields back out.
 */
namespace ProtectorNet.CommonActors.CardFormats
{
    public class F36KeyscanIndala : BaseCardFormat
    {
        public override CardType Type => CardType.KeyscanIndala;

        public override int BitLength => 36;

        public override bool FullFormat => true;

        public override uint? FixedSiteCode => null;

        public override int SiteCodeRange => 255;

        public override int CardNumberRange => 65535;

        /// <summary>
        /// The prefix occupies bits 25–35, above the site code. Subclasses can override it, Encode
        /// rejects any value outside 0–2047, and Decode never reads it back.
        /// </summary>
        public virtual int PrefixBits => 0x784;

        public override byte[] Encode(uint siteCode, long cardNumber)
        {
            if (siteCode > SiteCodeRange)
                throw new ArgumentOutOfRangeException(nameof(siteCode), $"Site code must be between 0 and {SiteCodeRange}.");
            if (cardNumber < 0 || cardNumber > CardNumberRange)
                throw new ArgumentOutOfRangeException(nameof(cardNumber), $"Card number must be between 0 and {CardNumberRange}.");
            if (PrefixBits < 0 || PrefixBits > 2047)
                throw new ArgumentOutOfRangeException(nameof(PrefixBits), "PrefixBits must fit in 11 bits.");

            // Layout: prefix in bits 25–35, site code in bits 17–24, card number in bits 1–16, and
            // bit 0 left zero. For site 3 and card 5 the last three bytes come out 0x06, 0x00,
            // 0x0A. The prefix fills the first byte and all but the lowest bit of the second.
            ulong bits = ((ulong)PrefixBits << 25)
                       | ((ulong)siteCode << 17)
                       | (ulong)(cardNumber << 1);

            return new byte[]
            {
                (byte)((bits >> 32) & 0x0F),
                (byte)((bits >> 24) & 0xFF),
                (byte)((bits >> 16) & 0xFF),
                (byte)((bits >> 8) & 0xFF),
                (byte)(bits & 0xFF)
            };
        }

        public override Tuple<uint, long> Decode(byte[] data)
        {
            if (data == null || data.Length != 5)
                throw new ArgumentException("Data must be a 5-byte array.", nameof(data));

            ulong bits = ((ulong)(data[0] & 0x0F) << 32)
                       | ((ulong)data[1] << 24)
                       | ((ulong)data[2] << 16)
                       | ((ulong)data[3] << 8)
                       | data[4];

            // Dropping bit 0 realigns the card number to bit 0. The example above then yields card
            // 5 from the low 16 bits and site 3 from the next 8, and no prefix or parity is
            // checked.
            bits >>= 1;

            uint cardNumber = (uint)(bits & 0xFFFF);
            uint siteCode = (uint)((bits >> 16) & 0xFF);

            return new Tuple<uint, long>(siteCode, cardNumber);
        }
    }

    public class F50NORLETO : BaseCardFormat
    {
        public override CardType Type => CardType.NORLETO;

        public override int BitLength => 50;

        public override bool FullFormat => true;

        public override uint? FixedSiteCode => null;

        public override int SiteCodeRange => 65535;

        public override int CardNumberRange => int.MaxValue;

        /// <summary>
        /// 1:odd parity (default)
        /// 0:even parity
        /// </summary>
        public virtual int ParityBit => 0x01;

        public override byte[] Encode(uint siteCode, long cardNumber)
        {
            if (siteCode > 65535)
                throw new ArgumentOutOfRangeException(nameof(siteCode), "Site code must be between 0 and 65535.");
            if (cardNumber < 0 || cardNumber > uint.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(cardNumber), "Card number must be between 0 and 4294967295.");
            if (ParityBit != 0x00 && ParityBit != 0x01)
                throw new ArgumentOutOfRangeException(nameof(ParityBit), "ParityBit must be 0 or 1.");

            // Layout: site code in bits 33–48, card number in bits 1–32, and ParityBit copied as
            // given into bit 0, with no parity computed from the other bits. Site 1, card 1 and
            // ParityBit 1 give 0x2_0000_0003, encoded as 00 00 02 00 00 00 03.
            ulong bits = ((ulong)siteCode << 33)
                       | ((ulong)(cardNumber << 1))
                       | (ulong)ParityBit;

            return new byte[]
            {
                (byte)((bits >> 48) & 0x03),
                (byte)((bits >> 40) & 0xFF),
                (byte)((bits >> 32) & 0xFF),
                (byte)((bits >> 24) & 0xFF),
                (byte)((bits >> 16) & 0xFF),
                (byte)((bits >> 8) & 0xFF),
                (byte)(bits & 0xFF)
            };
        }

        public override Tuple<uint, long> Decode(byte[] data)
        {
            if (data == null || data.Length != 7)
                throw new ArgumentException("Data must be a 7-byte array.", nameof(data));

            ulong bits = ((ulong)(data[0] & 0x03) << 48)
                       | ((ulong)data[1] << 40)
                       | ((ulong)data[2] << 32)
                       | ((ulong)data[3] << 24)
                       | ((ulong)data[4] << 16)
                       | ((ulong)data[5] << 8)
                       | data[6];

            // Shifting out bit 0 discards the flag, so the example bytes decode to site 1, card 1
            // whatever ParityBit was.
            bits >>= 1;

            uint cardNumber = (uint)(bits & 0xFFFFFFFF);
            uint siteCode = (uint)((bits >> 32) & 0xFFFF);

            return new Tuple<uint, long>(siteCode, cardNumber);
        }
    }
}

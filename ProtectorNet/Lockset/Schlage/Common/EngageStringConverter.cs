/*
 * Converts access-card credentials between a site code plus card number and fixed-width
 * Wiegand-style bit strings. It also offers AES string and password helpers, hex and binary text
 * conversions, and a MAC address lookup over ARP. EncryptCredential picks an encoder by CardType;
 * each encoder returns a string of '0' and '1' characters, some with computed parity bits.
 * ConvertBinaryStringToHex turns such a string into hex, and ConvertCredentialString parses hex
 * back into a (card number, site code) pair using fixed shifts and masks. No state is kept between
 * calls, and every AES method builds its own cipher with ECB mode, a zero IV and zero padding.
 */
using System.Net.NetworkInformation;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using ProtectorNet.CommonActors;
using Newtonsoft.Json;

namespace ProtectorNet.Lockset.Schlage.Common
{
    /// <summary>
    /// Has no fields, so calls do not depend on each other or on call order.
    /// </summary>
    public class EngageStringConverter : ICredentialConverter
    {

        /// <summary>
        /// Windows IP helper import: it resolves the hardware address for a destination IPv4
        /// address and writes it into macAddr. It updates physicalAddrLen to the number of bytes
        /// written and returns 0 on success.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(int destIp, int srcIP, byte[] macAddr, ref uint physicalAddrLen);

        /// <summary>
        /// Writes two lowercase hex digits per byte, so {0x0A, 0xFF} gives "0aff" and an empty
        /// array gives "".
        /// </summary>
        public string ByteArrayToHexString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Reverses EncryptString: the key goes through the same ASCII-to-32-byte layout, and the
        /// input is hex text as produced by EncryptString.
        /// </summary>
        public string DecryptString(string input, string key)
        {
            byte[] final = StringToByteArray(key);

            byte[] userKey = new byte[32];
            // Right-aligns the ASCII key in a 32-byte buffer with leading zero bytes. For example,
            // a 3-byte key gets index 29 and fills positions 29–31. A key of 32 bytes or more gets
            // index 0, and only its first 32 bytes are copied.
            int index = userKey.Length - final.Length < 0 ? 0 : userKey.Length - final.Length;
            Array.Copy(final, 0, userKey, index, index == 0 ? 32 : final.Length);

            // The Key setter adopts the array length, so the 32-byte key makes this a 256-bit
            // cipher even though KeySize is set to 128 first. ECB ignores the IV, and zero padding
            // is not stripped on decryption.
            AesManaged aes = new AesManaged
            {
                KeySize = 128,
                Key = userKey,
                BlockSize = 128,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.Zeros,
                IV = new byte[16]
            };

            var crypto = aes.CreateDecryptor(aes.Key, aes.IV);
            // The decoded ciphertext must be a whole number of 16-byte blocks for the decryptor to
            // accept it.
            var byteinput = HexStringToByteArray(input);
            var final2 = crypto.TransformFinalBlock(byteinput, 0, byteinput.Length);

            // The plaintext keeps its trailing zero padding, and ByteArrayToString cuts the text
            // at the first NUL.
            return ByteArrayToString(final2);
        }

        /// <summary>
        /// Encrypts ASCII text under a key derived from the ASCII key text, padded into 32 bytes
        /// exactly as in DecryptString, so the same key string decrypts the result.
        /// </summary>
        public string EncryptString(string input, string key)
        {
            byte[] final = StringToByteArray(key);

            byte[] userKey = new byte[32];
            int index = userKey.Length - final.Length < 0 ? 0 : userKey.Length - final.Length;
            Array.Copy(final, 0, userKey, index, index == 0 ? 32 : final.Length);

            AesManaged aes = new AesManaged
            {
                KeySize = 128,
                Key = userKey,
                BlockSize = 128,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.Zeros,
                IV = new byte[16]
            };

            var crypto = aes.CreateEncryptor(aes.Key, aes.IV);
            // Zero padding rounds the plaintext up to 16-byte blocks: "abc" becomes one block,
            // giving 32 hex characters of output.
            var input2 = StringToByteArray(input);
            var final2 = crypto.TransformFinalBlock(input2, 0, input2.Length);

            return ByteArrayToHexString(final2);
        }

        /// <summary>
        /// Reverses the UTF-16 characters one by one, which is enough for the '0'/'1' strings the
        /// 34-bit encoder and decoder pass through it.
        /// </summary>
        public string stringReverse(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Uses the raw key bytes as given, so the key must be 16, 24 or 32 bytes long, and the key
        /// length sets the AES variant. The output keeps any zero padding.
        /// </summary>
        public byte[] Decrypt(byte[] input, byte[] key)
        {
            AesManaged aes = new AesManaged
            {
                KeySize = 128,
                Key = key,
                BlockSize = 128,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.Zeros,
                IV = new byte[16]
            };

            var crypto = aes.CreateDecryptor(aes.Key, aes.IV);
            var final = crypto.TransformFinalBlock(input, 0, input.Length);

            return final;
        }

        /// <summary>
        /// Byte-level counterpart of Decrypt with the same key-length rule. The input is
        /// zero-padded up to a multiple of 16 bytes.
        /// </summary>
        public byte[] Encrypt(byte[] input, byte[] key)
        {
            AesManaged aes = new AesManaged
            {
                KeySize = 128,
                Key = key,
                BlockSize = 128,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.Zeros,
                IV = new byte[16]
            };

            var crypto = aes.CreateEncryptor(aes.Key, aes.IV);
            var final = crypto.TransformFinalBlock(input, 0, input.Length);

            return final;
        }

        /// <summary>
        /// Reads two characters at each even index as one base-16 byte: "0a1F" gives {0x0A, 0x1F}.
        /// An odd-length string throws on the final one-character Substring, and non-hex characters
        /// throw FormatException.
        /// </summary>
        public byte[] HexStringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        public byte[] StringToByteArray(string input)
        {
            // ASCII encoding turns any character above 127 into '?', so such text does not survive
            // a round trip.
            return Encoding.ASCII.GetBytes(input);
        }

        public string ByteArrayToString(byte[] input)
        {
            string encodedString = Encoding.ASCII.GetString(input);
            // Truncates at the first NUL, which removes the zero padding left by the decryptors.
            // It also drops anything after an embedded NUL.
            if (encodedString.IndexOf('\0') >= 0)
                return encodedString.Substring(0, encodedString.IndexOf('\0'));
            return encodedString;
        }

        /// <summary>
        /// Unlike EncryptString, the key here is hex, so 32 hex characters give a 16-byte AES-128
        /// key. The ciphertext comes back as lowercase hex.
        /// </summary>
        public string EncryptPassword(string input, string key)
        {
            return ByteArrayToHexString(Encrypt(StringToByteArray(input), HexStringToByteArray(key)));
        }

        /// <summary>
        /// Inverse of EncryptPassword: hex ciphertext and hex key in, then the text up to the first
        /// NUL out.
        /// </summary>
        public string DecryptPassword(string input, string key)
        {
            return ByteArrayToString(Decrypt(HexStringToByteArray(input), HexStringToByteArray(key)));
        }

        /// <summary>
        /// Despite the method names, these encoders only lay out bits; no encryption happens. Each
        /// returns a '0'/'1' string whose length depends on the format.
        /// </summary>
        public string EncryptCredential(int SiteCode, long CardNumber, CardType cardType)
        {
            if (cardType == CardType.HIDStandard)
                return Encrypt26(SiteCode, CardNumber);
            else if (cardType == CardType.CSN)
                return Encrypt32BitCSN(SiteCode, CardNumber);
            else if (cardType == CardType.CSNType2)
                return Encrypt32BitsCSNType2(SiteCode, CardNumber);
            else if (cardType == CardType.Continental)
                return Encrypt36BitContinental(SiteCode, CardNumber);
            else if (cardType == CardType.HIDC10001)
                return Encrypt34Bit34HIDC10001(SiteCode, CardNumber);
            else if (cardType == CardType.NORLETO)
                return Encrypt50NORLETO(SiteCode, CardNumber);
            else if (cardType == CardType.Interlogix)
                return Encrypt37BitInterlogix(SiteCode, CardNumber);
            else if (cardType == CardType.XceedID37)
                return Encrypt37BitXceedID(SiteCode, CardNumber);
            else if (cardType == CardType.Valnebex)
            {
                return Encrypt42BitValnebex(SiteCode, CardNumber);
            }
            // Card types without an encoder return null, including several that
            // ConvertCredentialString can decode.
            return null;
        }

        /// <summary>
        /// Kantech 26-bit Weigand format
        /// </summary>
        public string Encrypt26(int SiteCode, long CardNumber)
        {
            // The value is formatted as text and parsed back as int, so a card number above
            // int.MaxValue throws OverflowException. Convert.ToString(…, 2) writes binary without
            // leading zeros, which PadLeft restores below.
            string sitecode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            string CardNo = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            CardNo = CardNo.PadLeft(16, '0');
            sitecode = sitecode.PadLeft(8, '0');

            // Builds 26 characters: a placeholder, 8 site bits, 16 card bits, and a trailing
            // placeholder. This layout holds only for site codes up to 255 and card numbers up to
            // 65535, because wider values are not truncated.
            string BitString = "0" + sitecode + CardNo + "0";
            // Splitting on '1' gives one more piece than there are ones, so Length - 1 is the
            // count of ones. The first placeholder becomes '1' when the first 13 characters hold
            // an odd count, which makes that half even. For site 1 and card 1, the first 13
            // characters hold one '1', so the result starts with '1'.
            if (((BitString.Substring(0, 13).Split('1').Length - 1) % 2) != 0)
            {
                BitString = BitString.Remove(0, 1);
                BitString = "1" + BitString;
            }

            // The trailing placeholder becomes '1' when characters 13–25 hold an even count, which
            // gives the second half odd parity. Remove(25, 1) drops the placeholder before the '1'
            // is appended.
            if (((BitString.Substring(13, 13).Split('1').Length - 1) % 2) == 0)
            {
                BitString = BitString.Remove(25, 1);
                BitString = BitString + "1";
            }

            return BitString;
        }

        /// <summary>
        /// 32 bit credential
        /// </summary>
        public string Encrypt32BitCSN(int SiteCode, long CardNumber)
        {
            // The site code is ignored. long.Parse accepts the full card range, and the card is
            // padded to 32 bits.
            string CardNo = Convert.ToString(long.Parse(CardNumber.ToString()), 2);
            CardNo = CardNo.PadLeft(32, '0');
            return CardNo;
        }

        /// <summary>
        /// 32 bit credential
        /// </summary>
        public string Encrypt32BitsCSNType2(int SiteCode, long CardNumber)
        {
            // Concatenates a 16-bit site code and a 16-bit card number into 32 bits, with no
            // parity.
            string sitecode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            string CardNo = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            CardNo = CardNo.PadLeft(16, '0');
            sitecode = sitecode.PadLeft(16, '0');

            return sitecode + CardNo;
        }

        /// <summary>
        /// HID C1000 1 34 bit wiegand
        /// </summary>
        public string Encrypt34Bit34HIDC10001(int SiteCode, long CardNumber)
        {
            string sitecode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            string CardNo = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            CardNo = CardNo.PadLeft(16, '0');
            sitecode = sitecode.PadLeft(13, '0');
            // Builds 34 bits: a leading '0', a 13-bit site code, "000", a 16-bit card number and a
            // trailing '1'.
            string bitString = "0" + sitecode + "000" + CardNo + "1";
            // Reversal puts the trailing '1' first, so the binary value has no leading zeros.
            // Convert34HIDC10001 relies on that to recover all 34 positions.
            return stringReverse(bitString);
        }

        /// <summary>
        /// Continental 36 bit credential
        /// </summary>
        public string Encrypt36BitContinental(int SiteCode, long CardNumber)
        {
            string sitecode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            string CardNo = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            CardNo = CardNo.PadLeft(16, '0');
            sitecode = sitecode.PadLeft(16, '0');
            // 16 site bits, 16 card bits and two '0' filler bits make 34 characters, which the
            // parity bits around them extend to 36.
            string bitString = sitecode + CardNo + "00";
            // b1 is '1' when the first 17 characters hold an even count of ones, so b1 plus those
            // 17 bits have odd parity.
            Char b1 = (((bitString.Substring(0, 17)).Split('1').Length - 1) % 2) != 0 ? '0' : '1';
            // b2 is '1' when characters 17–33 hold an odd count, so b2 plus those 17 bits have
            // even parity.
            Char b2 = (((bitString.Substring(17, 17)).Split('1').Length - 1) % 2) == 0 ? '0' : '1';
            return b1 + bitString + b2;
        }

        /// <summary>
        /// 37 bit Credential XceedID credential
        /// </summary>
        public string Encrypt37BitXceedID(int SiteCode, long CardNumber)
        {
            string sitecode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            string CardNo = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            sitecode = sitecode.PadLeft(16, '0');
            CardNo = CardNo.PadLeft(19, '0');
            // 16 site bits and 19 card bits give 35 characters; the two parity bits make 37.
            string bitString = sitecode + CardNo;
            // b1 gives even parity over characters 0–17. b2 gives odd parity over characters
            // 17–34, so character 17 counts in both halves.
            Char b1 = (((bitString.Substring(0, 18)).Split('1').Length - 1) % 2) == 0 ? '0' : '1';
            Char b2 = (((bitString.Substring(17, 18)).Split('1').Length - 1) % 2) != 0 ? '0' : '1';
            return b1 + bitString + b2;
        }

        /// <summary>
        /// 37 bit Credential interlogix
        /// </summary>
        public string Encrypt37BitInterlogix(int SiteCode, long CardNumber)
        {
            string sitecode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            string CardNo = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            CardNo = CardNo.PadLeft(16, '0');
            sitecode = sitecode.PadLeft(8, '0');
            // A fixed 11-character prefix, 8 site bits and 16 card bits give 35 characters, and
            // parity uses the same split as the 37-bit encoder above.
            string bitString = "00110101111" + sitecode + CardNo;
            Char b1 = (((bitString.Substring(0, 18)).Split('1').Length - 1) % 2) == 0 ? '0' : '1';
            Char b2 = (((bitString.Substring(17, 18)).Split('1').Length - 1) % 2) != 0 ? '0' : '1';
            bitString = b1 + bitString + b2;
            return bitString;
        }

        /// <summary>
        /// 40 bit credential cyvonix
        /// </summary>
        public string Encrypt40BitCyvonix(int SiteCode, long CardNumber)
        {
            // This encoder is not reached from EncryptCredential. It needs a site code of at most
            // 8 bits and a card number of at most 16 bits, because the indexes below assume those
            // widths.
            string sitecode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            string CardNo = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            CardNo = CardNo.PadLeft(16, '0');
            sitecode = sitecode.PadLeft(8, '0');

            // Indexes are written as width minus k, so CardNo[iiMaxCard - 1] is the least
            // significant card bit and sitecode[iiMaxCustomer - 8] is the most significant site
            // bit.
            int iiMaxCard = 16;
            int iiMaxCustomer = 8;

            // Each of these pair bits compares two input bits. The "== 0 ? 0 : 1" form is their
            // XOR (1 when they differ), and the "!= 0 ? 0 : 1" form is its inverse (1 when they
            // match).
            string OPE = (((CardNo[iiMaxCard - 1].ToString() + CardNo[iiMaxCard - 3].ToString()).Split('1').Length - 1) % 2) == 0 ? "0" : "1";
            string OPO = (((CardNo[iiMaxCard - 5].ToString() + CardNo[iiMaxCard - 6].ToString()).Split('1').Length - 1) % 2) != 0 ? "0" : "1";

            string EPE = (((CardNo[iiMaxCard - 2].ToString() + CardNo[iiMaxCard - 4].ToString()).Split('1').Length - 1) % 2) == 0 ? "0" : "1";
            string EPO = (((CardNo[iiMaxCard - 9].ToString() + CardNo[iiMaxCard - 1].ToString()).Split('1').Length - 1) % 2) != 0 ? "0" : "1";

            string EPP1 = (((CardNo[iiMaxCard - 1].ToString() + CardNo[iiMaxCard - 3].ToString()).Split('1').Length - 1) % 2) != 0 ? "0" : "1";

            string EPP2 = (((CardNo[iiMaxCard - 3].ToString() + CardNo[iiMaxCard - 12].ToString()).Split('1').Length - 1) % 2) == 0 ? "0" : "1";

            string EPP3 = (((CardNo[iiMaxCard - 1].ToString() + CardNo[iiMaxCard - 2].ToString()).Split('1').Length - 1) % 2) == 0 ? "0" : "1";

            string EPP4 = (((CardNo[iiMaxCard - 12].ToString() + CardNo[iiMaxCard - 13].ToString()).Split('1').Length - 1) % 2) != 0 ? "0" : "1";

            string EPP5 = (((CardNo[iiMaxCard - 8].ToString() + CardNo[iiMaxCard - 9].ToString()).Split('1').Length - 1) % 2) == 0 ? "0" : "1";

            string EPP6 = (((CardNo[iiMaxCard - 4].ToString() + CardNo[iiMaxCard - 5].ToString()).Split('1').Length - 1) % 2) != 0 ? "0" : "1";


            // Interleaves 40 characters from site bits, card bits, inverted bits and the pair bits
            // above, in a fixed order. The first term is a string from inverseBit, so each
            // following char is appended as text rather than added as a number.
            string FutBitHartman = inverseBit(sitecode[iiMaxCustomer - 5]) +
                                    sitecode[iiMaxCustomer - 4] +
                                    inverseBit(CardNo[iiMaxCard - 14]) +
                                    OPE +
                                    CardNo[iiMaxCard - 1] +
                                    CardNo[iiMaxCard - 15] +
                                    OPO +
                                    CardNo[iiMaxCard - 8] +
                                    sitecode[iiMaxCustomer - 8] +
                                    inverseBit(CardNo[iiMaxCard - 2]) +
                                    inverseBit(CardNo[iiMaxCard - 3]) +
                                    sitecode[iiMaxCustomer - 1] +
                                    CardNo[iiMaxCard - 11] +
                                    EPE +
                                    inverseBit(CardNo[iiMaxCard - 1]) +
                                    CardNo[iiMaxCard - 7] +
                                    EPO +
                                    sitecode[iiMaxCustomer - 2] +
                                    inverseBit(CardNo[iiMaxCard - 9]) +
                                    EPP1 +
                                    inverseBit(CardNo[iiMaxCard - 10]) +
                                    CardNo[iiMaxCard - 3] +
                                    EPP2 +
                                    sitecode[iiMaxCustomer - 7] +
                                    CardNo[iiMaxCard - 6] +
                                    inverseBit(CardNo[iiMaxCard - 10]) +
                                    CardNo[iiMaxCard - 13] +
                                    inverseBit(CardNo[iiMaxCard - 9]) +
                                    CardNo[iiMaxCard - 4] +
                                    EPP3 +
                                    sitecode[iiMaxCustomer - 3] +
                                    inverseBit(CardNo[iiMaxCard - 10]) +
                                    inverseBit(CardNo[iiMaxCard - 1]) +
                                    EPP4 +
                                    CardNo[iiMaxCard - 5] +
                                    EPP5 +
                                    CardNo[iiMaxCard - 16] +
                                    sitecode[iiMaxCustomer - 6] +
                                    CardNo[iiMaxCard - 12] +
                                    EPP6;

            return FutBitHartman;
        }

        /// <summary>
        /// Any character other than '1' counts as 0 and yields "1". It returns a string so it can
        /// start a concatenation chain.
        /// </summary>
        public string inverseBit(char bit)
        {
            return bit == '1' ? "0" : "1";
        }

        /// <summary>
        /// 42 bit VALNEBEX format
        /// </summary>
        public string Encrypt42BitValnebex(int SiteCode, long CardNumber)
        {
            string sitecode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            string CardNo = Convert.ToString(int.Parse(CardNumber.ToString()), 2);

            // 24 card bits and 12 site bits; a card number above 16,777,215 would exceed the
            // 24-bit field.
            CardNo = CardNo.PadLeft(24, '0');
            sitecode = sitecode.PadLeft(12, '0');
            // p1 takes the parity of the low 6 site bits and the first 4 card bits; p2 is '1' when
            // the high 6 site bits hold an even count of ones.
            char p1 = (((sitecode.Substring(6, 6) + CardNo.Substring(0, 4)).Split('1').Length - 1) % 2) == 0 ? '0' : '1';
            char p2 = (((sitecode.Substring(0, 6)).Split('1').Length - 1) % 2) == 0 ? '1' : '0';
            char p3 = (((CardNo.Substring(20, 4)).Split('1').Length - 1) % 2) == 0 ? '0' : '1';
            // p3 to p6 each cover a slice of the card bits, some giving even and some odd parity.
            // A bit's position in the output does not match the slice it covers.
            char p4 = (((CardNo.Substring(4, 7)).Split('1').Length - 1) % 2) != 0 ? '0' : '1';
            char p5 = (((CardNo.Substring(11, 5)).Split('1').Length - 1) % 2) == 0 ? '0' : '1';
            char p6 = (((CardNo.Substring(16, 4) + CardNo.Substring(21, 2)).Split('1').Length - 1) % 2) != 0 ? '0' : '1';
            // Layout by position: p1, site 0–5, p2, site 6–11, card 0–10, p3, card 11–15, p4, card
            // 16–19, p5, card 20–23, p6. That is 42 characters, with parity bits at positions 0,
            // 7, 25, 31, 36 and 41.
            return p1.ToString() + sitecode.Substring(0, 6) + p2.ToString() + sitecode.Substring(6, 6) + CardNo.Substring(0, 11) + p3.ToString() + CardNo.Substring(11, 5) + p4.ToString() + CardNo.Substring(16, 4) + p5.ToString() + CardNo.Substring(20, 4) + p6.ToString();
        }

        /// <summary>
        /// 50 bit credential of NORLETO
        /// </summary>
        public string Encrypt50NORLETO(int SiteCode, long CardNumber)
        {
            string sitecode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            // long.Parse keeps card numbers up to 4,294,967,295, which fill the 32-bit field.
            string CardNo = Convert.ToString(long.Parse(CardNumber.ToString()), 2);
            CardNo = CardNo.PadLeft(32, '0');
            sitecode = sitecode.PadLeft(16, '0');
            // b2 makes the total count of ones across the site, card and b2 odd. The leading '0'
            // brings the length to 50.
            char b2 = (((sitecode + CardNo).Split('1').Length - 1) % 2) == 0 ? '1' : '0';
            return "0" + sitecode + CardNo + b2;
        }

        /// <summary>
        /// Convert a credential to sitecode and card number for sending it with other request
        /// </summary>
        public Tuple<uint, int> ConvertCredentialString(string bitString, CardType cardType)
        {
            // Input is hex text, such as ConvertBinaryStringToHex output. The tuple holds the card
            // number first and the site code second. Unknown types return (0, -1), and -1 lets
            // callers tell them apart from a real site code.
            if (cardType == CardType.HIDStandard)
                return Convert26(bitString);
            else if (cardType == CardType.CSNType2)
                return Convert32BitCSNType2(bitString);
            else if (cardType == CardType.Kantech)
                return Conver32BitKantech(bitString);
            else if (cardType == CardType.CSN)
                return Convert32BitCSN(bitString);
            else if (cardType == CardType.HIDC10001)
                return Convert34HIDC10001(bitString);
            else if (cardType == CardType.HID)
                return Convert34HIDStandard(bitString);
            else if (cardType == CardType.XceedID35)
                return Convert35XceedId(bitString);
            else if (cardType == CardType.Continental)
                return Convert36Continental(bitString);
            else if (cardType == CardType.KeyscanIndala)
                return Convert36KeyscanIndala(bitString);
            else if (cardType == CardType.XceedID37)
                return Convert37bitXceed(bitString);
            else if (cardType == CardType.Interlogix)
                return Conver37bitInterlogix(bitString);
            else if (cardType == CardType.Honeywell)
                return Convert37BitHoneywell(bitString);
            else if (cardType == CardType.Valnebex)
                return Convert42BitValnebexStandard(bitString);
            else if (cardType == CardType.NORLETO)
                return Convert50BitNORLETO(bitString);
            else
                return new Tuple<uint, int>(0, -1);
        }


        public Tuple<uint, int> Convert26(string bitString)
        {
            // Parses the hex text as an integer, so bit 0 is the last bit of the original bit
            // string. The card number is taken from bits 1–16 and the site code from bits 17–24,
            // skipping both parity bits. Encrypt26 output for site 1 and card 1 decodes back to
            // (1, 1).
            long bitStr = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            // Math.Pow returns a double, and casting 2^n - 1 to long gives an exact mask of n ones
            // for these widths.
            uint cardNumber = Convert.ToUInt32((bitStr >> 1) & (long)(Math.Pow(2, 16) - 1));
            int sitecode = Convert.ToInt32((bitStr >> 17) & (long)(Math.Pow(2, 8) - 1));
            return Tuple.Create(cardNumber, sitecode);
        }

        public Tuple<uint, int> Convert32BitCSN(string bitString)
        {
            long bitStr = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            // The site code is fixed at 1, matching Encrypt32BitCSN, which ignores the site code.
            int sitecode = 1;
            uint cardNumber = Convert.ToUInt32((bitStr) & (long)(Math.Pow(2, 32) - 1));
            return Tuple.Create(cardNumber, sitecode);
        }

        /// <summary>
        /// Extracts the same bit positions as Convert26: card bits 1–16 and site bits 17–24.
        /// </summary>
        public Tuple<uint, int> Conver32BitKantech(string bitString)
        {
            long bitStr = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            uint cardNumber = Convert.ToUInt32((bitStr >> 1) & (long)(Math.Pow(2, 16) - 1));
            int sitecode = Convert.ToInt32((bitStr >> 17) & (long)(Math.Pow(2, 8) - 1));
            return Tuple.Create(cardNumber, sitecode);
        }

        /// <summary>
        /// The upper 16 bits are the site code and the lower 16 bits are the card number, mirroring
        /// Encrypt32BitsCSNType2.
        /// </summary>
        public Tuple<uint, int> Convert32BitCSNType2(string bitString)
        {
            long bitStr = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            int sitecode = Convert.ToInt32((bitStr >> 16) & (long)(Math.Pow(2, 16) - 1));
            uint cardNumber = Convert.ToUInt32((bitStr) & (long)(Math.Pow(2, 16) - 1));
            return Tuple.Create(cardNumber, sitecode);
        }

        /// <summary>
        /// Card number from bits 1–20 and site code from bits 25–32; bits 21–24 are not read.
        /// </summary>
        public Tuple<uint, int> Convert34HIDStandard(string bitString)
        {
            long bitStr = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            uint cardNumber = Convert.ToUInt32((bitStr >> 1) & (long)(Math.Pow(2, 20) - 1));
            int sitecode = Convert.ToInt32((bitStr >> 25) & (long)(Math.Pow(2, 8) - 1));
            return Tuple.Create(cardNumber, sitecode);
        }

        public Tuple<uint, int> Convert34HIDC10001(string bitString)
        {
            // Reverses the 34-character string that Encrypt34Bit34HIDC10001 reversed. Because that
            // string started with '1', the binary form has exactly 34 digits. Site and card are
            // then read at positions 1–13 and 17–32, skipping "000" and the end bits.
            string bin = stringReverse(Convert.ToString(Convert.ToInt64(bitString, 16), 2)).PadLeft(34, '0');
            int sitecode = (int)Convert.ToUInt32(bin.Substring(1, 13), 2);
            uint cardNumber = Convert.ToUInt32(bin.Substring(17, 16), 2);
            return Tuple.Create(cardNumber, sitecode);
        }

        /// <summary>
        /// Card number from bits 1–20 and site code from the 12 bits starting at bit 21.
        /// </summary>
        public Tuple<uint, int> Convert35XceedId(string bitString)
        {
            long bitStr = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            uint cardNumber = Convert.ToUInt32((bitStr >> 1) & (long)(Math.Pow(2, 20) - 1));
            int sitecode = Convert.ToInt32((bitStr >> 21) & (long)(Math.Pow(2, 12) - 1));
            return Tuple.Create(cardNumber, sitecode);
        }

        /// <summary>
        /// Extracts the same bit positions as Convert26.
        /// </summary>
        public Tuple<uint, int> Convert36KeyscanIndala(string bitString)
        {
            long bitStr = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            uint cardNumber = Convert.ToUInt32((bitStr >> 1) & (long)(Math.Pow(2, 16) - 1));
            int sitecode = Convert.ToInt32((bitStr >> 17) & (long)(Math.Pow(2, 8) - 1));
            return Tuple.Create(cardNumber, sitecode);
        }

        /// <summary>
        /// The 3-bit shift skips b2 and the two filler zeros added by Encrypt36BitContinental. The
        /// site code sits above the card at bits 19–34.
        /// </summary>
        public Tuple<uint, int> Convert36Continental(string bitString)
        {
            long bitStr = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            uint cardNumber = Convert.ToUInt32((bitStr >> 3) & (long)(Math.Pow(2, 16) - 1));
            int sitecode = Convert.ToInt32((bitStr >> 19) & (long)(Math.Pow(2, 16) - 1));
            return Tuple.Create(cardNumber, sitecode);
        }

        /// <summary>
        /// 19 card bits from bit 1, then 16 site bits from bit 20, mirroring Encrypt37BitXceedID.
        /// </summary>
        public Tuple<uint, int> Convert37bitXceed(string bitString)
        {
            long bitStr = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            uint cardNumber = Convert.ToUInt32((bitStr >> 1) & (long)(Math.Pow(2, 19) - 1));
            int sitecode = Convert.ToInt32((bitStr >> 20) & (long)(Math.Pow(2, 16) - 1));
            return Tuple.Create(cardNumber, sitecode);
        }

        /// <summary>
        /// Card bits 1–16 and site bits 17–24; the fixed prefix and the top parity bit are not
        /// read.
        /// </summary>
        public Tuple<uint, int> Conver37bitInterlogix(string bitString)
        {
            long bitStr = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            uint cardNumber = Convert.ToUInt32((bitStr >> 1) & (long)(Math.Pow(2, 16) - 1));
            int sitecode = Convert.ToInt32((bitStr >> 17) & (long)(Math.Pow(2, 8) - 1));
            return Tuple.Create(cardNumber, sitecode);
        }

        /// <summary>
        /// Card number from bits 8–23 and site code from bits 24–35.
        /// </summary>
        public Tuple<uint, int> Convert37BitHoneywell(string bitString)
        {
            long bitStr = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            uint cardNumber = Convert.ToUInt32((bitStr >> 8) & (long)(Math.Pow(2, 16) - 1));
            int sitecode = Convert.ToInt32((bitStr >> 24) & (long)(Math.Pow(2, 12) - 1));
            return Tuple.Create(cardNumber, sitecode);
        }

        /// <summary>
        /// Not reached from ConvertCredentialString. It reads the first 10 hex characters as five
        /// bytes b1–b5, then rebuilds 8 site bits and 16 card bits by testing single bit masks.
        /// Some of those bits are inverted.
        /// </summary>
        public Tuple<uint, int> Convert40BitCyvonixStandard(string bitString)
        {
            long b1 = long.Parse(bitString.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            long b2 = long.Parse(bitString.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            long b3 = long.Parse(bitString.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            long b4 = long.Parse(bitString.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            long b5 = long.Parse(bitString.Substring(8, 2), System.Globalization.NumberStyles.HexNumber);
            string bit16 = (b2 & 16) != 0 ? "1" : "0";
            string bit26 = (b3 & 64) != 0 ? "1" : "0";
            string bit15 = (b4 & 2) != 0 ? "1" : "0";
            string bit19 = (b1 & 64) != 0 ? "1" : "0";
            string bit17 = (b1 & 128) != 0 ? "0" : "1";
            string bit73 = (b5 & 4) != 0 ? "1" : "0";
            string bit13 = (b3 & 1) != 0 ? "1" : "0";
            string bit1 = (b2 & 128) != 0 ? "1" : "0";
            // The site bits are joined most significant first and parsed in base 2. Each variable
            // holds a '0'/'1' text digit.
            int sitecode = Convert.ToInt32(bit1 + bit13 + bit73 + bit17 + bit19 + bit15 + bit26 + bit16, 2);

            string bit20 = (b1 & 8) != 0 ? "1" : "0";
            string bit2 = (b2 & 64) != 0 ? "0" : "1";
            string bit14 = (b3 & 4) != 0 ? "1" : "0";
            string bit6 = (b4 & 8) != 0 ? "1" : "0";
            string bit38 = (b5 & 32) != 0 ? "1" : "0";
            string bit6Card = (b4 & 128) != 0 ? "1" : "0";
            string bit18 = (b2 & 1) != 0 ? "1" : "0";
            string bit24Card = (b1 & 1) != 0 ? "1" : "0";
            string bit12 = (b3 & 32) != 0 ? "0" : "1";
            string bit32 = (b3 & 8) != 0 ? "0" : "1";
            string bit28 = (b2 & 8) != 0 ? "1" : "0";
            string bit2Card = (b5 & 2) != 0 ? "1" : "0";
            string bit5Card = (b4 & 32) != 0 ? "1" : "0";
            string bit5 = (b1 & 32) != 0 ? "0" : "1";
            string bit25 = (b1 & 4) != 0 ? "1" : "0";
            string bit7 = (b5 & 8) != 0 ? "1" : "0";
            // The 16 card digits are joined in the listed order and parsed as an unsigned base-2
            // number.
            uint cardNumber = Convert.ToUInt32(bit7 + bit25 + bit5 + bit5Card + bit2Card + bit28 + bit32 + bit12 + bit24Card + bit18 + bit6Card + bit38 + bit6 + bit14 + bit2 + bit20, 2);
            return Tuple.Create(cardNumber, sitecode);
        }


        public Tuple<uint, int> Convert42BitValnebexStandard(string bitString)
        {
            // Left-padding to 42 digits restores leading zeros lost in the hex round trip, so the
            // fixed positions below line up with Encrypt42BitValnebex.
            string binString = Convert.ToString(Convert.ToInt64(bitString, 16), 2).PadLeft(42, '0');
            // Skips p1 and p2 at positions 0 and 7 to rejoin the two 6-bit halves of the site
            // code.
            string stringSiteCode = binString.Substring(1, 6) + binString.Substring(8, 6);
            // Rejoins 11 + 5 + 4 + 4 = 24 card bits and skips the parity bits at positions 25, 31,
            // 36 and 41.
            string stringCardNumber = binString.Substring(14, 11) + binString.Substring(26, 5) + binString.Substring(32, 4) + binString.Substring(37, 4);
            int sitecode = (int)Convert.ToUInt32(stringSiteCode, 2);
            uint cardNumber = Convert.ToUInt32(stringCardNumber, 2);
            return Tuple.Create(cardNumber, sitecode);

        }

        public Tuple<uint, int> Convert50BitNORLETO(string bitString)
        {
            long bitStr = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            // Drops the trailing parity bit, then keeps 32 card bits; the site code is the 16 bits
            // starting at bit 33.
            uint cardNumber = Convert.ToUInt32((bitStr >> 1) & (long)(Math.Pow(2, 32) - 1));
            int sitecode = Convert.ToInt32((bitStr >> 33) & (long)(Math.Pow(2, 16) - 1));
            return Tuple.Create(cardNumber, sitecode);
        }

        /// <summary>
        /// Convert binary to hexa
        /// </summary>
        public string ConvertBinaryStringToHex(string binary)
        {
            // Null or empty input is returned unchanged instead of throwing.
            if (String.IsNullOrEmpty(binary)) return binary;
            else
            {
                StringBuilder result = new StringBuilder(binary.Length / 8 + 1);
                // The string is left-padded to a whole number of bytes: 26 bits become 32 bits and
                // give 8 hex characters, while a 34-bit string becomes 40 bits.
                int mod4Len = binary.Length % 8;
                if (mod4Len != 0)
                {
                    binary = binary.PadLeft((((binary.Length / 8) + 1) * 8), '0');
                }

                for (int i = 0; i < binary.Length; i += 8)
                {
                    String eachByte = binary.Substring(i, 8);
                    // Each 8-character group becomes two uppercase hex digits, and any character
                    // other than '0' or '1' throws FormatException.
                    result.AppendFormat("{0:X2}", Convert.ToByte(eachByte, 2));
                }
                return result.ToString();
            }

        }

        /// <summary>
        /// There is no await, so the work runs synchronously on the caller's thread and the task is
        /// already complete or faulted when returned. It relies on the Windows-only SendARP import.
        /// </summary>
        public async Task<String> MacAddress(string ipAddress)
        {
            // IPAddress.Parse throws FormatException on invalid text. The address bytes are in
            // network order, so BitConverter on a little-endian machine keeps that byte order in
            // memory, as the import expects.
            IPAddress dst = IPAddress.Parse(ipAddress);
            byte[] macAddr = new byte[6];
            uint macAddrLen = (uint)macAddr.Length;
            // A source address of 0 lets the system pick the interface. Any nonzero return is
            // treated as failure and raised as an exception.
            if (SendARP(BitConverter.ToInt32(dst.GetAddressBytes(), 0), 0, macAddr, ref macAddrLen) != 0)
            {
                throw new InvalidOperationException("SendARP failed.");
            }

            // Only the macAddrLen bytes reported back by the call are formatted.
            var str = new string[(int)macAddrLen];
            for (int i = 0; i < macAddrLen; i++)
                str[i] = macAddr[i].ToString("x2");
            // Joins lowercase hex pairs with no separators, so a 6-byte address gives 12
            // characters.
            return string.Join("", str);

        }

    }
}

/*
 * Converts card credentials between numbers and encoded forms, and holds helpers for hex, ASCII
 * and AES-128 ECB password strings. EncryptCredential picks a builder by CardType; each builder
 * turns a site code and card number into a string of '0'/'1' characters with that format's fixed
 * field widths and parity positions. ConvertCredentialString picks a parser by CardType; each
 * parser reads a hex string back into a (card number, site code) tuple. The parser switch lists
 * more CardTypes than the builder chain. An unlisted type gives null when encoding and (0, -1)
 * when decoding. MacAddress looks up a neighbour's MAC through the Windows SendARP call.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Net;
using System.Text;

using ProtectorNet.CommonActors;

namespace ProtectorNet.Lockset.Schlage.Common
{
    /// <summary>
    /// Holds no fields, so every method depends only on its arguments and one instance can serve
    /// any number of calls.
    /// </summary>
    public class EngageStringConverter : ICredentialConverter
    {
        //Declare the SendARP function from the iphlpapi.dll
        [DllImport("iphlpapi.dll",ExactSpelling = true)]
        public static extern int SendARP(int destIp, int srcIP, byte[] macAddr, ref uint physicalAddrLen);


        /// <summary>
        /// Lower-case, two digits per byte, no separators: {0x0A, 0xFF} gives "0aff". The builder
        /// is sized to the exact output length.
        /// </summary>
        public string ByteArrayToHexString(byte[] ba)

        {

            StringBuilder hex = new StringBuilder(ba.Length * 2);

            foreach (byte b in ba)

                hex.AppendFormat("{0:x2}", b);

            return hex.ToString();

        }

        /// <summary>
        /// Reverses by UTF-16 char, which is enough for the '0'/'1' strings it is used on here
        /// (HIDC10001 encode and decode).
        /// </summary>
        public string stringReverse(string s)
        {
            char[] charArray = s.ToCharArray();

            Array.Reverse(charArray);

            return new string(charArray);
        }
        /// <summary>
        /// ECB uses no IV, so the zero IV has no effect. Ciphertext must be whole 16-byte blocks,
        /// or TransformFinalBlock throws. Zero padding is not removed here, so the result keeps
        /// trailing zero bytes; ByteArrayToString cuts them off.
        /// </summary>
        public byte[] Decrypt(byte[] input, byte[] key)
        {

            AesManaged aesAlg = new AesManaged
            {

                KeySize = 128,

                Key = key,

                BlockSize = 128,

                Mode = CipherMode.ECB,

                Padding = PaddingMode.Zeros,

                IV = new byte[16]

            };



            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            return decryptor.TransformFinalBlock(input, 0, input.Length);

        }

        /// <summary>
        /// Zero padding fills out the last block without adding one: a 5-byte input comes back as
        /// 16 bytes, and a 16-byte input stays 16 bytes.
        /// </summary>
        public byte[] Encrypt(byte[] input, byte[] key)
        {

            AesManaged aesAlg = new AesManaged
            {

                KeySize = 128,

                Key = key,

                BlockSize = 128,

                Mode = CipherMode.ECB,

                Padding = PaddingMode.Zeros,

                IV = new byte[16]

            };



            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            return encryptor.TransformFinalBlock(input, 0, input.Length);

        }

        public byte[] HexStringToByteArray(string hex)

        {

            // Takes pairs from even offsets: "0aFF" gives {0x0A, 0xFF}, upper or lower case alike.
            // An odd length throws at the last Substring, and a non-hex pair throws
            // FormatException.
            return Enumerable.Range(0, hex.Length)

                .Where(x => x % 2 == 0)

                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))

                .ToArray();

        }

        public byte[] StringToByteArray(string input)
        {

            // Characters outside ASCII are encoded as '?' (0x3F), so such a password does not
            // survive the round trip.
            return Encoding.ASCII.GetBytes(input);

        }

        public string ByteArrayToString(byte[] input)
        {

            // The first zero byte ends the text, which strips Decrypt's zero padding. {0x61, 0x62,
            // 0, 0} gives "ab"; with no zero byte the whole array is read.
            int index = Array.IndexOf(input, (byte)0);

            if (index < 0)
                index = input.Length;

            return Encoding.ASCII.GetString(input, 0, index);

        }

        public string EncryptPassword(string input, string key)
        {
            // ASCII bytes, AES with the hex key, then lower-case hex. A password of up to 16
            // characters becomes 32 hex digits; DecryptPassword undoes the same steps in reverse
            // order.
            return ByteArrayToHexString(Encrypt(StringToByteArray(input), HexStringToByteArray(key)));
        }

        public string DecryptPassword(string input, string key)
        {
            return ByteArrayToString(Decrypt(HexStringToByteArray(input), HexStringToByteArray(key)));
        }
        /// <summary>
        /// Each builder returns '0'/'1' characters with the most significant bit first, not hex.
        /// PadLeft never truncates, so a site code or card number wider than its field makes the
        /// string longer and shifts every later field.
        /// </summary>
        public string EncryptCredential(int SiteCode, long CardNumber, CardType cardType)
        {
            if (cardType is CardType.H10301)
            {
                return Encrypt26(SiteCode, CardNumber);
            }
            else if (cardType is CardType.ENGAGECSN)
            {
                return Encrypt32BitCSN(SiteCode, CardNumber);

            }
            else if (cardType is CardType.ENGAGECSN_2)
            {
                return Encrypt32BitsCSNType2(SiteCode, CardNumber);
            }
            else if (cardType is CardType.AWID37BIT)
            {
                return Encrypt36BitContinental(SiteCode, CardNumber);
            }
            else if (cardType is CardType.HIDC10001)
            {
                return Encrypt34Bit34HIDC10001(SiteCode, CardNumber);
            }
            else if (cardType is CardType.DUMMY2)
            {
                return Encrypt50NORLETO(SiteCode, CardNumber);
            }
            else if (cardType is CardType.INTERLOGIXSTANDARD)
            {
                return Encrypt37BitInterlogix(SiteCode, CardNumber);
            }
            else if (cardType is CardType.M140527E7025)
            {
                return Encrypt37BitXceedID(SiteCode, CardNumber);
            }
            else if (cardType is CardType.VALNEBEX)
            {
                return Encrypt42BitValnebex(SiteCode, CardNumber);
            }

            return null;
        }
        /// <summary>
        /// Counting with Split('1').Length - 1, used throughout, gives the number of '1'
        /// characters. Site 1, card 1 first gives "0"+"00000001"+"0000000000000001"+"0". The first
        /// 13 chars hold one '1', so the leading bit becomes '1' to make them even. The last 13
        /// already hold one '1' (odd), so the trailing '0' stays. The result is
        /// "10000000100000000000000010", 26 chars. CardNumber goes through int.Parse, so a value
        /// above int.MaxValue throws OverflowException.
        /// </summary>
        public string Encrypt26(int SiteCode, long CardNumber)
        {
            var bSiteCode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            var bCardNumber = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            bCardNumber = bCardNumber.PadLeft(16, '0');
            bSiteCode = bSiteCode.PadLeft(8, '0');
            var storeBit = "0" + bSiteCode + bCardNumber + "0";
            if (((storeBit.Substring(0, 13).Split('1').Length - 1) % 2) != 0)
            {
                storeBit = storeBit.Remove(0, 1);
                storeBit = "1" + storeBit;
            }
            if (((storeBit.Substring(13, 13).Split('1').Length - 1) % 2) == 0)
            {
                storeBit = storeBit.Remove(25, 1);
                storeBit = storeBit + "1";
            }
            return storeBit;
        }


        public string Encrypt32BitCSN(int SiteCode, long CardNumber)
        {
            // The site code is not used; the card alone fills 32 bits. For example, 5 gives 29
            // zeros followed by "101".
            var bCardNumber32 = Convert.ToString(long.Parse(CardNumber.ToString()), 2);
            bCardNumber32 = bCardNumber32.PadLeft(32, '0');
            return bCardNumber32;
        }

        public string Encrypt32BitsCSNType2(int SiteCode, long CardNumber)
        {
            // Two 16-bit fields, site then card, with no parity: site 1, card 2 gives
            // "0000000000000001"+"0000000000000010". Convert32BitCSNType2 reads these back.
            var bSiteCode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            var bCardNumber = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            bCardNumber = bCardNumber.PadLeft(16, '0');
            bSiteCode = bSiteCode.PadLeft(16, '0');
            return bSiteCode + bCardNumber;
        }
        public string Encrypt34Bit34HIDC10001(int SiteCode, long CardNumber)
        {
            var bSiteCode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            var bCardNumber = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            bCardNumber = bCardNumber.PadLeft(16, '0');
            bSiteCode = bSiteCode.PadLeft(13, '0');
            // The 34 chars are "0", a 13-bit site, "000", a 16-bit card and "1", then the whole
            // string is reversed. Site 1, card 1 becomes
            // "1"+"1000000000000000"+"000"+"1000000000000"+"0", so the output always starts with
            // '1'.
            string StoreBit = "0" + bSiteCode + "000" + bCardNumber + "1";
            return stringReverse(StoreBit);
        }

        public string Encrypt36BitContinental(int SiteCode, long CardNumber)
        {
            var bSiteCode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            var bCardNumber = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            bCardNumber = bCardNumber.PadLeft(16, '0');
            bSiteCode = bSiteCode.PadLeft(16, '0');
            // 16-bit site, 16-bit card and two '0's make 34 chars. A parity char is then added at
            // each end, for 36.
            string StoreBit = bSiteCode + bCardNumber + "00";
            // The first 17 chars with an odd count of '1's give '0', so the first 18 together have
            // an odd count. The last 17 chars with an odd count give '1', so the last 18 together
            // are even. For site 1, card 1: the first window holds one '1', giving '0'; chars
            // 17..33 hold one '1', giving '1'.
            char firstParity = ((StoreBit.Substring(0, 17).Split('1').Length - 1) % 2) != 0 ? '0': '1';
            char lastParity = ((StoreBit.Substring(17, 17).Split('1').Length - 1) % 2) == 0 ? '0' : '1';
            return firstParity + StoreBit + lastParity;
        }


        public string Encrypt37BitXceedID(int SiteCode, long CardNumber)
        {
            var bSiteCode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            var bCardNumber = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            bCardNumber = bCardNumber.PadLeft(19, '0');
            bSiteCode = bSiteCode.PadLeft(12, '0');
            // Four '0's, a 12-bit site and a 19-bit card make 35 chars. The windows 0..17 and
            // 17..34 overlap at index 17. The leading char makes the first 19 chars even; the
            // trailing char makes the last 19 odd. The result has 37 chars.
            string StoreBit = "0000" + bSiteCode + bCardNumber;
            var _firstPay = ((StoreBit.Substring(0, 18).Split('1').Length - 1) % 2) == 0 ? '0' : '1' ;
            var _lastPayity = ((StoreBit.Substring(17, 18).Split('1').Length - 1) % 2) != 0 ? '0' : '1';
            return _firstPay + StoreBit + _lastPayity ;
        }


        public string Encrypt37BitInterlogix(int SiteCode, long CardNumber)
        {
            var bSiteCode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            var bCardNumber = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            bCardNumber = bCardNumber.PadLeft(16, '0');
            bSiteCode = bSiteCode.PadLeft(8, '0');
            // A fixed 11-char prefix, an 8-bit site and a 16-bit card make 35 chars. Parity uses
            // the same overlapping windows and rules as Encrypt37BitXceedID, giving 37 chars.
            // Conver37bitInterlogix reads card from bit 1 and site from bit 17 of this layout.
            string StoreBit = "00110101111" + bSiteCode + bCardNumber;
            var firstParity = ((StoreBit.Substring(0, 18).Split('1').Length - 1) % 2) == 0 ? '0': '1';
            var lastParity = ((StoreBit.Substring(17, 18).Split('1').Length - 1) % 2) != 0 ?  '0' : '1';
            StoreBit = firstParity + StoreBit + lastParity;
            return StoreBit;
        }

        public string Encrypt40BitCyvonix(int SiteCode, long CardNumber)
        {
            var bSiteCode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            var bCardNumber = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            bCardNumber = bCardNumber.PadLeft(16, '0');
            bSiteCode = bSiteCode.PadLeft(8, '0');
            // Despite their names, siteCodeLength (16) indexes card bits and cardNumberLength (8)
            // indexes site bits. bCardNumber[16 - k] is card bit k-1 counted from the least
            // significant, so [16 - 1] is the lowest card bit.
            int siteCodeLength = 16;
            int cardNumberLength = 8;
            // Each check char takes two card bits. Where the test is "== 0 ? "0" : "1"" it is
            // their XOR; where it is "!= 0 ? "0" : "1"" it is the inverted XOR.
            var cn8 = ((string.Concat(bCardNumber[siteCodeLength - 1], bCardNumber[siteCodeLength - 3]).Split('1').Length - 1) % 2) == 0 ? "0" : "1";
            var cn7 = ((string.Concat(bCardNumber[siteCodeLength - 5], bCardNumber[siteCodeLength - 6]).Split('1').Length - 1) % 2) != 0 ? "0" : "1";
            var cn6 = ((string.Concat(bCardNumber[siteCodeLength - 2], bCardNumber[siteCodeLength - 4]).Split('1').Length - 1) % 2) == 0 ? "0" : "1";
            var cn5 = ((string.Concat(bCardNumber[siteCodeLength - 9], bCardNumber[siteCodeLength - 1]).Split('1').Length - 1) % 2) != 0 ? "0" : "1";
            var cn4 = ((string.Concat(bCardNumber[siteCodeLength - 1], bCardNumber[siteCodeLength - 3]).Split('1').Length - 1) % 2) != 0 ? "0" : "1";
            var cn3 = ((string.Concat(bCardNumber[siteCodeLength - 3], bCardNumber[siteCodeLength - 12]).Split('1').Length - 1) % 2) == 0 ? "0" : "1";
            var cn2 = ((string.Concat(bCardNumber[siteCodeLength - 1], bCardNumber[siteCodeLength - 2]).Split('1').Length - 1) % 2) == 0 ? "0" : "1";
            var cn1 = ((string.Concat(bCardNumber[siteCodeLength - 12], bCardNumber[siteCodeLength - 13]).Split('1').Length - 1) % 2) != 0 ? "0" : "1";
            var cn0 = ((string.Concat(bCardNumber[siteCodeLength - 8], bCardNumber[siteCodeLength - 9]).Split('1').Length - 1) % 2) == 0 ? "0" : "1";
            var fc0 = ((string.Concat(bCardNumber[siteCodeLength - 4], bCardNumber[siteCodeLength - 5]).Split('1').Length - 1) % 2) != 0 ? "0" : "1";
         
            // The order of the 40 terms sets the output layout; inserting or moving a term shifts
            // every later position. Some card bits appear more than once, some inverted.
            string StoreBit =  inverseBit(bSiteCode[cardNumberLength - 5])
                       + bSiteCode[cardNumberLength - 4].ToString()
                       + inverseBit(bCardNumber[siteCodeLength - 14])
                       + cn8
                       + bCardNumber[siteCodeLength - 1].ToString()
                       + bCardNumber[siteCodeLength - 15].ToString()
                       + cn7
                       + bCardNumber[siteCodeLength - 8].ToString()
                       + bSiteCode[cardNumberLength - 8].ToString()
                       + inverseBit(bCardNumber[siteCodeLength - 2])
                       + inverseBit(bCardNumber[siteCodeLength - 3])
                       + bSiteCode[cardNumberLength - 1].ToString()
                       + bCardNumber[siteCodeLength - 11].ToString()
                       + cn6
                       + inverseBit(bCardNumber[siteCodeLength - 1])
                       + bCardNumber[siteCodeLength - 7].ToString()
                       + cn5
                       + bSiteCode[cardNumberLength - 2].ToString()
                       + inverseBit(bCardNumber[siteCodeLength - 9])
                       + cn4
                       + inverseBit(bCardNumber[siteCodeLength - 10])
                       + bCardNumber[siteCodeLength - 3].ToString()
                       + cn3
                       + bSiteCode[cardNumberLength - 7].ToString()
                       + bCardNumber[siteCodeLength - 6].ToString()
                       + inverseBit(bCardNumber[siteCodeLength - 10])
                       + bCardNumber[siteCodeLength - 13].ToString()
                       + inverseBit(bCardNumber[siteCodeLength - 9])
                       + bCardNumber[siteCodeLength - 4].ToString()
                       + cn2
                       + bSiteCode[cardNumberLength - 3].ToString()
                       + inverseBit(bCardNumber[siteCodeLength - 10])
                       + inverseBit(bCardNumber[siteCodeLength - 1])
                       + cn1
                       + bCardNumber[siteCodeLength - 5].ToString()
                       + cn0
                       + bCardNumber[siteCodeLength - 16].ToString()
                       + bSiteCode[cardNumberLength - 6].ToString()
                       + bCardNumber[siteCodeLength - 12].ToString()
                       + fc0;

            return StoreBit;
        }
        public string inverseBit(char bit)
        {
            // Any char other than '1', not only '0', yields "1".
            return (bit == '1') ? "0" : "1" ;
        }



        public string Encrypt42BitValnebex(int SiteCode, long CardNumber)
        {
            var bSiteCode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            var bCardNumber = Convert.ToString(int.Parse(CardNumber.ToString()), 2);
            bCardNumber = bCardNumber.PadLeft(24, '0');
            bSiteCode = bSiteCode.PadLeft(12, '0');
            // Output positions: 0 firstPay, 1–6 high site bits, 7 secondPay, 8–13 low site bits,
            // 14–24 card bits 0–10, 25 thirdPay, 26–30 card 11–15, 31 fourthPay, 32–35 card 16–19,
            // 36 finalPay, 37–40 card 20–23, 41 lastPay. Each parity char comes from the window in
            // its own line. Convert42BitValnebexStandard skips positions 0, 7, 25, 31, 36 and 41.
            var firstPay = ((bSiteCode.Substring(6, 6) + bCardNumber.Substring(0, 4)).Split('1').Length - 1) % 2 == 0 ? '0':'1';
            var secondPay = (bSiteCode.Substring(0, 6).Split('1').Length - 1) % 2 == 0 ? '1' : '0';
            var thirdPay = (bCardNumber.Substring(20, 4).Split('1').Length - 1) % 2 == 0 ? '0' : '1';
            var fourthPay = (bCardNumber.Substring(4, 7).Split('1').Length - 1) % 2 != 0 ? '0' : '1';
            var finalPay = (bCardNumber.Substring(11, 5).Split('1').Length - 1) % 2 == 0 ? '0' : '1';
            var lastPay = ((bCardNumber.Substring(16, 4) + bCardNumber.Substring(21, 2)).Split('1').Length - 1) % 2 != 0 ? '0' : '1';
            var storeBit = firstPay + bSiteCode.Substring(0, 6) + secondPay + bSiteCode.Substring(6, 6) + bCardNumber.Substring(0, 11) + thirdPay + bCardNumber.Substring(11, 5) + fourthPay + bCardNumber.Substring(16, 4) + finalPay + bCardNumber.Substring(20, 4) + lastPay;
            return storeBit;
        }
        public string Encrypt50NORLETO(int SiteCode, long CardNumber)
        {
            var bSiteCode = Convert.ToString(int.Parse(SiteCode.ToString()), 2);
            // long.Parse lets the card use a full 32 bits, unlike the int.Parse in the other
            // builders.
            var bCardNumber = Convert.ToString(long.Parse(CardNumber.ToString()), 2);
            bCardNumber = bCardNumber.PadLeft(32, '0');
            bSiteCode = bSiteCode.PadLeft(16, '0');
            // '1' when the 48 data bits hold an even count of '1's, so data plus this char is
            // always odd. The leading "0" brings the total to 50 chars.
            var lastParity = (((bSiteCode + bCardNumber).Split('1').Length - 1) % 2) == 0 ? '1' : '0';
            var StoreBit = "0" + bSiteCode + bCardNumber + lastParity;
            return StoreBit;
        }
        /// <summary>
        /// Input is hex, not the '0'/'1' text EncryptCredential returns. Item1 is the card number
        /// and Item2 the site code. Parity and fixed bits are not checked by any parser. An
        /// unlisted type returns site -1, which no successful parse produces, since every site is
        /// masked to a non-negative value.
        /// </summary>
        public Tuple<uint, int> ConvertCredentialString(string bitString, ProtectorNet.CommonActors.CardType cardType)
        {
            switch (cardType)
            {
                case CardType.H10301:
                    {
                        return Convert26(bitString);
                    }
                case CardType.ENGAGECSN_2:
                    {
                        return Convert32BitCSNType2(bitString);
                    }
                case CardType.KANTECH:
                    {
                        return Conver32BitKantech(bitString);
                    }
                case CardType.ENGAGECSN:
                    {
                        return Convert32BitCSN(bitString);
                    }
                case CardType.HIDC10001:
                    {
                        return Convert34HIDC10001(bitString);
                    }
                case CardType.HIDStandard2:
                    {
                        return Convert34HIDStandard(bitString);
                    }
                case CardType.XceedId:
                    {
                        return Convert35XceedId(bitString);
                    }
                case CardType.AWID37BIT:
                    {
                        return Convert36Continental(bitString);
                    }
                case CardType.KEYSCAN:
                    {
                        return Convert36KeyscanIndala(bitString);
                    }
                case CardType.M140527E7025:
                    {
                        return Convert37bitXceed(bitString);
                    }
                case CardType.INTERLOGIXSTANDARD:
                    {
                        return Conver37bitInterlogix(bitString);
                    }
                case CardType.HONEYWELLSTANDARD:
                    {
                        return Convert37BitHoneywell(bitString);
                    }
                case CardType.VALNEBEX:
                    {
                        return Convert42BitValnebexStandard(bitString);
                    }
                case CardType.DUMMY2:
                    {
                        return Convert50BitNORLETO(bitString);
                    }
                default:
                    {
                        return new Tuple<uint, int>(0, -1);
                    }
            }
        }


        public Tuple<uint, int> Convert26(string bitString)
        {
            // Encrypt26's "10000000100000000000000010" as hex is "2020002". Shifting right by 1
            // and masking 16 bits gives card 1; shifting right by 17 and masking 8 bits gives site
            // 1.
            var lLong = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            var CardNumber = Convert.ToUInt32((lLong >> 1) & (long)(Math.Pow(2, 16) - 1));
            var SiteCode = Convert.ToInt32((lLong >> 17) & (long)(Math.Pow(2, 8) - 1));
            return Tuple.Create(CardNumber, SiteCode);
        }

        public Tuple<uint, int> Convert32BitCSN(string bitString)
        {
            var lLong = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            var SiteCode = 1;
            // The low 32 bits are the card and the site is always 1, whatever the input.
            var CardNumber = Convert.ToUInt32((lLong) & (long)(Math.Pow(2, 32) - 1));
            return Tuple.Create(CardNumber, SiteCode);
        }

        public Tuple<uint, int> Conver32BitKantech(string bitString)
        {
            // Same shifts and masks as Convert26, as are Convert36KeyscanIndala and
            // Conver37bitInterlogix.
            var lLong = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            var CardNumber = Convert.ToUInt32((lLong >> 1) & (long)(Math.Pow(2, 16) - 1));
            var SiteCode = Convert.ToInt32((lLong >> 17) & (long)(Math.Pow(2, 8) - 1));
            return Tuple.Create(CardNumber, SiteCode);
        }

        public Tuple<uint, int> Convert32BitCSNType2(string bitString)
        {
            var lLong = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            // "00010002" gives site 1 and card 2, the inverse of Encrypt32BitsCSNType2.
            var SiteCode = Convert.ToInt32((lLong >> 16) & (long)(Math.Pow(2, 16) - 1));
            var CardNumber = Convert.ToUInt32((lLong) & (long)(Math.Pow(2, 16) - 1));
            return Tuple.Create(CardNumber, SiteCode);
        }

        public Tuple<uint, int> Convert34HIDStandard(string bitString)
        {
            var lLong = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            // The card is 20 bits from bit 1 and the site 8 bits from bit 25, so bits 21–24 are
            // not read.
            var CardNumber = Convert.ToUInt32((lLong >> 1) & (long)(Math.Pow(2, 20) - 1));
            var SiteCode = Convert.ToInt32((lLong >> 25) & (long)(Math.Pow(2, 8) - 1));
            return Tuple.Create(CardNumber, SiteCode);
        }
        public Tuple<uint, int> Convert34HIDC10001(string bitString)
        {
            // Encrypt34Bit34HIDC10001 output starts with '1', so its value has exactly 34 binary
            // digits and PadLeft adds nothing. Reversing then restores "0"+site+"000"+card+"1",
            // read at offsets 1 and 17.
            var _storeString = stringReverse(Convert.ToString(Convert.ToInt64(bitString, 16), 2)).PadLeft(34, '0');
            var SiteCode = (int)Convert.ToUInt32(_storeString.Substring(1, 13), 2);
            var CardNumber = Convert.ToUInt32(_storeString.Substring(17, 16), 2);
            return Tuple.Create(CardNumber, SiteCode);
        }
        public Tuple<uint, int> Convert35XceedId(string bitString)
        {
            var lLong = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            // The card is 20 bits from bit 1 and the site 12 bits from bit 21.
            var CardNumber = Convert.ToUInt32((lLong >> 1) & (long)(Math.Pow(2, 20) - 1));
            var SiteCode = Convert.ToInt32((lLong >> 21) & (long)(Math.Pow(2, 12) - 1));
            return Tuple.Create(CardNumber, SiteCode);
        }

        public Tuple<uint, int> Convert36KeyscanIndala(string bitString)
        {
            var lLong = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            var CardNumber = Convert.ToUInt32((lLong >> 1) & (long)(Math.Pow(2, 16) - 1));
            var SiteCode = Convert.ToInt32((lLong >> 17) & (long)(Math.Pow(2, 8) - 1));
            return Tuple.Create(CardNumber, SiteCode);
        }
        public Tuple<uint, int> Convert36Continental(string bitString)
        {
            var lLong = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            // Bit 0 is the trailing parity and bits 1–2 are the two '0's of
            // Encrypt36BitContinental, hence the shift of 3. The site follows at bit 19.
            var CardNumber = Convert.ToUInt32((lLong >> 3) & (long)(Math.Pow(2, 16) - 1));
            var SiteCode = Convert.ToInt32((lLong >> 19) & (long)(Math.Pow(2, 16) - 1));
            return Tuple.Create(CardNumber, SiteCode);
        }

        public Tuple<uint, int> Convert37bitXceed(string bitString)
        {
            var lLong = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            // Matches Encrypt37BitXceedID: the card is 19 bits from bit 1, the site 12 bits from
            // bit 20, and the four leading '0's sit above bit 31.
            var CardNumber = Convert.ToUInt32((lLong >> 1) & (long)(Math.Pow(2, 19) - 1));
            var SiteCode = Convert.ToInt32((lLong >> 20) & (long)(Math.Pow(2, 12) - 1));
            return Tuple.Create(CardNumber, SiteCode);
        }
        public Tuple<uint, int> Conver37bitInterlogix(string bitString)
        {
            var lLong = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            var CardNumber = Convert.ToUInt32((lLong >> 1) & (long)(Math.Pow(2, 16) - 1));
            var SiteCode = Convert.ToInt32((lLong >> 17) & (long)(Math.Pow(2, 8) - 1));
            return Tuple.Create(CardNumber, SiteCode);
        }


        public Tuple<uint, int> Convert37BitHoneywell(string bitString)
        {
            var lLong = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            // The low 8 bits are not read: the card is 16 bits from bit 8, the site 12 bits from
            // bit 24.
            var CardNumber = Convert.ToUInt32((lLong >> 8) & (long)(Math.Pow(2, 16) - 1));
            var SiteCode = Convert.ToInt32((lLong >> 24) & (long)(Math.Pow(2, 12) - 1));
            return Tuple.Create(CardNumber, SiteCode);
        }


        public Tuple<uint, int> Convert40BitCyvonixStandard(string bitString)
        {
            // The first ten hex chars become five bytes, fb first. A shorter input throws at
            // Substring.
            long fb = long.Parse(bitString.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            long fa = long.Parse(bitString.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            long f9 = long.Parse(bitString.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            long f8 = long.Parse(bitString.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            long f7 = long.Parse(bitString.Substring(8, 2), System.Globalization.NumberStyles.HexNumber);

            var fc8 = ((fa & 0x10) != 0) ? "1" : "0";
            var fc7 = ((f9 & 0x40) != 0) ? "1" : "0";
            var fc6 = ((f8 & 0x2) != 0) ? "1" : "0";
            var fc5 = ((fb & 0x40) != 0) ? "1" : "0";
            // Bits tested with "? "0" : "1"" are inverted, as with fc4 here.
            var fc4 = ((fb & 0x80) != 0) ? "0" : "1";
            var fc3 = ((f7 & 0x4) != 0) ? "1" : "0";
            var fc2 = ((f9 & 0x1) != 0) ? "1" : "0";
            var fc0 = ((fa & 0x80) != 0) ? "1" : "0";
            // fc0 is the most significant of the eight digits, so the site ranges 0–255.
            int SiteCode = Convert.ToInt32(fc0 + fc2 + fc3 + fc4 + fc5 + fc6 + fc7 + fc8, 2);

            var cn15 = ((fb & 0x08) != 0) ? "1" : "0";
            var cn14 = ((fa & 0x40) != 0) ? "0" : "1";
            var cn13 = ((f9 & 0x04) != 0) ? "1" : "0";
            var cn12 = ((f8 & 0x08) != 0) ? "1" : "0";
            var cn11 = ((f7 & 0x20) != 0) ? "1" : "0";
            var cn10 = ((f8 & 0x80) != 0) ? "1" : "0";
            var cn9 = ((fa & 0x1) != 0) ? "1" : "0";
            var cn8 = ((fb & 0x1) != 0) ? "1" : "0";
            var cn7 = ((f9 & 0x20) != 0) ? "0" : "1";
            var cn6 = ((f9 & 0x8) != 0) ? "0" : "1";
            var cn5 = ((fa & 0x8) != 0) ? "1" : "0";
            var cn4 = ((f7 & 0x2) != 0) ? "1" : "0";
            var cn3 = ((f8 & 0x20) != 0) ? "1" : "0";
            var cn2 = ((fb & 0x20) != 0) ? "0" : "1";
            var cn1 = ((fb & 0x4) != 0) ? "1" : "0";
            var cn0 = ((f7 & 0x8) != 0) ? "1" : "0";

            // cn0 is the most significant digit: cn0 alone set gives 32768, and cn15 alone gives
            // 1.
            uint CardNumber = Convert.ToUInt32(cn0 + cn1 + cn2 + cn3 + cn4 + cn5 + cn6 + cn7 + cn8 + cn9 + cn10 + cn11 + cn12 + cn13 + cn14 + cn15, 2);
            return Tuple.Create(CardNumber, SiteCode);
        }

        public Tuple<uint, int> Convert42BitValnebexStandard(string bitString)
        {
            var _storeString = Convert.ToString(Convert.ToInt64(bitString, 16), 2).PadLeft(42, '0');
            // Positions 0, 7, 25, 31, 36 and 41 are parity and are skipped. The high and low six
            // site bits, and the 11+5+4+4 card groups, are joined in order.
            var _siteStore = _storeString.Substring(1, 6) + _storeString.Substring(8, 6);
            var _cardnStore = _storeString.Substring(14, 11) + _storeString.Substring(26, 5) + _storeString.Substring(32, 4) + _storeString.Substring(37, 4);
            var SiteCode = (int)Convert.ToUInt32(_siteStore, 2);
            var CardNumber = Convert.ToUInt32(_cardnStore, 2);
            return Tuple.Create(CardNumber, SiteCode);
        }


        public Tuple<uint, int> Convert50BitNORLETO(string bitString)
        {
            var lLong = long.Parse(bitString, System.Globalization.NumberStyles.HexNumber);
            // The card is 32 bits from bit 1 and the site 16 bits from bit 33. The leading '0' and
            // the trailing parity are not read.
            var CardNumber = Convert.ToUInt32((lLong >> 1) & (long)(Math.Pow(2, 32) - 1));
            var SiteCode = Convert.ToInt32((lLong >> 33) & (long)(Math.Pow(2, 16) - 1));
            return Tuple.Create(CardNumber, SiteCode);
        }

   
        public async Task<string> MacAddress(string ipAddress)
        {
            // Windows only. BitConverter.ToInt32 reads the address bytes in the order
            // GetAddressBytes returns them; on a little-endian machine that yields the
            // network-order integer SendARP expects. Only the first four bytes are used. A
            // non-zero return throws.
            IPAddress dst = IPAddress.Parse(ipAddress);
            byte[] macAddr = new byte[6]; //MAC_ADDRESS_LENGTH=6
            uint macAddrLen = (uint)macAddr.Length;
            //Get the MAC address
            if (SendARP(BitConverter.ToInt32(dst.GetAddressBytes(), 0), 0, macAddr, ref macAddrLen) != 0)
                throw new InvalidOperationException("SendARP failed.");


            // SendARP sets macAddrLen to the byte count it wrote, so only those bytes are
            // formatted, as lower-case hex with no separators.
            String[] str = new String[(int)macAddrLen];
            for (int i = 0; i < macAddrLen; i++)
            {
                str[i] = macAddr[i].ToString("x2");

            }
            return String.Join("", str);
        }
    }
}

/*
 * Converts MAC addresses between 48-bit integers and 12-digit hex strings, and IPv4 addresses
 * between dotted strings and 32-bit integers whose byte order follows BitConverter. Leading zeros
 * are stripped from each octet before an address is parsed.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text;
using static System.String;

namespace ProtectorNet.NetworkingHeleprs
{
    public static class MacAndIPFormatter
    {
        public static string MacIntToString(ulong macAddress)
        {
            // Uppercase hex with no separators, left-padded to 12 digits, so 0xABC gives
            // 000000000ABC.
            var str = new StringBuilder(macAddress.ToString("X"));
            while (str.Length < 12)
                str.Insert(0, "0");
            return str.ToString();
        }

        public static ulong MacStringToInt(string macAddress)
        {
            // Accepts bare hex digits only; separators such as colons make Parse throw.
            return ulong.Parse(macAddress, NumberStyles.HexNumber);
        }

        public static string IPIntToString(int ip)
        {
            // GetBytes uses machine byte order, so on little-endian hardware the lowest byte
            // becomes the first octet.
            var ipAddress = new IPAddress(BitConverter.GetBytes(ip));
            return ipAddress.ToString();
        }

        public static long IPStringToLong(string ip)
        {
            if (IsNullOrEmpty(ip))
                throw new ArgumentNullException(nameof(ip));
            var address = IPAddress.Parse(RemoveLeadingZerosOnIP(ip));
            var addressBytes = address.GetAddressBytes();
            return BitConverter.ToInt32(addressBytes, 0);
        }

        public static string RemoveLeadingZerosOnIP(string ip)
        {
            var result = new StringBuilder();
            var splitAdress = ip.Split('.');
            foreach (var adressPart in splitAdress)
            {
                var adressPartResult = adressPart;
                // The length check keeps one character, so 000 becomes 0 rather than empty.
                while (adressPartResult.StartsWith("0",
                           StringComparison.CurrentCultureIgnoreCase) && adressPartResult.Length > 1)
                    adressPartResult = adressPartResult.Substring(1);

                result.Append(adressPartResult);
                result.Append(".");
            }
            result.Remove(result.Length - 1, 1);
            return result.ToString();
        }
    }
}

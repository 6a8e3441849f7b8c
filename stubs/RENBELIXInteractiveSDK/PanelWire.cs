// Stands in for the vendor SDK's wire protocol (ITv2, inside the native half that is gone): a datagram
// format of the stand-in's own, spoken by the stand-in channel and by the panel simulator (stubs/RENBELIXPanelSimulator).
// A datagram is 'P' + UTF-8 text before the session is authenticated, and 'E' + a 16-byte IV + AES-128-CBC of the
// text after it; the text is fields joined by '|'. The session key is derived from the panel's integration
// access code and the bridge's challenge, and the panel proves it knows the code with an HMAC of the challenge.
using System.Security.Cryptography;
using System.Text;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	public static class PanelWire
	{
		public const char Separator = '|';

		public static byte[] Encode(string strText, byte[] bufKey)
		{
			byte[] bufText = Encoding.UTF8.GetBytes(strText);
			if (bufKey == null)
				return Concat(new[] { (byte)'P' }, bufText);
			using Aes aes = Aes.Create();
			aes.Key = bufKey;
			aes.GenerateIV();
			return Concat(new[] { (byte)'E' }, aes.IV, aes.EncryptCbc(bufText, aes.IV));
		}

		/// <summary>Returns null for a datagram that is not in the format or does not decrypt with the key.</summary>
		public static string Decode(byte[] bufData, byte[] bufKey)
		{
			if (bufData == null || bufData.Length == 0)
				return null;
			if (bufData[0] == 'P')
				return Encoding.UTF8.GetString(bufData, 1, bufData.Length - 1);
			if (bufData[0] != 'E' || bufKey == null || bufData.Length < 33)
				return null;
			try
			{
				using Aes aes = Aes.Create();
				aes.Key = bufKey;
				return Encoding.UTF8.GetString(aes.DecryptCbc(bufData.AsSpan(17), bufData.AsSpan(1, 16)));
			}
			catch (CryptographicException)
			{
				return null;
			}
		}

		public static string Join(params object[] fields) => string.Join(Separator, fields.Select(f => Convert.ToString(f)?.Replace(Separator, '/')));

		public static string[] Split(string strText) => strText.Split(Separator);

		public static byte[] SessionKey(string strAccessCode, string strChallenge) =>
			SHA256.HashData(Encoding.UTF8.GetBytes(strAccessCode + ":" + strChallenge)).Take(16).ToArray();

		public static string Proof(string strAccessCode, string strChallenge) =>
			Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(strAccessCode), Encoding.UTF8.GetBytes(strChallenge)));

		private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
	}
}

// Stands in for the vendor SDK's request result, access credentials and block cipher (094 Security/RequestResult.cs,
// Security/AccessCredentials.cs, BlockCipher.cs and their native half).
using System.Security.Cryptography;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.StandIn
{
	internal class RequestResult : ComponentBase, IRequestResult
	{
		public RequestResult(RequestResultCode flgCode)
		{
			ReadWriteResultCode = flgCode;
		}

		public RequestResultCode ReadWriteResultCode { get; }
		public string ResultDescription => ReadWriteResultCode.ToString();

		public void GetExtendedData(out byte[] bufDataSent, out byte[] bufDataReceived)
		{
			bufDataSent = Array.Empty<byte>();
			bufDataReceived = Array.Empty<byte>();
		}
	}

	internal class AccessCredentials : ComponentBase, IAccessCredentials
	{
		public AccessCredentials(AccessCredentialsType flgType)
		{
			CredentialsType = flgType;
		}

		public AccessCredentialsType CredentialsType { get; }
		public string CredentialsString { get; set; }

		public byte[] CredentialsBytes
		{
			get => CredentialsString == null ? null : System.Text.Encoding.ASCII.GetBytes(CredentialsString);
			set => CredentialsString = value == null ? null : System.Text.Encoding.ASCII.GetString(value);
		}
	}

	internal class BlockCipher : ComponentBase, IBlockCipher
	{
		public uint KeySize => 16;
		public uint BlockSize => 16;

		public byte[] Encrypt(byte[] bufKey, byte[] bufIV, byte[] bufToEncrypt)
		{
			using Aes aes = Aes.Create();
			aes.Key = bufKey;
			return aes.EncryptCbc(bufToEncrypt, bufIV);
		}

		public byte[] Decrypt(byte[] bufKey, byte[] bufIV, byte[] bufToDecrypt)
		{
			using Aes aes = Aes.Create();
			aes.Key = bufKey;
			return aes.DecryptCbc(bufToDecrypt, bufIV);
		}
	}
}

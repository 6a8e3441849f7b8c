/*
 * Keeps one RSA key pair per instance, created on first need and stored as PEM in alarm.key under
 * the application's base directory, so later runs reuse it. EncodePublicKey and Decrypt load the
 * pair lazily, while Encrypt uses only the PEM public key it is given and works before any pair
 * exists. Ciphertext is a single OAEP block with SHA-512, carried as Base64.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.OpenSsl;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Digests;
using System.Text;
using System;
using Org.BouncyCastle.Asn1.Cms;


namespace ProtectorNet.Security
{
    public class PKICrypto
    {
        private readonly SecureRandom _random = new(new CryptoApiRandomGenerator());

        /// <summary>
        /// Null until GenerateOrLoad succeeds, and still null after it if the file holds something
        /// other than a key pair.
        /// </summary>
        private AsymmetricCipherKeyPair _keypair;

        public PKICrypto()
        {
        }

        public void Load()
        {
            GenerateOrLoad(Path.Combine(AppContext.BaseDirectory, "alarm.key"));
        }


        /// <summary>
        /// Only the private key is written, because a PEM RSA private key also carries the modulus
        /// and public exponent, so reading it back yields the full pair.
        /// </summary>
        public void GenerateOrLoad(string keyPath)
        {
            if (!File.Exists(keyPath))
            {
                RsaKeyPairGenerator keyPairGenerator = new();
                keyPairGenerator.Init(new KeyGenerationParameters(_random, 2048));
                _keypair = keyPairGenerator.GenerateKeyPair();
                var streamWriter = File.CreateText(keyPath);
                var pem = new PemWriter(streamWriter);
                pem.WriteObject(_keypair.Private);
                streamWriter.Close();

            }
            else
            {
                var keyFile = File.ReadAllBytes(keyPath);
                using StreamReader textReader = File.OpenText(keyPath);
                PemReader reader = new(textReader);
                _keypair = reader.ReadObject() as AsymmetricCipherKeyPair;
            }
        }




        public string EncodePublicKey()
        {
            if (_keypair == null) Load();

            using MemoryStream output = new();
            using TextWriter streamWriter = new StreamWriter(output);
            var pemWriter = new PemWriter(streamWriter);
            pemWriter.WriteObject(_keypair.Public);
            // Closing flushes the PEM text into the stream before its bytes are taken; ToArray
            // still works on a closed MemoryStream.
            streamWriter.Close();
            return Encoding.ASCII.GetString(output.ToArray());
        }

        public RsaKeyParameters ParsePublicKey(string publicKey)
        {
            using MemoryStream output = new(Encoding.UTF8.GetBytes(publicKey));
            using TextReader streamReader = new StreamReader(output);
            var pemReader = new PemReader(streamReader);
            return pemReader.ReadObject() as RsaKeyParameters;
        }

        /// <summary>
        /// Returns an empty string rather than throwing when the text is not a PEM RSA public key.
        /// With a 2048-bit key and SHA-512 OAEP, one block holds at most 256 − 2×64 − 2 = 126
        /// bytes, so ProcessBlock rejects a longer UTF-8 plaintext.
        /// </summary>
        public string Encrypt(string publicKey, string plainText)
        {
            var data = System.Text.Encoding.UTF8.GetBytes(plainText);
            var pbKey = ParsePublicKey(publicKey);
            if (pbKey == null)
                return String.Empty;
            var enc = new OaepEncoding(new RsaEngine(), new Sha512Digest());
            enc.Init(true, pbKey);
            return Convert.ToBase64String(enc.ProcessBlock(data, 0, data.Length));
        }


        /// <summary>
        /// Reverses Encrypt only for text encrypted with this instance's public key; another key or
        /// other padding makes ProcessBlock throw.
        /// </summary>
        public string Decrypt(string cipherText)
        {
            if (_keypair == null) Load();
            var data = Convert.FromBase64String(cipherText);
            var oaep = new OaepEncoding(new RsaEngine(), new Sha512Digest());
            oaep.Init(false, _keypair.Private);
            return Encoding.UTF8.GetString(oaep.ProcessBlock(data, 0, data.Length));
        }

    }
}

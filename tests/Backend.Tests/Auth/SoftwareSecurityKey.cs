/*
 * Simulates a WebAuthn authenticator for tests, holding one P-256 key pair and a random 16-byte
 * credential id per instance. Create answers registration options with a "none"-format attestation
 * that carries the public key. Get answers assertion options with a signature over the
 * authenticator data and the client data hash. Create must run before Get, because it stores the
 * user handle that Get sends back, and each Get raises the signature counter by one.
 */
using System.Formats.Cbor;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Backend.Tests.Auth
{
    /// <summary>
    /// A security key as a browser hands its answers on (WebAuthn, "none" attestation): one P-256
    /// credential, made for the options of a registration and signing the challenge of a sign-in.
    /// </summary>
    public sealed class SoftwareSecurityKey
    {
        /// <summary>
        /// The credential's private key: Create exports its public point into the COSE key, and Get
        /// signs every assertion with it.
        /// </summary>
        private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        private readonly byte[] _id = RandomNumberGenerator.GetBytes(16);
        /// <summary>
        /// Stays empty until Create decodes the user id from the registration options.
        /// </summary>
        private byte[] _userHandle = [];
        /// <summary>
        /// Starts at 0, which Create reports at registration; Get increments it before use, so the
        /// first assertion reports 1.
        /// </summary>
        private uint _counter;

        /// <summary>
        /// Base64url without padding, as WebAuthn JSON uses: '+' and '/' become '-' and '_', and
        /// trailing '=' signs are dropped.
        /// </summary>
        private static string B64(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>
        /// Client data JSON carrying the type, the options' challenge copied back unchanged and the
        /// origin, which the server checks against what it issued.
        /// </summary>
        private static byte[] ClientData(string type, JsonElement options, string origin) => Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new
        {
            type, challenge = options.GetProperty("challenge").GetString(), origin, crossOrigin = false,
        }));

        /// <summary>
        /// Layout: the 32-byte SHA-256 of the relying party id, one flags byte, the counter as four
        /// big-endian bytes, then any attested credential data; a counter of 1 gives 00 00 00 01.
        /// </summary>
        private static byte[] AuthenticatorData(string rpId, byte flags, uint counter, byte[] attested) =>
            [.. SHA256.HashData(Encoding.UTF8.GetBytes(rpId)), flags, (byte)(counter >> 24), (byte)(counter >> 16), (byte)(counter >> 8), (byte)counter, .. attested];

        /// <summary>
        /// The answer to the registration options (navigator.credentials.create), as JSON.
        /// </summary>
        public string Create(JsonElement options, string origin)
        {
            // The user id arrives base64url-encoded, so it is mapped back to the standard alphabet
            // before Convert decodes it.
            var user = options.GetProperty("user").GetProperty("id").GetString()!.Replace('-', '+').Replace('_', '/');
            // Restores padding to a multiple of four: a 22-character id gets (4 - 22 % 4) % 4 = 2
            // '=' signs, and a 24-character id gets (4 - 0) % 4 = 0.
            _userHandle = Convert.FromBase64String(user.PadRight(user.Length + (4 - user.Length % 4) % 4, '='));
            // Q is the public point, and on P-256 each of its X and Y coordinates is 32 bytes.
            var point = _key.ExportParameters(false).Q;
            var cose = new CborWriter();
            // A COSE_Key with five entries: key type EC2 (1 → 2), algorithm ES256 (3 → -7), curve
            // P-256 (-1 → 1), and the X (-2) and Y (-3) coordinates.
            cose.WriteStartMap(5);
            cose.WriteInt32(1); cose.WriteInt32(2);
            cose.WriteInt32(3); cose.WriteInt32(-7);
            cose.WriteInt32(-1); cose.WriteInt32(1);
            cose.WriteInt32(-2); cose.WriteByteString(point.X);
            cose.WriteInt32(-3); cose.WriteByteString(point.Y);
            cose.WriteEndMap();
            // Attested credential data: a 16-byte all-zero AAGUID, the credential id length as two
            // big-endian bytes (16 fits in the low byte), the id itself, then the COSE key.
            byte[] attested = [.. new byte[16], 0, (byte)_id.Length, .. _id, .. cose.Encode()];
            var attestation = new CborWriter();
            attestation.WriteStartMap(3);
            attestation.WriteTextString("fmt"); attestation.WriteTextString("none");
            attestation.WriteTextString("attStmt"); attestation.WriteStartMap(0); attestation.WriteEndMap();
            // Flags 0x41 set user present (0x01) and attested data included (0x40).
            attestation.WriteTextString("authData"); attestation.WriteByteString(AuthenticatorData(options.GetProperty("rp").GetProperty("id").GetString()!, 0x41, 0, attested));
            attestation.WriteEndMap();
            return JsonSerializer.Serialize(new
            {
                id = B64(_id), rawId = B64(_id), type = "public-key", clientExtensionResults = new { },
                response = new { attestationObject = B64(attestation.Encode()), clientDataJSON = B64(ClientData("webauthn.create", options, origin)) },
            });
        }

        /// <summary>
        /// The answer to the sign-in's assertion options (navigator.credentials.get), as JSON.
        /// </summary>
        public string Get(JsonElement options, string origin)
        {
            var clientData = ClientData("webauthn.get", options, origin);
            // Flags 0x01 mark only user presence, with no attested data this time.
            var authenticatorData = AuthenticatorData(options.GetProperty("rpId").GetString()!, 0x01, ++_counter, []);
            // The signed message is the authenticator data followed by the SHA-256 of the client
            // data, DER-encoded as WebAuthn expects for ES256.
            var signature = _key.SignData([.. authenticatorData, .. SHA256.HashData(clientData)], HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
            return JsonSerializer.Serialize(new
            {
                id = B64(_id), rawId = B64(_id), type = "public-key", clientExtensionResults = new { },
                response = new { authenticatorData = B64(authenticatorData), signature = B64(signature), clientDataJSON = B64(clientData), userHandle = B64(_userHandle) },
            });
        }
    }
}

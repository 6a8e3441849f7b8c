/*
 * Holds one person's record as kept on the biometric server: an identity, a raw image and two
 * templates for each of fingerprint and face, and the time each of the two was last updated.
 */
using ProtectorNet.Biometrics.Abstract;

namespace ProtectorNet.Biometrics.Suprema
{
    public class SupremaUser : IBiometricUser
    {
        public int Id { get; set; } // Biometric server's user ID
        public string Name { get; set; }
        public string Surname { get; set; }

        public string RawFingerprintImage { get; set; }
        public string FingerprintTemplate1 { get; set; }
        public string FingerprintTemplate2 { get; set; }

        public string RawFaceImage { get; set; }
        public string FaceTemplate1 { get; set; }
        public string FaceTemplate2 { get; set; }

        public DateTime LastFingerprintUpdate { get; set; }
        public DateTime LastFaceUpdate { get; set; }
    }
}

/*
 * A user as a biometric server keeps it: name, raw face and fingerprint images and their templates.
 */
using System;

namespace ProtectorNet.Biometrics.Abstract
{
    public interface IBiometricUser
    {
        int Id { get; set; }
        string Name { get; set; }
        string Surname { get; set; }
        string RawFingerprintImage { get; set; }
        string FingerprintTemplate1 { get; set; }
        string FingerprintTemplate2 { get; set; }
        string RawFaceImage { get; set; }
        string FaceTemplate1 { get; set; }
        string FaceTemplate2 { get; set; }
        DateTime LastFingerprintUpdate { get; set; }
        DateTime LastFaceUpdate { get; set; }
    }
}

using ProtectorNet.Biometrics.Abstract;

namespace ProtectorNet.Biometrics;

/// <summary>
/// Represents a biometric user with associated credentials.
/// </summary>
public class BiometricUser : IBiometricUser
{
    /// <summary>
    /// The unique identifier for the biometric user.
    /// This is typically used to label and identify the user in the system.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The name of the biometric user.
    /// This is typically used to label the user in the system.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The surname of the biometric user.
    /// This is typically used to label the user in the system.
    /// </summary>
    public string Surname { get; set; }

    /// <summary>
    /// The raw fingerprint image data associated with the biometric user.
    /// This is typically used for fingerprint recognition purposes.
    /// </summary>
    public string RawFingerprintImage { get; set; }

    /// <summary>
    /// FingerprintTemplate1 associated with the biometric user.
    /// This is typically used for fingerprint verification purposes.
    /// </summary>
    public string FingerprintTemplate1 { get; set; }

    /// <summary>
    /// FingerprintTemplate2 associated with the biometric user.
    /// This is typically used for fingerprint verification purposes.
    /// </summary>
    public string FingerprintTemplate2 { get; set; }

    /// <summary>
    /// The raw face image data associated with the biometric user.
    /// This is typically used for face recognition purposes.
    /// </summary>
    public string RawFaceImage { get; set; }

    /// <summary>
    /// The face template associated with the biometric user.
    /// </summary>
    public string FaceTemplate1 { get; set; }

    /// <summary>
    /// The face template associated with the biometric user.
    /// </summary>
    public string FaceTemplate2 { get; set; }


    /// <summary>
    /// The last time the fingerprint template was updated for the biometric user.
    /// </summary>
    public DateTime LastFingerprintUpdate { get; set; }

    /// <summary>
    /// The last time the face template was updated for the biometric user.
    /// </summary> 
    public DateTime LastFaceUpdate { get; set; }
}

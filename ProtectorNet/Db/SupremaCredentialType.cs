/*
 * Biometric credential kinds: Face (0) and FingerPrint (1).
 */
namespace ProtectorNet.Db
{
    public enum SupremaCredentialType
    {
        Face,
        FingerPrint
    }
}

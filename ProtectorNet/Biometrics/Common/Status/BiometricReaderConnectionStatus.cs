/*
 * Connection states a biometric reader can report, with fixed numeric values.
 */
namespace ProtectorNet.Biometrics.Common.Status
{
    public enum BiometricReaderConnectionStatus
    {
        Online = 0,
        Offline = 1,
        SyncError = 2,
        Unknown = 3,
    }
}

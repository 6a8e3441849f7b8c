/*
 * Holds three key byte arrays. The constructor takes them in D, F, M order and stores the
 * references.
 */
namespace ProtectorNet.Licensing;

public class LicenseIdentifiers
{
    public LicenseIdentifiers(byte[] dKey, byte[] fKey, byte[] mKey)
    {
        DKey = dKey;
        MKey = mKey;
        FKey = fKey;
    }

    public byte[] DKey { get; }

    public byte[] FKey { get; }

    public byte[] MKey { get; }
}

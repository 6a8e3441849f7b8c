/*
 * Holds three key byte arrays; the constructor takes them in D, F, M order, unlike the order of
 * the properties.
 */
namespace ProtectorNet.Licensing;

public class LicenseIdentifiers
{
    public byte[] DKey { get; }
    public byte[] MKey { get; }
    public byte[] FKey { get; }

    public LicenseIdentifiers(byte[] dKey, byte[] fKey, byte[] mKey)
    {
        DKey = dKey;
        MKey = mKey;
        FKey = fKey;
    }
}

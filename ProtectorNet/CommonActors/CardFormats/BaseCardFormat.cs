/*
 * The abstract base every card format class derives from. It declares each format's metadata and
 * its Encode/Decode pair, and shares a parity helper.
 */
namespace ProtectorNet.CommonActors.CardFormats;

public abstract class BaseCardFormat : ICardFormat
{
    public abstract CardType Type { get; }
    public abstract int BitLength { get; }
    public abstract bool FullFormat { get; }
    public abstract uint? FixedSiteCode { get; }
    public abstract int SiteCodeRange { get; }
    public abstract int CardNumberRange { get; }
    public abstract byte[] Encode(uint siteCode, long cardNumber);
    public abstract Tuple<uint, long> Decode(byte[] data);

    /// <summary>
    /// Counts the set bits in val &amp; bitMask; 0b1011 with mask 0b0011 has two set bits, so the
    /// result is true.
    /// </summary>
    protected bool IsEvenParity(long val, long bitMask)
    {
        long maskedBits = val & bitMask;
        int setBitCount = 0;
        while (maskedBits > 0)
        {
            setBitCount += (int)(maskedBits & 1);
            maskedBits >>= 1;
        }
        return (setBitCount % 2) == 0;
    }
}

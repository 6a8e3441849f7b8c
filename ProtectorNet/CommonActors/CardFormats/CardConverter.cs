/*
 * Encodes a card's site code and number into the raw credential bytes of its card format, for
 * the lockset integrations that send credentials to locks.
 */
namespace ProtectorNet.CommonActors.CardFormats;

public class CardConverter
{
    private readonly ICardFormat[] _formats =
    {
        new F36KeyscanIndala(),
        new F50NORLETO(),
        new F37XceedID(),
        new F37InterlogixXceed(),
        new F40Cyvonix(),
    };

    /// <summary>
    /// Returns null, with format null, when no format of this card type is known; callers then
    /// fall back to the card's own bit string.
    /// </summary>
    public byte[] Encode(CardType cardType, uint siteCode, long cardNumber, out ICardFormat format)
    {
        format = _formats.FirstOrDefault(e => e.Type == cardType);
        return format?.Encode(siteCode, cardNumber);
    }
}

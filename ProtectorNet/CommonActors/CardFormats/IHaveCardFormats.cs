/*
 * Exposes one instance of each concrete card format as its own typed property, so callers reach a
 * specific bit length directly instead of looking it up by CardType.
 */
namespace ProtectorNet.CommonActors.CardFormats
{
    public interface IHaveCardFormats
    {
        #region Card Formats

        CardFormat26Bit CardFormat26Bit { get; }
        CardFormat32Bit CardFormat32Bit { get; }
        CardFormat33Bit CardFormat33Bit { get; }
        CardFormat34Bit CardFormat34Bit { get; }
        CardFormat35Bit CardFormat35Bit { get; }
        CardFormat36Bit CardFormat36Bit { get; }
        CardFormat37Bit CardFormat37Bit { get; }
        CardFormat39Bit CardFormat39Bit { get; }
        CardFormat75Bit CardFormat75Bit { get; }
        CardFormat56Bit CardFormat56Bit { get; }

        #endregion
    }
}

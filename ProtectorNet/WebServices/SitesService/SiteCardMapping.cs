/*
 * Card-number mapping rule for a site, whose Validate method checks that the fields required by
 * the chosen mapping flag are present.
 */
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.SitesService;

public class SiteCardMapping
{
    [Required]
    public CardMappingFlag MappingFlag { get; set; }
    public int? NumOfBits { get; set; }
    public uint? SiteCodeIn { get; set; }
    /// <summary>
    /// SiteCodeOut is non-nullable and never checked by Validate, so an omitted value is simply 0.
    /// </summary>
    public ushort SiteCodeOut { get; set; }
    public uint? CardNumberIn { get; set; }
    public uint? CardNumberOut { get; set; }

    /// <summary>
    /// Returns null when the rule passes, otherwise a ValidationResult for the first missing field.
    /// Checks run in order, so only one error is reported per call.
    /// </summary>
    public ValidationResult Validate()
    {
        switch (MappingFlag)
        {
            // MapCard needs all three input values. A SiteCodeIn of 0 is accepted, but a card
            // number of 0 counts as missing.
            case CardMappingFlag.MapCard:
                if (SiteCodeIn == null)
                    return new ValidationResult(
                        $"MapCard mapping requires a valid {nameof(SiteCodeIn)} value");

                if (CardNumberIn == null || CardNumberIn == 0)
                    return new ValidationResult(
                        $"MapCard mapping requires a valid {nameof(CardNumberIn)} value");

                if (CardNumberOut == null || CardNumberOut == 0)
                    return new ValidationResult(
                        $"MapCard mapping requires a valid {nameof(CardNumberOut)} value");
                break;
            // PassAll and RestrictSC only require SiteCodeIn.
            case CardMappingFlag.PassAll:
            case CardMappingFlag.RestrictSC:
                if (SiteCodeIn == null)
                    return new ValidationResult(
                        $"MapCard mapping requires a valid {nameof(SiteCodeIn)} value");
                break;
            // Any flag not listed in the switch needs no values and passes.
            case CardMappingFlag.PassCC:
                if (CardNumberIn == null || CardNumberIn == 0)
                    return new ValidationResult(
                        $"MapCard mapping requires a valid {nameof(CardNumberIn)} value");

                if (CardNumberOut == null || CardNumberOut == 0)
                    return new ValidationResult(
                        $"MapCard mapping requires a valid {nameof(CardNumberOut)} value");
                break;
        }
        return null;
    }
}

/*
 * Custom card format fields: bit count, a fixed site code, and a start and length for the site
 * code and the card number.
 */
namespace ProtectorNet.WebServices.SitesService;

public class SiteCustomCardFormat
{
    public int NumOfBits { get; set; }

    public int FixedSiteCode { get; set; }

    public int SiteCodeStart { get; set; }

    public int SiteCodeLength { get; set; }

    public int CardNumberStart { get; set; }

    public int CardNumberLength { get; set; }
}

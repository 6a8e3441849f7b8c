/*
 * Holds the provider's endpoint addresses and cache lifetime; each default stays unless
 * configuration supplies that key.
 */
namespace ProtectorNet.STID.Server;

public class STidOptions
{
    public string APIAddress { get; set; } = "https://stidmobile-id.com:9090/api";
    public string OAuthAPIAddress { get; set; } = "https://stidmobile-id.com:9092/api";
    public string OAuthTokenAddress { get; set; } = "https://stidmobile-id.com:9092/token";
    public TimeSpan CacheExpiry { get; set; } = TimeSpan.FromMinutes(5);
}

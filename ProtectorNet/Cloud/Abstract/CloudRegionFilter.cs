/*
 * Holds SQL text for filtering deployments by hosting region, and a case-insensitive check of a
 * region code against known codes; the predicates use alias r, so DeploymentRegionJoin must be in
 * the same query.
 */
namespace ProtectorNet.Cloud.Abstract;

/// <summary>
/// Shared SQL fragments for region-based filtering and region validation.
/// </summary>
public static class CloudRegionFilter
{
    public const string DeploymentRegionJoin = "LEFT JOIN Regions r ON r.Id = d.RegionId";

    /// <summary>
    /// A deployment with no region counts as being in the default region.
    /// </summary>
    public const string DeploymentInRegion =
        "COALESCE(r.Code, (SELECT Code FROM Regions WHERE IsDefault = 1)) = @Region";

    public const string DeploymentInRegionUnlessUnknown =
        "(NOT EXISTS (SELECT 1 FROM Regions WHERE Code = @Region) OR COALESCE(r.Code, (SELECT Code FROM Regions WHERE IsDefault = 1)) = @Region)";

    public const string RegionCodesQuery = "SELECT Code FROM Regions";

    public static bool IsKnownRegion(string? region, System.Collections.Generic.IEnumerable<string>? regionCodes)
    {
        if (string.IsNullOrWhiteSpace(region) || regionCodes == null) return false;
        return System.Linq.Enumerable.Contains(regionCodes, region, System.StringComparer.OrdinalIgnoreCase);
    }
}

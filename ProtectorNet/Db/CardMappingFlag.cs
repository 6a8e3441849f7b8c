/*
 * Card mapping modes: MapCard is 0, and the rest are single bits 1, 2, 4 and 8.
 */
namespace ProtectorNet.Db
{
    public enum CardMappingFlag
    {
        MapCard             = 0x00,
        MapSiteCode         = 0x01,
        MapAllSiteCodesExcept = 0x02,
        MapAllSiteCodes     = 0x04,
        RawInput            = 0x08,
        // The names the site card-mapping request and the panel tables use for the same modes.
        None = MapCard, PassAll = MapSiteCode, RestrictSC = MapAllSiteCodesExcept, PassCC = MapAllSiteCodes
    }
}

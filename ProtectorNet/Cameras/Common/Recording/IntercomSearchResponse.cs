/*
 * Result of an intercom search: a status, an optional error and the intercoms found. Each intercom
 * has identity details, feature flags and an optional string configuration map.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public class IntercomSearchResponse
    {
        public IntercomSearchResult Result { get; set; }
        public string? Error { get; set; }
        public List<SearchedIntercom>? Intercoms { get; set; }
    }

    public class SearchedIntercom
    {
        public string? Name { get; set; }
        public string? Model { get; set; }
        public string? Serial { get; set; }
        public string? MACAddress { get; set; }
        public string? FirmwareVersion { get; set; }
        public IntercomFeatureFlag Features { get; set; }
        public Dictionary<string, string?>? Config { get; set; }
    }
}

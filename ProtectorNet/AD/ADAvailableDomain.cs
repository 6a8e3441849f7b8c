/*
 * Describes one directory domain found during discovery, with its forest, NetBIOS name, display
 * label and whether it is already configured.
 */
namespace ProtectorNet.AD
{
    public class ADAvailableDomain
    {
        public string DomainFQDN { get; set; }
        public string ForestFQDN { get; set; }
        public string NetBiosName { get; set; }
        public string Kind { get; set; }
        public string Label { get; set; }
        public bool AlreadyConfigured { get; set; }
    }
} 

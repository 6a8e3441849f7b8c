using System;

namespace ProtectorNet.Obsidian
{
    public class ObsidianConfig
    {
        public string OverrideAuthAddress { get; set; } = null;       // String that will override the Auth Address
        public string OverridePortalAddress { get; set; } = null;     // String that will override the Portal Address 

        public bool SkipDormakabaStatus { get; set; } = false;

        /// <summary>
        /// Max number of events to include in a request to portal
        /// </summary>
        public int RequestBulksize { get; set; } = 20;
    }
}

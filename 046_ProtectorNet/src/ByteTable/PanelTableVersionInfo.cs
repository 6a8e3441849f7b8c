/*
 * Groups PanelSpecificTableInfo entries for one panel under a version number, keyed by an int in a
 * dictionary that the constructor creates empty.
 */
using System.Collections.Generic;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// PanelTableInfo contains the verion information of all tables for the panel at the time
    /// </summary>
    public class PanelTableVersionInfo
    {
        internal PanelTableVersionInfo()
        {
            this.TableInfo = new Dictionary<int, PanelSpecificTableInfo>();
        }
        internal uint PanelId { get; set; }
        internal uint VersionNumber { get; set; }
        internal Dictionary<int, PanelSpecificTableInfo> TableInfo { get; set; }
    }
}

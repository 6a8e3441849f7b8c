/*
 * Groups PanelSpecificTableInfo entries for one panel under a version number, keyed by an int in a
 * dictionary that the constructor creates empty.
 */
using System.Collections.Generic;
using System.IO;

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
        /// <summary>
        /// The versions of the tables stored for the panel in dir (its "{panelId}_*.prt" files);
        /// VersionNumber is the newest of them.
        /// </summary>
        internal PanelTableVersionInfo(int panelId, DirectoryInfo dir) : this()
        {
            PanelId = (uint)panelId;
            foreach (var file in dir.EnumerateFiles($"{panelId}_*.prt"))
            {
                var header = ByteTableDirectorDeployed.ReadTableFileHeader(file.FullName);
                if (header == null) continue;
                TableInfo[header.Value.Table] = new PanelSpecificTableInfo { PathToTable = file.FullName, TableVersion = header.Value.Version };
                if (header.Value.Version > VersionNumber) VersionNumber = header.Value.Version;
            }
        }
        internal uint PanelId { get; set; }
        internal uint VersionNumber { get; set; }
        internal Dictionary<int, PanelSpecificTableInfo> TableInfo { get; set; }
    }
}

/*
 * Root of an exported document: version strings, generation time, the customer, and the top-level
 * lists of crisis levels, custom fields, partitions and users. The lists are get-only and created
 * empty, so exporters add to them rather than replace them. Partitions is the list camera
 * associations search for already-exported cameras.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.Db;
using SharpYaml.Serialization;
namespace ProtectorNet.DataMigrator.ObjectTree
{
     /// <summary>
     /// The root node carries this custom YAML tag.
     /// </summary>
     [YamlTag("tag:yaml.org,2002:container")]
    public class ContainerExportModel
    {
        /// <summary>
        /// Newly built containers get "0.1"; a read file supplies its own value when the key is
        /// present.
        /// </summary>
        [YamlMember("cVer")]
        public string ContainerVersion { get; set; } = "0.1";

        [YamlMember("dVer")]
        public string? LastMigration { get; set; }

        [YamlMember("sVer")]
        public string? SoftwareVersion { get; set; }

        [YamlMember("gen")]
        public DateTime DateGenerated { get; set; }

        [YamlMember("cus")]
        public CustomerExportModel? Customer { get; set; }

        [YamlMember("crisis")]
        public List<CrisisLevelExportModel> CrisisLevels { get; } = new List<CrisisLevelExportModel>();

        [YamlMember("custom")]
        public List<CustomFieldExportModel> CustomFields { get; } = new List<CustomFieldExportModel>();

        [YamlMember("partitions")]
        public List<PartitionExportModel> Partitions { get; } = new List<PartitionExportModel>();

        [YamlMember("users")]
        public List<UserExportModel> Users { get; } = new List<UserExportModel>();
    }
}

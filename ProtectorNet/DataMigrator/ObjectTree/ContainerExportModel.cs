/*
 * Root object of a YAML export: version stamps, generation time, the customer, and the top-level
 * lists of crisis levels, custom fields, partitions and users. Camera integrators and their
 * cameras sit under each partition, which is where camera-link export looks them up.
 */
using SharpYaml.Serialization;
using System.Collections.Generic;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    [YamlTag("tag:yaml.org,2002:container")]
    public class ContainerExportModel
    {
        /// <summary>
        /// Given an initial value, unlike the other two version strings, which stay null until the
        /// exporter sets them.
        /// </summary>
        [YamlMember("cVer")]
        public string ContainerVersion
        {
            get;
            set;
        } = "0.1";

        [YamlMember("dVer")]
        public string LastMigration
        {
            get;
            set;
        }

        [YamlMember("sVer")]
        public string SoftwareVersion
        {
            get;
            set;
        }

        [YamlMember("gen")]
        public DateTime DateGenerated
        {
            get;
            set;
        }

        [YamlMember("cus")]
        public CustomerExportModel Customer
        {
            get;
            set;
        }

        /// <summary>
        /// Get-only with an initializer, so callers add to the existing list; the property can
        /// never be reassigned or become null.
        /// </summary>
        [YamlMember("crisis")]
        public List<CrisisLevelExportModel> CrisisLevels
        {
            get;
        } = new List<CrisisLevelExportModel>();

        [YamlMember("custom")]
        public List<CustomFieldExportModel> CustomFields
        {
            get;
        } = new List<CustomFieldExportModel>();

        [YamlMember("partitions")]
        public List<PartitionExportModel> Partitions
        {
            get;
        } = new List<PartitionExportModel>();

        [YamlMember("users")]
        public List<UserExportModel> Users
        {
            get;
        } = new List<UserExportModel>();
        


    }
}

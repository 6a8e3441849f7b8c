/*
 * Holds the YAML-mapped fields shared by panel relay output models. It also provides the two copy
 * helpers that derived models call. HandleCommonProperties copies from a PanelRelayConfiguration
 * into this model on export, including Id. HandleCommonImportProperties copies the same fields
 * back, except Id, so the entity keeps its own identity. This class has no constructor or defaults
 * logic of its own.
 */
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Importer;
using SharpYaml.Serialization;
using System.ComponentModel;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class OutputExportModelBase
    {
        [YamlMember("$i")]
        public int Id { get; set; }

        [YamlMember("nm")]
        public string Name { get; set; }

        [YamlMember("nc")]
        [DefaultValue(false)]
        public bool IsNormallyClosed { get; set; }

        /// <summary>
        /// The relay's position on its parent panel. Derived models use it with the panel id to
        /// detect conflicts.
        /// </summary>
        [YamlMember("index")]
        public int IndexOnPanel { get; set; }

        [YamlMember("doorIndex")]
        [DefaultValue(0)]
        public int DoorIndex { get; set; }

        /// <summary>
        /// Declared default is true, so event reporting is off unless the YAML says otherwise.
        /// </summary>
        [YamlMember("noEvents")]
        [DefaultValue(true)]
        public bool DoNotReportEvents { get; set; }

        [YamlMember("buzzer")]
        [DefaultValue(false)]
        public bool GlobalExternalBuzzer { get; set; }

        [YamlMember("disBuzzerHO")]
        [DefaultValue(false)]
        public bool GlobalExternalBuzzerDisableHeldOpen { get; set; }

        /// <summary>
        /// Copies every exported field except Id onto the entity.
        /// </summary>
        protected void HandleCommonImportProperties(int customerId, IImportContainer importContainer, PanelRelayConfiguration model)
        {
            // Self:
            model.Name = this.Name;
            model.IsNormallyClosed = this.IsNormallyClosed;
            model.IndexOnPanel = this.IndexOnPanel;
            model.DoorIndex = this.DoorIndex;
            model.DoNotReportEvents = this.DoNotReportEvents;
            model.GlobalExternalBuzzer = this.GlobalExternalBuzzer;
            model.GlobalExternalBuzzerDisableHeldOpen = this.GlobalExternalBuzzerDisableHeldOpen;
        }

        /// <summary>
        /// Reads the entity's id along with the shared settings, so the YAML keeps the source id
        /// under "$i".
        /// </summary>
        protected void HandleCommonProperties(ContainerExportModel container, PanelRelayConfiguration model)
        {
            this.Id = model.Id;
            this.Name = model.Name;
            this.IsNormallyClosed = model.IsNormallyClosed;
            this.IndexOnPanel = model.IndexOnPanel;
            this.DoorIndex = model.DoorIndex;
            this.DoNotReportEvents = model.DoNotReportEvents;
            this.GlobalExternalBuzzer = model.GlobalExternalBuzzer;
            this.GlobalExternalBuzzerDisableHeldOpen = model.GlobalExternalBuzzerDisableHeldOpen;
        }
    }
}

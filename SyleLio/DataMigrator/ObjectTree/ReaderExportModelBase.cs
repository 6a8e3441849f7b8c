using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using SharpYaml.Serialization;
using ProtectorNet.Controllers.Gen1.Abstract;
using System.ComponentModel;
using ProtectorNet.Db;
using Microsoft.Extensions.Logging;

#nullable enable

namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Represents a part of a tree that is used to export/import Reader models
    /// </summary>
    public abstract class ReaderExportModelBase
    {
        /// <summary>
        /// Numeric identifier
        /// </summary>
        [YamlMember("$i")]
        public int Id { get; set; }

        /// <summary>
        /// Human readable name
        /// </summary>
        [YamlMember("nm")]
        public string? Name { get; set; }

        /// <summary>
        /// Human readable description
        /// </summary>
        [DefaultValue(null)]
        [YamlMember("desc")]
        public string? Description { get; set; }

        /// <summary>
        /// Keypad interval in milliseconds
        /// </summary>
        [DefaultValue(5000)]
        [YamlMember("kpInterval")]
        public int KeyPadInterval { get; set; }

        /// <summary>
        /// Back to back interference interval
        /// </summary>
        [DefaultValue(2000)]
        [YamlMember("b2bInterval")]
        public int BackToBackInterferenceInterval { get; set; }

        /// <summary>
        /// Reader settings consolidated into bits
        /// </summary>
        [DefaultValue(0)]
        [YamlMember("bit")]
        public int BitField { get; set; }

        /// <summary>
        /// Physical index of this reader on the panel, starts with 0
        /// </summary>
        [YamlMember("index")]
        public int IndexOnPanel { get; set; }

        /// <summary>
        /// NOT SUPPORTED IN THIS VERSION
        /// Triple swipe is a function that forces 3 successive swipes with different cards
        /// in order to allow access to a controlled space
        /// </summary>
        [DefaultValue(false)]
        [YamlMember("tsEnable")]
        public bool TripleSwipeEnabled { get; set; }

        /// <summary>
        /// NOT SUPPORTED IN THIS VERSION
        /// A flag allowing keypad entries
        /// </summary>
        [DefaultValue(false)]
        [YamlMember("kpEnable")]
        public bool KeypadEnabled { get; set; }

        /// <summary>
        /// NOT SUPPORTED IN THIS VERSION
        /// A flag allowing to filter interefence back to back successive card swipes
        /// </summary>
        [DefaultValue(false)]
        [YamlMember("b2bEnable")]
        public bool BackToBackFilterEnabled { get; set; }

        /// <summary>
        /// Area that this reader is configured to accesss/control
        /// </summary>
        [YamlMember("area")]
        public AreaExportModel? Area { get; set; }

        /// <summary>
        /// Same card filtering internval
        /// </summary>
        [DefaultValue(0)]
        [YamlMember("scInterval")]
        public int SameCardFilterInterval { get; set; }

        /// <summary>
        /// Reader input interval
        /// </summary>
        [DefaultValue(5000)]
        [YamlMember("inInterval")]
        public int InputInterval { get; set; }

        /// <summary>
        /// A flag that will block keypad access after 5 attempts
        /// </summary>
        [DefaultValue(true)]
        [YamlMember("blockKP")]
        public bool BlockKeypadAfter5Attempts { get; set; }

        /// <summary>
        /// Specified the behavior of the reader input reading
        /// </summary>
        [YamlMember("sample")]
        [DefaultValue(ReaderSamplingMode.Default)]
        public ReaderSamplingMode SamplingMode { get; set; }

        /// <summary>
        /// Copies the shared reader settings from the YAML model onto the entity and sets the
        /// owning customer from the importing side, not from the file.
        /// </summary>
        protected void HandleCommonImportProperties(int customerId, IImportContainer importContainer, Reader model)
        {
            model.CustomerId = customerId;
            // Name is assumed present in the file; a missing name is written as null despite the
            // non-null assertion.
            model.Name = Name!;
            model.Description = Description;
            model.KeyPadInterval = KeyPadInterval;
            model.BackToBackInterferenceInterval = BackToBackInterferenceInterval;
            model.BitField = BitField;
            model.IndexOnPanel = IndexOnPanel;

            model.TripleSwipeEnabled = TripleSwipeEnabled;
            model.KeypadEnabled = KeypadEnabled;
            model.BackToBackFilterEnabled = BackToBackFilterEnabled;
            model.SameCardFilterInterval = SameCardFilterInterval;
            // The YAML key is inInterval but the entity field is ReaderInputInterval; both
            // directions must keep this mapping.
            model.ReaderInputInterval = InputInterval;
            model.BlockKeypadAfter5Attempts = BlockKeypadAfter5Attempts;
            model.SamplingMode = SamplingMode;

            // Area.Id is the id from the source installation and is mapped through references
            // recorded earlier in the import; if the area was not imported, AreaId stays as it
            // was.
            if (Area != null)
            {
                var area = importContainer.References.FindReferenceByOriginalId<Area>(Area.Id);
                if (area != null)
                    model.AreaId = area.Id;
            }
        }

        /// <summary>
        /// Id carries the source database id so references can be matched on import.
        /// </summary>
        protected void HandleCommonProperties(ContainerExportModel container, Reader model)
        {
            Id = model.Id;

            Name = model.Name;
            Description = model.Description;
            KeyPadInterval = model.KeyPadInterval;
            BackToBackInterferenceInterval = model.BackToBackInterferenceInterval;
            BitField = model.BitField;
            IndexOnPanel = model.IndexOnPanel;

            TripleSwipeEnabled = model.TripleSwipeEnabled;
            KeypadEnabled = model.KeypadEnabled;
            BackToBackFilterEnabled = model.BackToBackFilterEnabled;
            SameCardFilterInterval = model.SameCardFilterInterval;
            InputInterval = model.ReaderInputInterval;
            BlockKeypadAfter5Attempts = model.BlockKeypadAfter5Attempts;
            SamplingMode = model.SamplingMode;

            // Searches every site in every partition for the area with this id; the first match is
            // kept, and null results if no exported site holds it.
            if (model.AreaId.HasValue)
                Area = container.Partitions
                    .SelectMany(p => p.Sites, (p, s) => new { p, s })
                    .SelectMany(a => a.s.Areas, (c, a) => new { c, a })
                    .Where(a => a.a.Id == model.AreaId)
                    .Select(a => a.a)
                    .FirstOrDefault();
        }
    }
}

using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ProtectorNet.CommonActors;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Represents a <see cref="DoorBase"/> object handling the common logic for <see cref="InputDoorExportModel"/> and <see cref="OutputDoorExportModel"/>
    /// </summary>
    public abstract class DoorExportModelBase
    {
        /// <summary>
        /// Gets/Sets the unique ID for this <see cref="DoorExportModelBase"/>
        /// </summary>
        [YamlMember("$i")]
        public int Id { get; set; }
        /// <summary>
        /// Gets/Sets the name of the <see cref="DoorBase"/>
        /// </summary>
        [YamlMember("nm")]
        public string Name { get; set; }
        /// <summary>
        /// Gets/Sets the description of the <see cref="DoorBase"/>
        /// </summary>
        [YamlMember("desc")]
        [DefaultValue(null)]
        public string Description { get; set; }
        /// <summary>
        /// Gets/Sets the priority of the <see cref="DoorBase"/>
        /// </summary>
        [YamlMember("prioity")]
        [DefaultValue(0)]
        public int Priority { get; set; }
        /// <summary>
        /// Gets/Sets the type of the door
        /// </summary>
        [YamlMember("type")]
        [DefaultValue(DoorType.Managed)]
        public DoorType DoorType { get; set; }
        /// <summary>
        /// Gets/Sets the index of the <see cref="DoorBase"/> as it is on the panel.
        /// </summary>
        [YamlMember("index")]
        public int? IndexOnPanel { get; set; }
        /// <summary>
        /// Gets/Sets the time (in milliseconds) that the door is allowed to be open before it goes into held open
        /// </summary>
        [YamlMember("hOpenTime")]
        [DefaultValue(20000)]
        public int AllowedHeldOpenTime { get; set; }
        /// <summary>
        /// Gets/Sets the time (in milliseconds) that the door should wait to unlock after access has been granted
        /// </summary>
        [YamlMember("unlockDelay")]
        [DefaultValue(0)]
        public int UnlockDelay { get; set; }
        /// <summary>
        /// Gets/Sets the time (in milliseconds) that the door should be unlocked for when the door has access granted
        /// </summary>
        [YamlMember("unlockTime")]
        [DefaultValue(5000)]
        public int UnlockTime { get; set; }
        /// <summary>
        /// Gets/Sets the R.E.X. timeout
        /// </summary>
        [YamlMember("rexTimeout")]
        [DefaultValue(5000)]
        public int RexTimeout { get; set; }
        /// <summary>
        /// Gets/Sets whether or not to keep the door unlocked while input is active
        /// </summary>
        [YamlMember("keepUnlockWhileActive")]
        [DefaultValue(null)]
        public int? KeepDoorUnlockedWhileInputActive { get; set; }
        /// <summary>
        /// Gets/Sets whether or not to use the global buzzer for this <see cref="DoorBase"/>
        /// </summary>
        [YamlMember("globalBuzzer")]
        [DefaultValue(true)]
        public bool? UseGlobalBuzzer { get; set; }
        /// <summary>
        /// Gets/Sets the inside reader of the <see cref="DoorBase"/>
        /// </summary>
        [YamlMember("inRdr")]
        [DefaultValue(null)]
        public ReaderExportModelBase InsideReader { get; set; }
        /// <summary>
        /// Gets/Sets the outside reader of the <see cref="DoorBase"/>
        /// </summary>
        [YamlMember("outRdr")]
        [DefaultValue(null)]
        public ReaderExportModelBase OutsideReader { get; set; }
        /// <summary>
        /// Gets/Sets the <see cref="CameraIntegrator"/> of the <see cref="DoorBase"/>
        /// </summary>
        [YamlMember("cInt")]
        [DefaultValue(null)]
        public CameraIntegratorExportModel CameraIntegrator { get; set; }
        /// <summary>
        /// Gets/Sets a set of camera associations for the <see cref="DoorBase"/>
        /// </summary>
        [YamlMember("cams")]
        public List<CameraAssociationExportModel> Cameras { get; set; } = new List<CameraAssociationExportModel>();
        /// <summary>
        /// Handles the common import properties for a <see cref="DoorBase"/>
        /// </summary>
        protected void HandleCommonImportProperties<IT>(Customer customer, IImportContainer importContainer, DoorBase model, ImportableAssignmentResult<DoorBase, IT> result)
            where IT : class, IImportableObject<DoorBase, IT>
        {
            // DoorType and Id are not written back here; the door type of the target entity is
            // left as it is.
            model.Name = Name;
            model.Description = Description;
            model.Priority = Priority;
            model.IndexOnPanel = IndexOnPanel;
            model.AllowedHeldOpenTime = AllowedHeldOpenTime;
            model.UnlockDelay = UnlockDelay;
            model.UnlockTime = UnlockTime;
            model.RexTimeout = RexTimeout;
            model.KeepDoorUnlockedWhileInputActive = KeepDoorUnlockedWhileInputActive;
            model.UseGlobalBuzzer = UseGlobalBuzzer;
            // Readers have to be imported before doors. Their new ids come from the reference map
            // keyed by the exported reader id, and the lookup result is used without a null check.
            if (InsideReader != null)
                model.InsideReaderId = importContainer.References.FindReferenceByOriginalId<Reader>(InsideReader.Id).Id;

            if (OutsideReader != null)
                model.OutsideReaderId = importContainer.References.FindReferenceByOriginalId<Reader>(OutsideReader.Id).Id;

            // A None option set counts as "import everything". Otherwise the door is linked to its
            // camera integrator only when the Cameras flag is set.
            if ((importContainer.ToImport == DataMigratorOptions.None || (importContainer.ToImport & DataMigratorOptions.Cameras) == DataMigratorOptions.Cameras) &&
                 CameraIntegrator != null)
            {
                var camera = importContainer.References.FindReferenceByOriginalId<CameraIntegrator>(CameraIntegrator.Id);
                // A missing integrator is recorded as an error on the result, and the
                // CameraIntegratorId already on the door stays unchanged.
                if (camera == null)
                {
                    result.AddMissingReferenceError<CameraIntegrator>(CameraIntegrator.Id);
                }
                else
                    model.CameraIntegratorId = camera.Id;
            }
        }
        /// <inheritDoc />
        /// <param name="_log"></param>
        protected void HandleCommonProperties(ContainerExportModel container, DoorBase model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            Id = model.Id;
            this.Name = model.Name;
            this.Description = model.Description;
            this.Priority = model.Priority;
            this.DoorType = model.DoorType;
            this.IndexOnPanel = model.IndexOnPanel;
            // Null timings on the entity fall back to the same numbers as the [DefaultValue]
            // attributes (20000, 0, 5000, 5000 ms), so they serialize like untouched defaults.
            this.AllowedHeldOpenTime = model.AllowedHeldOpenTime ?? 20000;
            this.UnlockDelay = model.UnlockDelay ?? 0;
            this.UnlockTime = model.UnlockTime ?? 5000;
            this.RexTimeout = model.RexTimeout ?? 5000;
            this.KeepDoorUnlockedWhileInputActive = model.KeepDoorUnlockedWhileInputActive;
            this.UseGlobalBuzzer = model.UseGlobalBuzzer;
            // The parent panel is looked up among the panels already exported into the container.
            // If that panel was not exported, the door is written with no readers, camera
            // integrator or cameras.
            var parentPanel = container.Partitions.SelectMany(a => a.Panels, (pa, p) => new { pa, p }).Where(a => a.p.Id == model.ParentPanelId).Select(a => a.p).FirstOrDefault();
            if (parentPanel != null)
            {
                // The reader comes from the exported panel's reader list, so the door refers to
                // the same export object that was written for the panel.
                if (model.InsideReaderId != null)
                    InsideReader = parentPanel.Readers.Where(a => a.Id == model.InsideReaderId).FirstOrDefault();

                if (model.OutsideReaderId != null)
                    OutsideReader = parentPanel.Readers.Where(a => a.Id == model.OutsideReaderId).FirstOrDefault();

                if (model.CameraIntegratorId != null)
                {
                    // The camera integrator is looked up the same way, among the exported
                    // partitions. If none matches, the door's camera associations are skipped.
                    CameraIntegrator = container.Partitions.SelectMany(a => a.CameraIntegrators, (pa, c) => new { pa, c }).Where(a => a.c.Id == model.CameraIntegratorId)
                        .Select(a => a.c).FirstOrDefault();
                    if (CameraIntegrator != null)
                    {
                        if (model.Associations != null)
                        {
                            // Associations are added to the existing Cameras list, so calling this
                            // twice on one instance would list them twice.
                            foreach (var assoc in model.Associations)
                                Cameras.Add(new CameraAssociationExportModel().PopulateFromModel(container, assoc, _log, serviceProvider));
                        }
                    }
                }
            }
        }        
    }
}

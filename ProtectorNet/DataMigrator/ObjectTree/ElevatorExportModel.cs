/*
 * Converts elevators between database entities and YAML export models, in both directions. Export
 * copies the elevator's settings and builds one FloorExportModel per floor. It then finds the
 * reader and camera integrator models by entity id among the models already in the container's
 * partitions, so those must be exported first or the lookups yield null. Import writes the
 * settings onto an existing entity and turns exported reader and integrator ids into target ids
 * through the container's reference map. HasConflict picks which stored elevator an incoming one
 * replaces.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.ComponentModel;

using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class ElevatorExportModel : IExportableObject<Elevator, ElevatorExportModel>, IImportableObject<Elevator, ElevatorExportModel>, ISupportDefaultValues
    {
        public ElevatorExportModel()
        {
            SetDefaults();
            // Floors is assigned after SetDefaults, so whatever the defaults step applies, a new
            // model always starts with an empty floor list ready for PopulateFromModel to append
            // to.
            Floors = new List<FloorExportModel>();
        }

        /// <summary>
        /// Holds the source entity's id; PopulateFromExportModel never copies it onto the entity.
        /// </summary>
        [YamlMember("$i")]
        public int Id { get; set; }

        [YamlMember("nm")]
        public string Name { get; set; }

        [YamlMember("desc")]
        [DefaultValue(null)]
        public string Description { get; set; }

        [YamlMember("invert")]
        [DefaultValue(false)]
        public bool InvertInputs { get; set; }

        [YamlMember("nc")]
        [DefaultValue(false)]
        public bool OutputsNormallyClosed { get; set; }

        [YamlMember("bSensing")]
        [DefaultValue(false)]
        public bool ButtonSensing { get; set; }

        [YamlMember("invFloorNum")]
        [DefaultValue(false)]
        public bool BritishFloorNumbering { get; set; }

        [YamlMember("pulseTime")]
        public int OutputPulseTime { get; set; }

        [YamlMember("waitTime")]
        public int InputWaitTime { get; set; }

        [YamlMember("rdr")]
        [DefaultValue(null)]
        public ReaderExportModelBase Reader { get; set; }

        [YamlMember("cInt")]
        [DefaultValue(null)]
        public CameraIntegratorExportModel CameraIntegrator { get; set; }

        [YamlMember("cams")]
        public List<CameraAssociationExportModel> Cameras { get; set; } = new List<CameraAssociationExportModel>();

        [YamlMember("flr")]
        [DefaultValue(null)]
        public List<FloorExportModel> Floors { get; set; } = new List<FloorExportModel>();

        /// <summary>
        /// Floors are exported inline, each through its own PopulateFromModel, while the reader and
        /// integrator are shared references into models the container already holds. Cameras and
        /// Floors are appended to, so calling this twice on one instance duplicates entries.
        /// </summary>
        public ElevatorExportModel PopulateFromModel(ContainerExportModel container, Elevator model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            this.Id = model.Id;
            this.Name = model.Name;
            this.Description = model.Description;
            this.InvertInputs = model.InputsInverted;
            this.OutputsNormallyClosed = model.OutputsNormallyClosed;
            this.ButtonSensing = model.ButtonSensing;
            this.BritishFloorNumbering = model.BritishFloorNumbering;
            this.OutputPulseTime = model.RelayPulseTime;
            this.InputWaitTime = model.InputWaitTime;

            // Floors
            foreach (Floor floor in model.Floors)
                this.Floors.Add(new FloorExportModel()
                    .PopulateFromModel(container, floor, _log, serviceProvider));

            // Reader
            if (model.ReaderId != null)
                this.Reader = container.Partitions
                    .SelectMany(pa => pa.Panels, (pa, el1) => new { pa = pa, el1 = el1 })
                    .SelectMany(a => a.el1.Readers, (a, r) => new { a.pa, a.el1, r })
                    .Where(a => a.r.Id == model.ReaderId)
                    .Select(a => a.r)
                    .FirstOrDefault();
                
            // CameraIntegrator
            if (model.CameraIntegratorId != null)
            {
                // Searches every partition's camera integrators for the entity's integrator id and
                // keeps the first match, or null when none was exported.
                this.CameraIntegrator = container.Partitions
                    .SelectMany(pa => pa.CameraIntegrators, (pa, c) => new { pa = pa, c = c })
                    .Where(a => a.c.Id == model.CameraIntegratorId)
                    .Select(a => a.c)
                    .FirstOrDefault();

                // Camera associations are exported only when the integrator was found and the
                // entity has associations, so a camera list never appears without its integrator.
                if (CameraIntegrator != null && model.Associations != null)
                {
                    foreach (CameraAssociation association in model.Associations)
                    {
                        this.Cameras.Add(new CameraAssociationExportModel()
                            .PopulateFromModel(container, association, _log, serviceProvider));
                    }
                }
            }

            return this;
        }

        public IImportableAssignmentResult<Elevator, ElevatorExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, Elevator model)
        {
            ImportableAssignmentResult<Elevator, ElevatorExportModel> assignResult = new ImportableAssignmentResult<Elevator, ElevatorExportModel>(model);

            // Scalar settings are overwritten unconditionally; Id and the Floors list are not
            // applied here.
            model.Name = this.Name;
            model.Description = this.Description;
            model.InputsInverted = this.InvertInputs;
            model.OutputsNormallyClosed = this.OutputsNormallyClosed;
            model.ButtonSensing = this.ButtonSensing;
            model.BritishFloorNumbering = this.BritishFloorNumbering;
            model.RelayPulseTime = this.OutputPulseTime;
            model.InputWaitTime = this.InputWaitTime;

            // If no reader was exported, or its original id has no mapped reference, ReaderId
            // keeps the value the entity already had.
            if (this.Reader != null)
            {
                // Re-map Reader Id
                Reader readerRef = container.References.FindReferenceByOriginalId<Reader>(Reader.Id);
                
                if (readerRef != null)            
                    model.ReaderId = readerRef.Id;
            }

            // None counts as selecting everything, so the integrator is remapped when nothing was
            // chosen or when the Cameras bit is set. Any other selection skips it and leaves
            // CameraIntegratorId unchanged.
            if ((container.ToImport == DataMigratorOptions.None || (container.ToImport & DataMigratorOptions.Cameras) != 0) && this.CameraIntegrator != null)
            {
                CameraIntegrator? integratorRef = container.References.FindReferenceByOriginalId<CameraIntegrator>(CameraIntegrator.Id);

                if (integratorRef != null)
                    model.CameraIntegratorId = integratorRef.Id;
            }

            return assignResult;
        }

        /// <summary>
        /// An incoming elevator matches a stored one on the same parent panel, with the same name,
        /// in the same partition. A match is handled by replacing it.
        /// </summary>
        public ReplacementResult<Elevator> HasConflict(IQueryable<Elevator> models, Elevator model)
        {
            return InputReplacementHelpers.ByCustomFilterIgnoreDeleted(models,
                    ErrorActionTaken.Replace,
                    (a) => a.ParentPanelId == model.ParentPanel.Id
                                && a.Name == model.Name
                                && a.ParentPanel.PartitionId == model.ParentPanel.PartitionId);
        }

        /// <summary>
        /// Called from the constructor, before Floors is reset.
        /// </summary>
        public void SetDefaults() => DefaultsModelManager.SetToDefaults(this);
    }
}

/*
 * Carries one camera association (a camera tied to a door, monitored door or elevator) through
 * export and import. On export the camera is not copied: it is looked up among cameras already
 * exported under the container's partitions and camera integrators, so those must be populated
 * first. On import the camera's exported Id is resolved through the import container's references
 * to the target camera, and a missing-reference error is recorded when that fails. HasConflict
 * treats an existing row with the same camera and the same non-null door, monitored door or
 * elevator as a duplicate and skips it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.DataMigrator.ObjectTree;
using ProtectorNet.Db;
using ProtectorNet.Db.MultiTenant.Core;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree
{

    public class CameraAssociationExportModel :
        IExportableObject<CameraAssociation, CameraAssociationExportModel>,
        IImportableObject<CameraAssociation, CameraAssociationExportModel>,
        ISupportDefaultValues
    {
        public CameraAssociationExportModel() =>
            SetDefaults();

        [YamlMember("cam")]
        public CameraExportModel Camera { get; set; }

        [DefaultValue(true)]
        [YamlMember("primary")]
        public bool IsPrimary { get; set; }

        [DefaultValue(null)]
        [YamlMember("preset")]
        public string CameraPreset { get; set; }

        public CameraAssociationExportModel PopulateFromModel(
            ContainerExportModel container,
            CameraAssociation model,
            ILogger<DataExportUtility> _log,
            IServiceProvider serviceProvider)
        {
            // Flattens partitions, then their integrators, then their cameras, and takes the first
            // camera whose exported Id equals model.CameraId. The result is the instance already
            // held in an integrator's Cameras list. If nothing matches, Camera stays null, which
            // leads to a missing-reference error on import.
            Camera = container.Partitions
                .SelectMany(pa => pa.CameraIntegrators, (pa, ci) => new { pa, ci })
                .SelectMany(a => a.ci.Cameras, (a, c) => new { a, c })
                .Where(a => a.c.Id == model.CameraId)
                .Select(a => a.c)
                .FirstOrDefault();


            this.IsPrimary = model.IsPrimary;
            this.CameraPreset = model.CameraPreset;
            return this;
        }

        public IImportableAssignmentResult<CameraAssociation, CameraAssociationExportModel> PopulateFromExportModel(
            Customer customer, IImportContainer container, CameraAssociation model)
        {
            var result = new ImportableAssignmentResult<CameraAssociation, CameraAssociationExportModel>(model);

            model.CameraPreset = CameraPreset;
            model.IsPrimary = IsPrimary;
            // Camera is null when export found no match. Then the lookup is skipped and the error
            // reports the default id, while the preset and primary flag above are still written to
            // the model.
            var c = Camera == null ? null : container.References.FindReferenceByOriginalId<Camera>(Camera.Id);
            if (c == null)
                result.AddMissingReferenceError<Camera>(Camera?.Id ?? default);
            else
                model.CameraId = c.Id;

            return result;
        }

        /// <summary>
        /// A target id only counts when it is non-null, so two associations that both lack a door
        /// do not match on the door clause. Example: an existing camera 5 with elevator 3 and an
        /// imported camera 5 with elevator 3 match, and the import is skipped. Camera 5 with
        /// elevator 4 does not match.
        /// </summary>
        public ReplacementResult<CameraAssociation> HasConflict(IQueryable<CameraAssociation> models, CameraAssociation model) =>
            InputReplacementHelpers.ByCustomFilter(
                models,
                ErrorActionTaken.Skip, 
                ca =>
                    ca.CameraId == model.CameraId && (
                        (ca.DoorId != null && ca.DoorId == model.DoorId) ||
                        (ca.MonitoredDoorId != null && ca.MonitoredDoorId == model.MonitoredDoorId) ||
                        (ca.ElevatorId != null && ca.ElevatorId == model.ElevatorId)
                    ));
        public void SetDefaults() =>
            DefaultsModelManager.SetToDefaults<CameraAssociationExportModel>(this);
    }
}

/*
 * Converts a link between a camera and a door, monitored door or elevator to and from its exported
 * form. On export the camera is not copied but found among the cameras already placed under the
 * container's partitions and integrators, so those must be exported first. On import the exported
 * camera Id is resolved through the import references to the camera this import created. An
 * existing link with the same camera and target counts as a conflict, and the incoming link is
 * skipped.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Lang;
using SharpYaml.Serialization;
using System.ComponentModel;
using System.Linq;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class CameraAssociationExportModel : IExportableObject<CameraAssociation, CameraAssociationExportModel>, ProtectorNet.DataMigrator.Importer.IImportableObject<CameraAssociation, CameraAssociationExportModel>, ISupportDefaultValues
    {
        public CameraAssociationExportModel()
        {
            this.SetDefaults();
        }

        [YamlMember("cam")]
        public CameraExportModel? Camera
        {
            get;
            set;
        }

        [DefaultValue(true)]
        [YamlMember("primary")]
        public bool IsPrimary
        {
            get;
            set;
        }

        [DefaultValue(null)]
        [YamlMember("preset")]
        public string? CameraPreset
        {
            get;
            set;
        }



        public CameraAssociationExportModel PopulateFromModel(ContainerExportModel container, CameraAssociation model, Microsoft.Extensions.Logging.ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            // Flattens every partition's integrators into their cameras and takes the first whose
            // Id equals model.CameraId; the result is null when none matches, for example when the
            // camera is deleted and so was left out of its integrator's list.
            this.Camera = container.Partitions.SelectMany(pa => pa.CameraIntegrators, (pa, ci) => new { pa, ci }).SelectMany(a => {
                return a.ci.Cameras;
            }, (a, c) => new { a, c }).Where(a => {
                return a.c.Id == model.CameraId;
            }).Select(a => a.c).FirstOrDefault();

            this.IsPrimary = model.IsPrimary;
			this.CameraPreset = model.CameraPreset;

            return this;
        }

        public IImportableAssignmentResult<CameraAssociation, CameraAssociationExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, CameraAssociation model)
        {
            var result = new ImportableAssignmentResult<CameraAssociation, CameraAssociationExportModel>(model);

            // The plain settings are copied first, so they reach the model even when the camera
            // lookup below fails.
            model.CameraPreset = this.CameraPreset;
			model.IsPrimary = this.IsPrimary;

			
            // Camera.Id is the key from the exporting installation, and the lookup maps it to the
            // imported camera; a camera exported as 12 and created here as 57 sets CameraId to 57.
            Camera? cam = this.Camera == null ? null : container.References.FindReferenceByOriginalId<Camera>(this.Camera.Id);
            // A missing camera is recorded on the result instead of thrown, and CameraId keeps its
            // previous value.
            if (cam == null)
                result.AddMissingReferenceError<Camera>(this.Camera?.Id ?? default);
            else
				model.CameraId = cam.Id;

            return result;
        }

        public ReplacementResult<CameraAssociation> HasConflict(IQueryable<CameraAssociation> models, CameraAssociation model)
        {
            return InputReplacementHelpers.ByCustomFilter<CameraAssociation>(models, ErrorActionTaken.Skip, ca =>
            {
                // Only links to the same camera can clash, and then only on the same target; the
                // HasValue checks stop two links that both lack, say, a door from matching on
                // their shared null.
                if(ca.CameraId == model.CameraId)
                    return (ca.DoorId.HasValue && ca.DoorId == model.DoorId)
			                || (ca.MonitoredDoorId.HasValue && ca.MonitoredDoorId == model.MonitoredDoorId)
			                || (ca.ElevatorId.HasValue && ca.ElevatorId == model.ElevatorId);

                return false;
            });
        }


        public void SetDefaults()
		{
			DefaultsModelManager.SetToDefaults(this);
		}
    }


}

/*
 * Converts a camera integrator and its cameras to and from the export tree. Export copies the name
 * and time zone for every integrator and the connection settings only for third-party ones. It
 * then builds one CameraExportModel for each camera that is not deleted, so the cams list holds
 * only live cameras. Import writes back only the integrator's own settings and never reads
 * Cameras, so nested cameras are left to their own import step. An existing integrator with the
 * same partition and name counts as a conflict and is replaced.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Lang;
using SharpYaml.Serialization;
using System.ComponentModel;
using CameraIntegratorType = ProtectorNet.Cameras.Abstract.CameraIntegratorType;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class CameraIntegratorExportModel : IExportableObject<CameraIntegrator, CameraIntegratorExportModel>, ProtectorNet.DataMigrator.Importer.IImportableObject<CameraIntegrator, CameraIntegratorExportModel>, ISupportDefaultValues
    {
        public CameraIntegratorExportModel()
        {
            this.SetDefaults();
        }

        /// <summary>
        /// Source installation's key; import does not copy it onto the model.
        /// </summary>
        [YamlMember("$i")]
        public int Id
        {
            get;
            set;
        }

        [YamlMember("nm")]
        public string Name
        {
            get;
            set;
        }

        [YamlMember("add1")]
        public string Address
        {
            get;
            set;
        }

        [DefaultValue(false)]
        [YamlMember("gpu")]
        public bool EnableGpuAcceleration
        {
            get;
            set;
        }

        [DefaultValue(false)]
        [YamlMember("prxy")]
        public bool HTTPSProxy
        {
            get;
            set;
        }

        [DefaultValue(0)]
        [YamlMember("flags")]
        public int IntegratorFlags
        {
            get;
            set;
        }

        [YamlMember("type")]
        public CameraIntegratorType IntegratorType
        {
            get;
            set;
        }

        [DefaultValue(null)]
        [YamlMember("pass")]
        public string? Password
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as an empty list, so PopulateFromModel can Add without a null check and a YAML
        /// document without a cams key still yields a list.
        /// </summary>
        [YamlMember("cams")]
        public List<CameraExportModel> Cameras
        {
            get;
            set;
        } = new List<CameraExportModel>();

        [DefaultValue(-10)]
        [YamlMember("sync")]
        public int PlaybackSync
        {
            get;
            set;
        }

        [DefaultValue(null)]
        [YamlMember("tz")]
        public string? TimeZone
        {
            get;
            set;
        }

        [DefaultValue(null)]
        [YamlMember("user")]
        public string?Username
        {
            get;
            set;
        }



        public CameraIntegratorExportModel PopulateFromModel(ContainerExportModel container, CameraIntegrator model, Microsoft.Extensions.Logging.ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            this.Id = model.Id;
            this.Name = model.Name;
            // Name and TimeZone come from the base type, so they are exported for every
            // integrator, third-party or not.
            this.TimeZone = model.TimeZone;

            if (model is ThirdPartyCameraIntegrator thirdpartIntegrator)
            {
                this.Address = thirdpartIntegrator.Address;
                this.EnableGpuAcceleration = thirdpartIntegrator.EnableGpuAcceleration;
                this.HTTPSProxy = thirdpartIntegrator.HTTPSProxy;
                this.IntegratorFlags = thirdpartIntegrator.IntegratorFlags;
                this.IntegratorType = thirdpartIntegrator.IntegratorType;
                this.Password = thirdpartIntegrator.Password;
                this.PlaybackSync = thirdpartIntegrator.PlaybackSync;
                this.Username = thirdpartIntegrator.Username;
            }

            // Deleted cameras never reach the YAML, so a camera link that points at one finds no
            // exported camera and ends up with a null Camera.
            foreach (var camera in model.Cameras.Where(e => !e.Deleted))
            {
                // Each child gets the same container, logger and provider; its Id is the value
                // camera-link export later matches against.
                this.Cameras.Add(new CameraExportModel().PopulateFromModel(container, camera, _log, serviceProvider));
            }

            return this;
        }

        public IImportableAssignmentResult<CameraIntegrator, CameraIntegratorExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, CameraIntegrator model)
        {
            var result = new ImportableAssignmentResult<CameraIntegrator, CameraIntegratorExportModel>(model);
            // Cameras is not applied here; this updates only the integrator row.
            model.Name = this.Name;
            model.TimeZone = this.TimeZone;

            // Connection settings reach the model only when it is a third-party integrator; for
            // any other subtype they are dropped.
            if (model is ThirdPartyCameraIntegrator thirdpartIntegrator)
            {
                thirdpartIntegrator.Address = this.Address;
                thirdpartIntegrator.EnableGpuAcceleration = this.EnableGpuAcceleration;
                thirdpartIntegrator.HTTPSProxy = this.HTTPSProxy;
                thirdpartIntegrator.IntegratorFlags = this.IntegratorFlags;
                thirdpartIntegrator.IntegratorType = this.IntegratorType;
                thirdpartIntegrator.Password = this.Password;
                thirdpartIntegrator.PlaybackSync = this.PlaybackSync;
                thirdpartIntegrator.Username = this.Username;
            }

            return result;
        }

        public ReplacementResult<CameraIntegrator> HasConflict(IQueryable<CameraIntegrator> models, CameraIntegrator model)
        {
            // Matches by partition and name and replaces the existing row, so model.PartitionId
            // must be set before this call for a match to be found.
            return InputReplacementHelpers.ByPartitionAndName(models, model.PartitionId, model.Name, ErrorActionTaken.Replace);
        }

        public void SetDefaults()
		{
			DefaultsModelManager.SetToDefaults(this);
		}
    }


}

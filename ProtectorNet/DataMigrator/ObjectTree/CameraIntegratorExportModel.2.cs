/*
 * Carries a camera integrator's connection, credential and playback settings together with its
 * cameras. Export copies the scalar settings and then builds one CameraExportModel per entity
 * camera, appending each to Cameras, the list that camera associations later search by Id. Import
 * writes back only the scalar settings: neither Id nor Cameras is applied to the entity here.
 * Conflicts are matched by partition and name and resolved by replacement.
 */
using System;
using System.Collections.Generic;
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
using ProtectorNet.Cameras.Abstract;
namespace ProtectorNet.DataMigrator.ObjectTree
{

    public class CameraIntegratorExportModel :
        IExportableObject<CameraIntegrator, CameraIntegratorExportModel>,
        IImportableObject<CameraIntegrator, CameraIntegratorExportModel>,
        ISupportDefaultValues
    {
        /// <summary>
        /// Starts as an empty list, so export can append directly. Calling PopulateFromModel twice
        /// on one instance appends every camera twice.
        /// </summary>
        [YamlMember("cams")]
        public List<CameraExportModel> Cameras { get; set; } = new List<CameraExportModel>();

        public CameraIntegratorExportModel() =>
            SetDefaults();

        [YamlMember("$i")]
        public int Id { get; set; }

        [YamlMember("nm")]
        public string Name { get; set; }

        /// <summary>
        /// Address and IntegratorType have no DefaultValue, unlike most settings in this class, so
        /// they keep whatever SetDefaults leaves until populated.
        /// </summary>
        [YamlMember("add1")]
        public string Address { get; set; }

        [DefaultValue(null)]
        [YamlMember("add2")]
        public string AddressAdditional { get; set; }

        [DefaultValue(false)]
        [YamlMember("gpu")]
        public bool EnableGpuAcceleration { get; set; }

        [DefaultValue(false)]
        [YamlMember("prxy")]
        public bool HTTPSProxy { get; set; }

        [DefaultValue(0)]
        [YamlMember("flags")]
        public int IntegratorFlags { get; set; }

        [YamlMember("type")]
        public CameraIntegratorType IntegratorType { get; set; }

        [DefaultValue(null)]
        [YamlMember("pass")]
        public string Password { get; set; }

        [DefaultValue(-10)]
        [YamlMember("sync")]
        public int PlaybackSync { get; set; }

        /// <summary>
        /// The key string is what the YAML holds. Renaming it would stop files written with the
        /// current key from binding to this property.
        /// </summary>
        [DefaultValue(VideoMatrix.MP4)]
        [YamlMember("maxtrix")]
        public VideoMatrix PreferedVideoMatrix { get; set; }

        [DefaultValue(null)]
        [YamlMember("tz")]
        public string TimeZone { get; set; }

        [DefaultValue(null)]
        [YamlMember("user")]
        public string Username { get; set; }
        public CameraIntegratorExportModel PopulateFromModel(
            ContainerExportModel container,
            CameraIntegrator model,
            ILogger<DataExportUtility> _log,
            IServiceProvider serviceProvider)
        {
            Id = model.Id;
            Name = model.Name;
            Address = model.Address;
            AddressAdditional = model.AddressAdditional;
            EnableGpuAcceleration = model.EnableGpuAcceleration;
            HTTPSProxy = model.HTTPSProxy;
            IntegratorFlags = model.IntegratorFlags;
            IntegratorType = model.IntegratorType;
            Password = model.Password;
            PlaybackSync = model.PlaybackSync;
            PreferedVideoMatrix = model.PreferedVideoMatrix;
            TimeZone = model.TimeZone;
            Username = model.Username;

            // These nested instances are the ones CameraAssociationExportModel finds by Id. An
            // integrator must therefore be exported before any association that references its
            // cameras.
            foreach (var cam in model.Cameras)
                this.Cameras.Add(
                    new CameraExportModel().PopulateFromModel(container, cam, _log, serviceProvider));

            return this;
        }

        public IImportableAssignmentResult<CameraIntegrator, CameraIntegratorExportModel> PopulateFromExportModel(
            Customer customer, IImportContainer container, CameraIntegrator model)
        {
            var result = new ImportableAssignmentResult<CameraIntegrator, CameraIntegratorExportModel>(model);

            // All settings, Password and Username included, are assigned unconditionally, so a
            // null from the file replaces the entity's value.
            model.Name = Name;
            model.Address = Address;
            model.AddressAdditional = AddressAdditional;
            model.EnableGpuAcceleration = EnableGpuAcceleration;
            model.HTTPSProxy = HTTPSProxy;
            model.IntegratorFlags = IntegratorFlags;
            model.IntegratorType = IntegratorType;
            model.Password = Password;
            model.PlaybackSync = PlaybackSync;
            model.PreferedVideoMatrix = PreferedVideoMatrix;
            model.TimeZone = TimeZone;
            model.Username = Username;

            return result;
        }

        /// <summary>
        /// Uses model.PartitionId, so the entity's partition must be set before conflicts are
        /// checked. Example: integrator NVR-1 in partition 2 replaces an existing NVR-1 in
        /// partition 2, but not one in partition 3.
        /// </summary>
        public ReplacementResult<CameraIntegrator> HasConflict(IQueryable<CameraIntegrator> models, CameraIntegrator model) =>
            InputReplacementHelpers.ByPartitionAndName(models, model.PartitionId, model.Name, ErrorActionTaken.Replace);        
    
        public void SetDefaults() =>
            DefaultsModelManager.SetToDefaults<CameraIntegratorExportModel>(this);
    }
}

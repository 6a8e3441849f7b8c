/*
 * Round-trips a camera's name, type, four address strings, four info strings, enable flag and
 * state between the database entity and its YAML form. Export copies every field, including the
 * database Id, which is written under "$i" and is the value camera associations match on. Import
 * copies the same fields back except Id, so the target entity keeps its own key. A conflict is a
 * camera with the same name under the same integrator, and it is replaced rather than skipped.
 */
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
using System;

namespace ProtectorNet.DataMigrator.ObjectTree
{

    public class CameraExportModel :
          IExportableObject<Camera, CameraExportModel>,
          IImportableObject<Camera, CameraExportModel>,
          ISupportDefaultValues
    {
        public CameraExportModel() =>
            SetDefaults();

        /// <summary>
        /// Id of the camera in the exporting system. Import here does not assign it to the entity;
        /// association import resolves it through the container's references instead.
        /// </summary>
        [YamlMember("$i")]
        public int Id { get; set; }

        [YamlMember("nm")]
        public string Name { get; set; }

        [DefaultValue(null)]
        [YamlMember("type")]
        public string CameraType { get; set; }

        [DefaultValue(null)]
        [YamlMember("add1")]
        public string CameraAddress1 { get; set; }

        [DefaultValue(null)]
        [YamlMember("add2")]
        public string CameraAddress2 { get; set; }

        [DefaultValue(null)]
        [YamlMember("add3")]
        public string CameraAddress3 { get; set; }

        [DefaultValue(null)]
        [YamlMember("add4")]
        public string CameraAddress4 { get; set; }

        [DefaultValue(null)]
        [YamlMember("info1")]
        public string CameraInfo1 { get; set; }

        [DefaultValue(null)]
        [YamlMember("info2")]
        public string CameraInfo2 { get; set; }

        [DefaultValue(null)]
        [YamlMember("info3")]
        public string CameraInfo3 { get; set; }

        [DefaultValue(null)]
        [YamlMember("info4")]
        public string CameraInfo4 { get; set; }

        /// <summary>
        /// Declared defaults here are true for Enable and Unknown for CameraState, while the string
        /// fields above are declared null.
        /// </summary>
        [DefaultValue(true)]
        [YamlMember("enable")]
        public bool Enable { get; set; }

        [DefaultValue(CameraStates.Unknown)]
        [YamlMember("state")]
        public CameraStates CameraState { get; set; }

        public CameraExportModel PopulateFromModel(ContainerExportModel container, Camera model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            Id = model.Id;
            Name = model.Name;
            CameraType = model.CameraType;
            CameraAddress1 = model.CameraAddress1;
            CameraAddress2 = model.CameraAddress2;
            CameraAddress3 = model.CameraAddress3;
            CameraAddress4 = model.CameraAddress4;
            CameraInfo1 = model.CameraInfo1;
            CameraInfo2 = model.CameraInfo2;
            CameraInfo3 = model.CameraInfo3;
            CameraInfo4 = model.CameraInfo4;
            Enable = model.Enable;
            CameraState = model.CameraState;
            return this;
        }

        /// <summary>
        /// Every field is assigned unconditionally, so a null string in the imported model
        /// overwrites whatever the entity held. The result wraps the model and records no error.
        /// </summary>
        public IImportableAssignmentResult<Camera, CameraExportModel> PopulateFromExportModel(
            Customer customer, 
            IImportContainer container,
            Camera model)
        {
            
            var result = new ImportableAssignmentResult<Camera, CameraExportModel>(model);

            model.Name = Name;
            model.CameraType = CameraType;
            model.CameraAddress1 = CameraAddress1;
            model.CameraAddress2 = CameraAddress2;
            model.CameraAddress3 = CameraAddress3;
            model.CameraAddress4 = CameraAddress4;
            model.CameraInfo1 = CameraInfo1;
            model.CameraInfo2 = CameraInfo2;
            model.CameraInfo3 = CameraInfo3;
            model.CameraInfo4 = CameraInfo4;
            model.Enable = Enable;
            model.CameraState = CameraState;

            return result;
        }

        /// <summary>
        /// Reads model.CameraIntegrator.Id, so the incoming entity's navigation property must be
        /// assigned, not only CameraIntegratorId. Example: an existing camera named Lobby under
        /// integrator 4 and an imported Lobby under integrator 4 conflict, and the existing one is
        /// replaced. A Lobby under integrator 7 does not match.
        /// </summary>
        public ReplacementResult<Camera> HasConflict(IQueryable<Camera> models, Camera model) =>
            InputReplacementHelpers.ByCustomFilter(models, ErrorActionTaken.Replace, c => c.CameraIntegratorId == model.CameraIntegrator.Id && c.Name == model.Name);

        /// <summary>
        /// Runs from the constructor, before export or deserialization fills any property, so
        /// whatever DefaultsModelManager sets becomes the starting state that later population
        /// overwrites.
        /// </summary>
        public void SetDefaults() =>
            DefaultsModelManager.SetToDefaults<CameraExportModel>(this);
    }
}

/*
 * Converts a camera to and from its exported form, which sits nested under its integrator in the
 * YAML. Id, name and the enable flag are mapped for every camera; type, address, info and state
 * are mapped only for third-party cameras, the one subtype the code handles, and stay at their
 * constructor defaults otherwise. The exported Id is the source installation's key, which camera
 * links later use to find the imported camera. On import, an existing camera with the same name
 * under the same integrator counts as a conflict and is replaced.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Lang;
using SharpYaml.Serialization;
using System.ComponentModel;
using System.Linq;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class CameraExportModel : IExportableObject<Camera, CameraExportModel>, ProtectorNet.DataMigrator.Importer.IImportableObject<Camera, CameraExportModel>, ISupportDefaultValues
    {
        public CameraExportModel()
        {
            this.SetDefaults();
        }

        /// <summary>
        /// Key from the exporting installation; PopulateFromExportModel never copies it back, so
        /// the imported row keeps its own key.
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

        [DefaultValue(null)]
        [YamlMember("type")]
        public string? CameraType
        {
            get;
            set;
        }

        [DefaultValue(null)]
        [YamlMember("add1")]
        public string? CameraAddress1
        {
            get;
            set;
        }

        [DefaultValue(null)]
        [YamlMember("add2")]
        public string? CameraAddress2
        {
            get;
            set;
        }

        [DefaultValue(null)]
        [YamlMember("add3")]
        public string? CameraAddress3
        {
            get;
            set;
        }

        [DefaultValue(null)]
        [YamlMember("add4")]
        public string? CameraAddress4
        {
            get;
            set;
        }

        [DefaultValue(null)]
        [YamlMember("info1")]
        public string? CameraInfo1
        {
            get;
            set;
        }

        [DefaultValue(null)]
        [YamlMember("info2")]
        public string? CameraInfo2
        {
            get;
            set;
        }

        [DefaultValue(null)]
        [YamlMember("info3")]
        public string? CameraInfo3
        {
            get;
            set;
        }

        [DefaultValue(null)]
        [YamlMember("info4")]
        public string? CameraInfo4
        {
            get;
            set;
        }

        [DefaultValue(true)]
        [YamlMember("enable")]
        public bool Enable
        {
            get;
            set;
        }

        /// <summary>
        /// Set only from third-party cameras, so any other camera exports with whatever value the
        /// constructor's defaults gave it.
        /// </summary>
        [DefaultValue(CameraStates.Online)]
        [YamlMember("state")]
        public CameraStates CameraState
        {
            get;
            set;
        }



        public CameraExportModel PopulateFromModel(ContainerExportModel container, Camera model, Microsoft.Extensions.Logging.ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            this.Id = model.Id;
            this.Name = model.Name;
            this.Enable = model.Enable;

            // Pattern match on the subtype: a plain Camera skips this block, leaving type,
            // addresses, info and state untouched.
            if (model is ThirdPartyCamera thirdpartCamera)
            {
                this.CameraType = thirdpartCamera.Model;
                this.CameraAddress1 = thirdpartCamera.SourceId;
                this.CameraAddress2 = thirdpartCamera.SourceAddr;
                this.CameraAddress4 = thirdpartCamera.ServerName;
                this.CameraInfo2 = thirdpartCamera.Data;
                this.CameraState = thirdpartCamera.CameraState;
            }

            return this;
        }

        public IImportableAssignmentResult<Camera, CameraExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, Camera model)
        {
            var result = new ImportableAssignmentResult<Camera, CameraExportModel>(model);
            // Id is not assigned, so the target keeps its own key while the shared fields are
            // overwritten.
            model.Name = this.Name;
			model.Enable = this.Enable;
			

            // For a model that is not a third-party camera, the address, info and state values in
            // the YAML are dropped.
            if (model is ThirdPartyCamera thirdpartCamera)
            {
                thirdpartCamera.Model = this.CameraType;
                thirdpartCamera.SourceId = this.CameraAddress1;
                thirdpartCamera.SourceAddr = this.CameraAddress2;
                thirdpartCamera.SerialNumber = this.CameraAddress4;
                thirdpartCamera.Data = this.CameraInfo2;
                thirdpartCamera.CameraState = this.CameraState;
            }
            
            return result;
        }

        public ReplacementResult<Camera> HasConflict(IQueryable<Camera> models, Camera model)
        {
            // A clash needs both the same integrator and the same name; model.CameraIntegrator
            // must already be set because its Id is read here, and a matching row is replaced
            // rather than skipped.
            return InputReplacementHelpers.ByCustomFilter<Camera>(models, ErrorActionTaken.Replace, c => c.CameraIntegratorId == model.CameraIntegrator.Id && c.Name == model.Name);
        }


        public void SetDefaults()
		{
			DefaultsModelManager.SetToDefaults(this);
		}
    }
}

/*
 * Maps an ODM reader between Db.Reader and a YAML form. The shared reader fields go through
 * ReaderExportModelBase's helpers. This class adds the reader's five special action slots,
 * numbered 0 to 4. Export copies each SpecialActionCodeN into ReaderActionN, and import writes all
 * five back without checking the entity's type. Conflict lookup goes through
 * ByCustomFilterIgnoreDeleted, rather than the ByCustomFilter used by the ODM input and output
 * models. It matches a reader on the same parent panel and index.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using Microsoft.Extensions.Logging;
using SharpYaml.Serialization;
using System;
using System.ComponentModel;
using System.Linq;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class ODMReaderExportModel : ReaderExportModelBase, 
        IExportableObject<Db.Reader, ODMReaderExportModel>,
        IImportableObject<Db.Reader, ODMReaderExportModel>,
        ISupportDefaultValues
    {
        public ODMReaderExportModel()
        {
            // Applying defaults first means every slot the YAML omits is Do_nothing.
            SetDefaults();
        }

        /// <summary>
        /// The slots pair one to one with Db.Reader's SpecialActionCode0 through
        /// SpecialActionCode4. Each defaults to Do_nothing and is written under the key rAction
        /// followed by its number.
        /// </summary>
        [DefaultValue(ReaderSpecialActionCode.Do_nothing)]
        [YamlMember("rAction0")]
        public ReaderSpecialActionCode ReaderAction0 { get; set; }

        [DefaultValue(ReaderSpecialActionCode.Do_nothing)]
        [YamlMember("rAction1")]
        public ReaderSpecialActionCode ReaderAction1 { get; set; }

        [DefaultValue(ReaderSpecialActionCode.Do_nothing)]
        [YamlMember("rAction2")]
        public ReaderSpecialActionCode ReaderAction2 { get; set; }
        
        [DefaultValue(ReaderSpecialActionCode.Do_nothing)]
        [YamlMember("rAction3")]
        public ReaderSpecialActionCode ReaderAction3 { get; set; }

        [DefaultValue(ReaderSpecialActionCode.Do_nothing)]
        [YamlMember("rAction4")]
        public ReaderSpecialActionCode ReaderAction4 { get; set; }

        public ODMReaderExportModel PopulateFromModel(ContainerExportModel container, Db.Reader model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            HandleCommonProperties(container, model);

            // The slot numbers must stay paired with the same entity fields here and in the import
            // method, or actions would move between slots.
            ReaderAction0 = model.SpecialActionCode0;
            ReaderAction1 = model.SpecialActionCode1;
            ReaderAction2 = model.SpecialActionCode2;
            ReaderAction3 = model.SpecialActionCode3;
            ReaderAction4 = model.SpecialActionCode4;

            return this;
        }

        public IImportableAssignmentResult<Db.Reader, ODMReaderExportModel> PopulateFromExportModel(
            Customer customer, 
            IImportContainer container, 
            Db.Reader model)
        {
            var importResult = new ImportableAssignmentResult<Db.Reader, ODMReaderExportModel>(model);

            // The common fields are written first, then all five slots overwrite whatever actions
            // the entity held before.
            HandleCommonImportProperties(customer.Id, container, model);

            model.SpecialActionCode0 = ReaderAction0;
            model.SpecialActionCode1 = ReaderAction1;
            model.SpecialActionCode2 = ReaderAction2;
            model.SpecialActionCode3 = ReaderAction3;
            model.SpecialActionCode4 = ReaderAction4;

            return importResult;
        }

        public ReplacementResult<Db.Reader> HasConflict(IQueryable<Db.Reader> models, Db.Reader model)
        {
            // Readers are identified by parent panel and index on panel. This needs
            // model.ParentPanel to be set.
            return InputReplacementHelpers.ByCustomFilterIgnoreDeleted(models, ErrorActionTaken.Replace, a => 
                a.ParentPanelId == model.ParentPanel.Id && 
                a.IndexOnPanel == model.IndexOnPanel);
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}

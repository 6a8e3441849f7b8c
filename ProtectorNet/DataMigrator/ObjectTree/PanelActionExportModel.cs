/*
 * Maps one panel action between the PanelAction database entity and a YAML form with short keys,
 * in both directions. The constructor calls SetDefaults before any property is set, and the
 * DefaultValue attributes declare the expected defaults: no condition, null targets and
 * parameters, and a finish report on by default while the start report and action-only flags are
 * off. PopulateFromModel copies every field out of the entity, Id included.
 * PopulateFromExportModel writes them back onto a given entity, leaving its Id alone. HasConflict
 * reports no match for any input, so an imported action never replaces an existing one.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using SharpYaml.Serialization;
using System;


namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Defines exportable/importable panel action
    /// </summary>
    public class PanelActionExportModel : IExportableObject<PanelAction, PanelActionExportModel>, IImportableObject<PanelAction, PanelActionExportModel>,
        ISupportDefaultValues
    {
        /// <summary>
        /// Every new instance, whether built for export or by the deserializer, goes through
        /// SetDefaults first.
        /// </summary>
        public PanelActionExportModel()
        {
            SetDefaults();
        }

        /// <summary>
        /// Gets or sets identifier
        /// </summary>
        [YamlMember("$i")]  
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets action type
        /// </summary>
        [YamlMember("type")]
        public PanelActionCode ActionType { get; set; }

        /// <summary>
        /// Gets or sets condition
        /// </summary>
        [YamlMember("cond")]
        [System.ComponentModel.DefaultValue(PanelActionCondition.No_Condition)]
        public PanelActionCondition Condition { get; set; }

        /// <summary>
        /// Gets or sets target
        /// </summary>
        [YamlMember("target")]
        [System.ComponentModel.DefaultValue(null)]  
        public int? Target { get; set; }

        /// <summary>
        /// Gets or sets param 1
        /// </summary>
        [YamlMember("p1")]
        [System.ComponentModel.DefaultValue(null)]  
        public int? Param1 { get; set; }

        /// <summary>
        /// Gets or sets param 2
        /// </summary>
        [YamlMember("p2")]
        [System.ComponentModel.DefaultValue(null)]  
        public int? Param2 { get; set; }

        /// <summary>
        /// Gets or sets condition target
        /// </summary>
        [YamlMember("condTarget")]
        [System.ComponentModel.DefaultValue(null)]  
        public int? ConditionTarget { get; set; }

        /// <summary>
        /// Action index in other panel
        /// </summary>
        [YamlMember("actionIndex")]
        [System.ComponentModel.DefaultValue(null)]  
        public int? LinkedActionIndex { get; set; }

        /// <summary>
        /// Action start report
        /// </summary>
        [YamlMember("repStart")]
        [System.ComponentModel.DefaultValue(false)]  
        public bool ActionStartReport { get; set; }

        /// <summary>
        /// Action end report
        /// </summary>
        [YamlMember("repEnd")]
        [System.ComponentModel.DefaultValue(true)]  
        public bool ActionFinishReport { get; set; }

        /// <summary>
        /// Generate event for action
        /// </summary>
        [YamlMember("actOnly")]
        [System.ComponentModel.DefaultValue(false)]  
        public bool ActionOnly { get; set; }

        /// <summary>
        /// Export direction: only the entity is read, and the method returns this so it can be
        /// chained straight after construction.
        /// </summary>
        public PanelActionExportModel PopulateFromModel(ContainerExportModel container, PanelAction model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            // The source key is kept under "$i", though the import direction never writes it back
            // onto the entity.
            Id = model.Id;
            ActionType = model.ActionType;
            Condition = model.Condition;
            // Target, parameters, condition target and linked index are copied as raw integers,
            // with no translation of the numbers they hold.
            Target = model.Target;
            Param1 = model.Param1;
            Param2 = model.Param2;
            ConditionTarget = model.ConditionTarget;
            LinkedActionIndex = model.LinkedActionIndex;
            ActionStartReport = model.ActionStartReport;
            ActionFinishReport = model.ActionFinishReport;
            ActionOnly = model.ActionOnly;

            return this;
        }

        /// <summary>
        /// Import direction: changes the passed entity in place rather than creating one.
        /// </summary>
        public IImportableAssignmentResult<PanelAction, PanelActionExportModel> PopulateFromExportModel(Customer customer
            , IImportContainer container, PanelAction model)
        {
            // The result wraps the same entity instance, so the assignments below are visible
            // through it.
            var importResult = new ImportableAssignmentResult<PanelAction, PanelActionExportModel>(model);

            model.ActionType = ActionType;
            model.Condition = Condition;
            model.Target = Target;
            model.Param1 = Param1;
            model.Param2 = Param2;
            model.ConditionTarget = ConditionTarget;
            // LinkedActionIndex is written back unchanged; a null in the YAML clears any index the
            // entity already had.
            model.LinkedActionIndex = LinkedActionIndex;
            model.ActionStartReport = ActionStartReport;
            model.ActionFinishReport = ActionFinishReport;
            model.ActionOnly = ActionOnly;

            return importResult;
        }

        /// <summary>
        /// Always returns None, and the models query is never used, so every imported action is
        /// kept as its own entity.
        /// </summary>
        public ReplacementResult<PanelAction> HasConflict(System.Linq.IQueryable<PanelAction> models, PanelAction model)
        {
            return ReplacementResult<PanelAction>.None();
        }

        public void SetDefaults()
        {
            // The defaults logic lives in the shared manager, so this class only hands itself
            // over.
            DefaultsModelManager.SetToDefaults(this);
        }

    }
}

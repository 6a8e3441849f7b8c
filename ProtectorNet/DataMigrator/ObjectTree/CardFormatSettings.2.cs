/*
 * Holds the nine card-format choices, from 26 to 75 bits, shared by hardware panels and sites. It
 * implements export and import for both entity types with identical field-by-field copies, and
 * overload resolution on the model parameter picks the panel or site version. HasConflict returns
 * None for both, so these settings never cause a conflict on their own; they are copied onto
 * whatever panel or site the import is writing. Each format property declares its own default.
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
using ProtectorNet.Controllers.Gen1.Abstract;
namespace ProtectorNet.DataMigrator.ObjectTree
{

    public class CardFormatSettings :
        IExportableObject<HardwarePanel, CardFormatSettings>,
        IExportableObject<Site, CardFormatSettings>,
        IImportableObject<HardwarePanel, CardFormatSettings>,
        IImportableObject<Site, CardFormatSettings>,
        ISupportDefaultValues
    {
        public CardFormatSettings() =>
            SetDefaults();

        /// <summary>
        /// YAML keys are the bit lengths as strings, for example "26" for this property.
        /// </summary>
        [DefaultValue(CardFormat26Bit.Format_SiteCodeFfff26S)]
        [YamlMember("26")]
        public CardFormat26Bit CardFormat26Bit { get; set; }

        [DefaultValue(CardFormat32Bit.Format_SiteCodeUnit12U)]
        [YamlMember("32")]
        public CardFormat32Bit CardFormat32Bit { get; set; }

        [DefaultValue(CardFormat33Bit.Format_NoParity_FixedFacility_16bit33S)]
        [YamlMember("33")]
        public CardFormat33Bit CardFormat33Bit { get; set; }

        [DefaultValue(CardFormat34Bit.Format_NoParity_FixedFacility_16bit34S)]
        [YamlMember("34")]
        public CardFormat34Bit CardFormat34Bit { get; set; }

        [DefaultValue(CardFormat35Bit.Format_Datalock35s)]
        [YamlMember("35")]
        public CardFormat35Bit CardFormat35Bit { get; set; }

        [DefaultValue(CardFormat36Bit.Format_EvenOdd_SiteCodeFfff36S_Facility_Card16u)]
        [YamlMember("36")]
        public CardFormat36Bit CardFormat36Bit { get; set; }

        [DefaultValue(CardFormat37Bit.Format_SiteCodeUnit35S)]
        [YamlMember("37")]
        public CardFormat37Bit CardFormat37Bit { get; set; }

        /// <summary>
        /// The 39-bit and 75-bit properties have no YamlMember, so they are serialized under the
        /// serializer's default name for the property rather than a numeric key.
        /// </summary>
        [DefaultValue(CardFormat39Bit.Form_Unit12U)]
        public CardFormat39Bit CardFormat39Bit { get; set; }

        [DefaultValue(CardFormat75Bit.Format_SiteCodeUnit35S)]
        public CardFormat75Bit CardFormat75Bit { get; set; }

        /// <summary>
        /// Export from a panel. The Site overload below performs the same copy, so adding a format
        /// means touching all four populate methods.
        /// </summary>
        public CardFormatSettings PopulateFromModel(
            ContainerExportModel container,
            HardwarePanel model,
            ILogger<DataExportUtility> _log,
            IServiceProvider serviceProvider)
        {
            this.CardFormat26Bit = model.CardFormat26Bit;
            this.CardFormat32Bit = model.CardFormat32Bit;
            this.CardFormat33Bit = model.CardFormat33Bit;
            this.CardFormat34Bit = model.CardFormat34Bit;
            this.CardFormat35Bit = model.CardFormat35Bit;
            this.CardFormat36Bit = model.CardFormat36Bit;
            this.CardFormat37Bit = model.CardFormat37Bit;
            this.CardFormat39Bit = model.CardFormat39Bit;
            this.CardFormat75Bit = model.CardFormat75Bit;
            return this;
        }

        public CardFormatSettings PopulateFromModel(
            ContainerExportModel container,
            Site model,
            ILogger<DataExportUtility> _log,
            IServiceProvider serviceProvider)
        {
            this.CardFormat26Bit = model.CardFormat26Bit;
            this.CardFormat32Bit = model.CardFormat32Bit;
            this.CardFormat33Bit = model.CardFormat33Bit;
            this.CardFormat34Bit = model.CardFormat34Bit;
            this.CardFormat35Bit = model.CardFormat35Bit;
            this.CardFormat36Bit = model.CardFormat36Bit;
            this.CardFormat37Bit = model.CardFormat37Bit;
            this.CardFormat39Bit = model.CardFormat39Bit;
            this.CardFormat75Bit = model.CardFormat75Bit;
            return this;
        }

        /// <summary>
        /// Import onto a panel. Every format is assigned, so a format absent from the file lands
        /// with whatever value the constructor's SetDefaults left.
        /// </summary>
        public IImportableAssignmentResult<HardwarePanel, CardFormatSettings> PopulateFromExportModel(
            Customer customer, IImportContainer container, HardwarePanel model)
        {
            var result = new ImportableAssignmentResult<HardwarePanel, CardFormatSettings>(model);

            model.CardFormat26Bit = this.CardFormat26Bit;
            model.CardFormat32Bit = this.CardFormat32Bit;
            model.CardFormat33Bit = this.CardFormat33Bit;
            model.CardFormat34Bit = this.CardFormat34Bit;
            model.CardFormat35Bit = this.CardFormat35Bit;
            model.CardFormat36Bit = this.CardFormat36Bit;
            model.CardFormat37Bit = this.CardFormat37Bit;
            model.CardFormat39Bit = this.CardFormat39Bit;
            model.CardFormat75Bit = this.CardFormat75Bit;

            return result;
        }

        /// <summary>
        /// No lookup is made: the models query is ignored and None is returned.
        /// </summary>
        public ReplacementResult<HardwarePanel> HasConflict(IQueryable<HardwarePanel> models, HardwarePanel model) =>
            ReplacementResult<HardwarePanel>.None();

        /// <summary>
        /// Same assignments as the panel import. The result wraps the site and records no error.
        /// </summary>
        public IImportableAssignmentResult<Site, CardFormatSettings> PopulateFromExportModel(
            Customer customer, IImportContainer container, Site model)
        {
            var result = new ImportableAssignmentResult<Site, CardFormatSettings>(model);

            model.CardFormat26Bit = this.CardFormat26Bit;
            model.CardFormat32Bit = this.CardFormat32Bit;
            model.CardFormat33Bit = this.CardFormat33Bit;
            model.CardFormat34Bit = this.CardFormat34Bit;
            model.CardFormat35Bit = this.CardFormat35Bit;
            model.CardFormat36Bit = this.CardFormat36Bit;
            model.CardFormat37Bit = this.CardFormat37Bit;
            model.CardFormat39Bit = this.CardFormat39Bit;
            model.CardFormat75Bit = this.CardFormat75Bit;

            return result;
        }

        /// <summary>
        /// As for panels, the query is ignored and no conflict is reported.
        /// </summary>
        public ReplacementResult<Site> HasConflict(IQueryable<Site> models, Site model) =>
            ReplacementResult<Site>.None();
        public void SetDefaults() =>
            DefaultsModelManager.SetToDefaults<CardFormatSettings>(this);
    }
}

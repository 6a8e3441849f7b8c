/*
 * Holds one setting per card bit length, each an enum with an Off member, and copies them between
 * the export tree and either a hardware panel or a site, which share the same ten card-format
 * properties. The class implements the export and import interfaces once per owner type, and
 * overload resolution on the model argument picks the matching pair. Both HasConflict versions
 * return None, so these settings never clash on their own. They are written into whatever panel or
 * site the caller has already matched or created.
 */
using System.ComponentModel;
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Lang;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree
{

    /// <summary>
    /// Implements each generic interface twice with different model types; a caller that holds the
    /// Site interface sees only the Site overloads, and likewise for HardwarePanel.
    /// </summary>
    public class CardFormatSettings : IExportableObject<HardwarePanel, CardFormatSettings>, IExportableObject<Site, CardFormatSettings>, ProtectorNet.DataMigrator.Importer.IImportableObject<HardwarePanel, CardFormatSettings>, ProtectorNet.DataMigrator.Importer.IImportableObject<Site, CardFormatSettings>, ISupportDefaultValues
    {
        public CardFormatSettings()
        {
            this.SetDefaults();
        }

        /// <summary>
        /// Every format starts at Off. Because import assigns all ten unconditionally, a format
        /// missing from the YAML is written to the panel or site as this starting value rather than
        /// left as it was.
        /// </summary>
        [DefaultValue(CardFormat26Bit.HIDStandard)]
        [YamlMember("26")]
        public CardFormat26Bit CardFormat26Bit
        {
            get;
            set;
        }

        [DefaultValue(CardFormat32Bit.Kantech)]
        [YamlMember("32")]
        public CardFormat32Bit CardFormat32Bit
        {
            get;
            set;
        }

        [DefaultValue(CardFormat33Bit.DSX)]
        [YamlMember("33")]
        public CardFormat33Bit CardFormat33Bit
        {
            get;
            set;
        }

        [DefaultValue(CardFormat34Bit.HID)]
        [YamlMember("34")]
        public CardFormat34Bit CardFormat34Bit
        {
            get;
            set;
        }

        [DefaultValue(CardFormat35Bit.XceedID)]
        [YamlMember("35")]
        public CardFormat35Bit CardFormat35Bit
        {
            get;
            set;
        }

        [DefaultValue(CardFormat36Bit.KeyscanIndala)]
        [YamlMember("36")]
        public CardFormat36Bit CardFormat36Bit
        {
            get;
            set;
        }

        [DefaultValue(CardFormat37Bit.XceedID)]
        [YamlMember("37")]
        public CardFormat37Bit CardFormat37Bit
        {
            get;
            set;
        }

        /// <summary>
        /// With no YamlMember attribute, this property's key comes from the serializer's default
        /// naming for the property instead of a short alias.
        /// </summary>
        [DefaultValue(CardFormat39Bit.KantechXSF)]
        public CardFormat39Bit CardFormat39Bit
        {
            get;
            set;
        }

        [DefaultValue(CardFormat56Bit.HID)]
        public CardFormat56Bit CardFormat56Bit
        {
            get;
            set;
        }

        [DefaultValue(CardFormat75Bit.CAC)]
        public CardFormat75Bit CardFormat75Bit
        {
            get;
            set;
        }



        /// <summary>
        /// The panel and site versions copy the same ten values; the order of the assignments
        /// differs, but each property is independent, so the order has no effect.
        /// </summary>
        public CardFormatSettings PopulateFromModel(ContainerExportModel container, HardwarePanel model, Microsoft.Extensions.Logging.ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            this.CardFormat26Bit = model.CardFormat26Bit;
            this.CardFormat32Bit = model.CardFormat32Bit;
            this.CardFormat33Bit = model.CardFormat33Bit;
            this.CardFormat34Bit = model.CardFormat34Bit;
            this.CardFormat35Bit = model.CardFormat35Bit;
            this.CardFormat36Bit = model.CardFormat36Bit;
            this.CardFormat37Bit = model.CardFormat37Bit;
            this.CardFormat39Bit = model.CardFormat39Bit;
            this.CardFormat56Bit = model.CardFormat56Bit;
            this.CardFormat75Bit = model.CardFormat75Bit;
            return this;
        }
        /// <summary>
        /// Site overload, chosen when the model argument is statically a Site.
        /// </summary>
        public CardFormatSettings PopulateFromModel(ContainerExportModel container, Site model, Microsoft.Extensions.Logging.ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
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
            this.CardFormat56Bit = model.CardFormat56Bit;
            return this;
        }

        /// <summary>
        /// Overwrites all ten formats on the panel. No errors are ever added, so the result only
        /// carries the model.
        /// </summary>
        public IImportableAssignmentResult<HardwarePanel, CardFormatSettings> PopulateFromExportModel(Customer customer, IImportContainer container, HardwarePanel model)
        {
            var result = new ImportableAssignmentResult<HardwarePanel, CardFormatSettings>(model);
            model.CardFormat26Bit = this.CardFormat26Bit;
            model.CardFormat32Bit = this.CardFormat32Bit;
            model.CardFormat33Bit = this.CardFormat33Bit;
            model.CardFormat34Bit = this.CardFormat34Bit;
            model.CardFormat35Bit = this.CardFormat35Bit;
            model.CardFormat36Bit = this.CardFormat36Bit;
            model.CardFormat37Bit = this.CardFormat37Bit;
            model.CardFormat56Bit = this.CardFormat56Bit;
            model.CardFormat39Bit = this.CardFormat39Bit;
            model.CardFormat75Bit = this.CardFormat75Bit;
            return result;
        }
        /// <summary>
        /// None means no existing panel is treated as a duplicate because of these settings.
        /// </summary>
        public ReplacementResult<HardwarePanel> HasConflict(IQueryable<HardwarePanel> models, HardwarePanel model) => ReplacementResult<HardwarePanel>.None();
        /// <summary>
        /// Same copy as the panel import, with the Site as the target.
        /// </summary>
        public IImportableAssignmentResult<Site, CardFormatSettings> PopulateFromExportModel(Customer customer, IImportContainer container, Site model)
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
            model.CardFormat56Bit = this.CardFormat56Bit;
            return result;
        }
        /// <summary>
        /// Sites never conflict through these settings either.
        /// </summary>
        public ReplacementResult<Site> HasConflict(IQueryable<Site> models, Site model) => ReplacementResult<Site>.None();


        /// <summary>
        /// Called from the constructor, so every format holds its starting value before
        /// deserialization or population writes to it.
        /// </summary>
        public void SetDefaults()
		{
			DefaultsModelManager.SetToDefaults(this);
		}
	}
}

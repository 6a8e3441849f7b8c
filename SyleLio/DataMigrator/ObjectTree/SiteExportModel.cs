/*
 * Maps a Site entity to and from its YAML form. It carries the name, description, time zone and
 * priority, plus nested card format, APB and area records. Export copies the scalar fields, builds
 * CardFormatSettings and APBSettings from the same Site, and appends one AreaExportModel per area.
 * Import writes the scalars back and lets the APB and card format sections, when present, write
 * onto the Site. HasConflict matches sites on partition and name.
 */
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using SharpYaml.Serialization;
using ProtectorNet.CommonActors;
using System.ComponentModel;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Represents a part of a tree that is used to export/import site models
    /// </summary>
    public class SiteExportModel : IExportableObject<Site, SiteExportModel>, IImportableObject<Site, SiteExportModel>, ISupportDefaultValues
    {
        public SiteExportModel()
        {
            SetDefaults();
        }

        /// <summary>
        /// Numeric identifier of the model
        /// </summary>
        [YamlMember("$i")]
        public int Id { get; set; }

        /// <summary>
        /// Name of the site
        /// </summary>
        [YamlMember("nm")]
        public string Name { get; set; }

        /// <summary>
        /// Human readable description
        /// </summary>
        [YamlMember("desc")]
        [DefaultValue(null)]
        public string? Description { get; set; }

        [YamlMember("tz")]
        public string? TimeZone { get; set; }

        /// <summary>
        /// Refer to SyleLio.Db.Site.Priority
        /// </summary>
        [YamlMember("priority")]
        [DefaultValue(0)]
        public int Priority { get; set; }

        /// <summary>
        /// Refer to SyleLio.Db.Site.CardFormats
        /// </summary>
        [YamlMember("card")]
        public CardFormatSettings? CardFormats { get; set; }

        /// <summary>
        /// Collection of areas
        /// </summary>
        [YamlMember("areas")]
        public List<AreaExportModel> Areas { get; set; } = new List<AreaExportModel>();

        /// <summary>
        /// APB settings
        /// </summary>
        [YamlMember("apb")]
        public APBSettings? APB { get; set; }


        public SiteExportModel PopulateFromModel(ContainerExportModel container, Site model,
            ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            Id = model.Id;
            Name = model.Name;
            Description = model.Description;
            TimeZone = model.TimeZone;
            Priority = model.Priority;
            // Both settings objects read from the Site itself rather than from a child entity,
            // which is why the Site is passed to each.
            CardFormats = new CardFormatSettings().PopulateFromModel(container, model, _log, serviceProvider);
            APB = new APBSettings().PopulateFromModel(container, model, _log, serviceProvider);

            // Areas is appended to, not replaced, so calling PopulateFromModel twice on one
            // instance would list each area twice.
            foreach (var area in model.Areas)
                Areas.Add(new AreaExportModel().PopulateFromModel(container, area, _log, serviceProvider));

            return this;
        }

        public IImportableAssignmentResult<Site, SiteExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, Site model)
        {
            var result = new ImportableAssignmentResult<Site, SiteExportModel>(model);

            model.Name = Name;
            model.Description = Description;
            model.Priority = Priority;
            model.TimeZone = TimeZone;

            // Absent sections leave the Site's current APB and card format values as they are.
            if (APB != null)
                APB.PopulateFromExportModel(customer, container, model);

            if (CardFormats != null)
                CardFormats.PopulateFromExportModel(customer, container, model);

            return result;
        }

        public ReplacementResult<Site> HasConflict(IQueryable<Site> models, Site model)
        {
            // Sites conflict when they share a partition and a name, for example "Main" in
            // partition 3, and the match is replaced. model.Partition must be set before this
            // call.
            var result = InputReplacementHelpers.ByPartitionAndNameIgnoreDeleted(
                models,
                model.Partition.Id,
                model.Name,
                ErrorActionTaken.Replace);

            // Set on whatever result the helper returns, whether or not a conflicting site was
            // found.
            result.ShouldRerunAssignment = true;

            return result;
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}

/*
 * Maps one IO panel relay (output) between its database configuration and its YAML export form.
 * PopulateFromModel copies fields off an IORelayConfiguration and links the output to time zone
 * and holiday group export models that the container's partitions already hold, so those must be
 * exported first. PopulateFromExportModel writes the values back onto a PanelRelayConfiguration.
 * It translates the exported time zone and holiday group ids into imported ones through the
 * container's references. HasConflict matches an existing relay by its parent panel and its
 * position on that panel.
 */
using System;
using System.Linq;
using SharpYaml.Serialization;
using System.ComponentModel;
using ProtectorNet.CommonActors;

using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class IOOutputExportModel : OutputExportModelBase, IExportableObject<IORelayConfiguration, IOOutputExportModel>, IImportableObject<PanelRelayConfiguration, IOOutputExportModel>, ISupportDefaultValues
    {
        public IOOutputExportModel()
        {
            SetDefaults();
        }

        /// <summary>
        /// Backing store for Usage. The setter narrows the value to byte, so only enum values from
        /// 0 to 255 survive a round trip unchanged.
        /// </summary>
        int relayUsage;

        [DefaultValue((int)0)]
        [YamlMember("target")]
        public int? Target { get; set; }

        [DefaultValue((string)null)]
        [YamlMember("reset")]
        public bool? ResetValue { get; set; }


        [DefaultValue((string)null)]
        [YamlMember("protect")]
        public bool? Protected { get; set; }

        [YamlMember("tz")]
        public OutputTimeZoneExportModel TimeZone { get; set; }

        [YamlMember("hg")]
        public HolidayIOGroupExportModel HolidayGroup { get; set; }

        [DefaultValue((IORelayUsage)IORelayUsage.Disable)]
        [YamlMember("use")]
        public IORelayUsage Usage
        {
            get
            {
                return (IORelayUsage)relayUsage;
            }
            set
            {
                relayUsage = (byte)value;
            }
        }


        /// <summary>
        /// Inherited properties are handled before the relay-specific ones.
        /// </summary>
        public IOOutputExportModel PopulateFromModel(ContainerExportModel container, IORelayConfiguration model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            //Write inherited props here
            HandleCommonProperties(container, model);

            //Write cutom props here
            Target = model.Target;
            ResetValue = model.ResetValue;
            Protected = model.Protected;
            Usage = model.RelayUsage;

            // Searches the output time zones of every partition for the first whose Id equals
            // model.TimeZoneId. If none matches, TimeZone becomes null.
            TimeZone = container.Partitions.SelectMany(p => p.OutputTimeZones, (p, o) => new { p, o }).Where(a => a.o.Id == model.TimeZoneId).Select(a => a.o).FirstOrDefault();
            // Runs the same lookup over every partition's IO groups, matching on HolidayGroupId.
            HolidayGroup = container.Partitions.SelectMany(p => p.IOGroups, (p, io) => new { p, io }).Where(a => a.io.Id == model.HolidayGroupId).Select(a => a.io).FirstOrDefault();

            return this;
        }

        public IImportableAssignmentResult<PanelRelayConfiguration, IOOutputExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, PanelRelayConfiguration model)
        {

            ImportableAssignmentResult<PanelRelayConfiguration, IOOutputExportModel> results = new ImportableAssignmentResult<PanelRelayConfiguration, IOOutputExportModel>(model);

            // Common properties are applied even when the model is not an IORelayConfiguration.
            // Only the relay fields below depend on that type.
            HandleCommonImportProperties(customer.Id, container,model);


            if (model is IORelayConfiguration md)
            {
                md.Target = Target;
                md.ResetValue = ResetValue;
                md.Protected = Protected;
                md.RelayUsage = Usage;


                // The exported Id is the original database id, and FindReferenceByOriginalId maps
                // it to the entity created or matched during this import. When no mapping exists,
                // TimeZoneId keeps the value it already had and no error is recorded; the holiday
                // group below behaves the same way.
                if(TimeZone != null)
                {
                    var tz = container.References.FindReferenceByOriginalId<OutputTimeZone>(TimeZone.Id);
                    if(tz != null)
                    {
                        md.TimeZoneId = tz.Id;
                    }
                }

                if(HolidayGroup != null)
                {
                    var hg = container.References.FindReferenceByOriginalId<HolidayIOGroup>(HolidayGroup.Id);
                    if(hg != null)
                    {
                        md.HolidayGroupId = hg.Id;
                    }
                }
            }

            // This method never adds errors to results.
            return results;
        }

        public ReplacementResult<PanelRelayConfiguration> HasConflict(IQueryable<PanelRelayConfiguration> models, PanelRelayConfiguration model)
        {
            // An existing relay conflicts when it sits on the same parent panel at the same
            // IndexOnPanel, and the action taken is replacement. This reads model.ParentPanel.Id,
            // so the parent panel must already be set on the incoming model.
            var replacement = InputReplacementHelpers.ByCustomFilter<PanelRelayConfiguration>(models, ErrorActionTaken.Replace, a => a.ParentPanelId == model.ParentPanel.Id && a.IndexOnPanel == model.IndexOnPanel);
            // Set on every result returned here, whether or not a conflict was found.
            replacement.ShouldRerunAssignment = true;
            return replacement; 
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}

/*
 * Maps a monitored door to YAML along with a link to the input it watches, and restores that link
 * on import. Export finds the door's parent panel among the panels already exported in the
 * container. It then takes the matching input from that panel's input list, so panels must be
 * exported before doors. Import sets the door's InputId from the reference map or records a
 * missing reference. Conflicts are decided by door name within the same parent panel.
 */
using System;
using System.Linq;
using SharpYaml.Serialization;
using ProtectorNet.CommonActors;

using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.DataMigrator.Exporter;

using Microsoft.EntityFrameworkCore;
using ProtectorNet.Lang;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class MonitoredDoorExportModel : DoorExportModelBase, IExportableObject<MonitoredDoor, MonitoredDoorExportModel>, IImportableObject<DoorBase, MonitoredDoorExportModel>, ISupportDefaultValues
    {
        public MonitoredDoorExportModel()
        {
            SetDefaults();
        }
        
        
        /// <summary>
        /// Holds the input export model taken from the parent panel's Inputs list, and stays null
        /// when no matching input is found.
        /// </summary>
        [YamlMember("in")]
        public InputExportModelBase Input { get; set; }

        public MonitoredDoorExportModel PopulateFromModel(ContainerExportModel container, MonitoredDoor model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            HandleCommonProperties(container, model, _log, serviceProvider);
            // Flattens the panels of every partition and takes the first whose Id equals
            // model.ParentPanelId.
            var par = container.Partitions.SelectMany(pa => pa.Panels, (pa, p) => new { pa, p }).Where(a => a.p.Id == model.ParentPanelId).Select(a => a.p).FirstOrDefault();
            // Only PRSIO and IO panels carry inputs here. For any other panel type, or when no
            // panel is found, Input is not set.
            switch (par)
            {
                case PRSIOPanelExportModel prsPanel:
                    Input = prsPanel.Inputs.Where(e => e.Id == model.InputId).FirstOrDefault();
                    break;
                case IOPanelExportModel ioPanel:
                    // IO panels export only enabled inputs, so a door on a disabled input ends up
                    // with no Input.
                    Input = ioPanel.Inputs.Where(e => e.Id == model.InputId).FirstOrDefault();
                    break;
            }

            return this;
        }

        public IImportableAssignmentResult<DoorBase, MonitoredDoorExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, DoorBase model)
        {
            ImportableAssignmentResult<DoorBase, MonitoredDoorExportModel> results = new ImportableAssignmentResult<DoorBase, MonitoredDoorExportModel>(model);

            this.HandleCommonImportProperties(customer, container, model, results);

            // A door exported with no matching input is recorded as a missing reference.
            if(Input != null && container.References.FindReferenceByOriginalId<PanelInputConfiguration>(Input.Id) is PanelInputConfiguration io)
            {
                ((MonitoredDoor)model).InputId = io.Id;
            }
            else
            {
                // When Input is null, the error carries the default Id value; when the reference
                // lookup fails, it carries the exported Id. InputId is left unchanged in both
                // cases.
                results.AddMissingReferenceError<PanelInputConfiguration>(Input?.Id ?? default);
            }


            return results;
        }

        public ReplacementResult<DoorBase> HasConflict(IQueryable<DoorBase> models, DoorBase model)
        {
            // A door conflicts with a non-deleted door of the same name on the same parent panel,
            // and it is replaced.
            return InputReplacementHelpers.ByCustomFilterIgnoreDeleted(models, ErrorActionTaken.Replace, a => a.Name == model.Name && a.ParentPanelId == model.ParentPanel.Id);
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}

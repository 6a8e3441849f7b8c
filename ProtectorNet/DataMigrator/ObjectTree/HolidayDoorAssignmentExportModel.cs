/*
 * Links a holiday door group time zone to a holiday door group. Export finds both linked export
 * models by id among the partitions already in the export container. Import checks each reference
 * for presence and maps it through the import container's references, then sets the entity's
 * foreign keys. Each problem is recorded on the result as an error, so a bad time zone doesn't
 * stop the check of the group. HasConflict matches on door group and holiday, and returns the
 * match with a replace action.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using SharpYaml.Serialization;
using System;
using System.Linq;

namespace ProtectorNet.DataMigrator.ObjectTree;

public class HolidayDoorAssignmentExportModel
    : IExportableObject<HolidayDoorGroupAssignment, HolidayDoorAssignmentExportModel>,
      IImportableObject<HolidayDoorGroupAssignment, HolidayDoorAssignmentExportModel>,
      ISupportDefaultValues
{
    /// <summary>
    /// Runs SetDefaults so both references start from DefaultsModelManager's values.
    /// </summary>
    public HolidayDoorAssignmentExportModel() { SetDefaults(); }

    /// <summary>
    /// Stays null after export when no partition in the container exported a time zone whose Id
    /// equals the entity's TimeZoneId.
    /// </summary>
    [YamlMember("tz")]
    public HolidayDoorGroupTimeZoneExportModel TimeZone { get; set; }

    [YamlMember("grp")]
    public HolidayDoorGroupExportModel Group { get; set; }

    public HolidayDoorAssignmentExportModel PopulateFromModel(ContainerExportModel container,
                                                              HolidayDoorGroupAssignment model,
                                                              ILogger<DataExportUtility> _log,
                                                              IServiceProvider serviceProvider)
    {
        // Searches every partition's exported door holiday time zones. FirstOrDefault takes the
        // first match in partition order, or null when there is none.
        this.TimeZone = container.Partitions.SelectMany(p => p.DoorHolidayTimeZones,
                                                        (p, hdtz) => new {
                                                            parat = p, hdtz,
                                                        })
                                 .Where(a => a.hdtz.Id == model.TimeZoneId)
                                 .Select(a => a.hdtz)
                                 .FirstOrDefault();

        // The group lookup works the same way, over each partition's DoorGroups keyed by
        // DoorGroupId.
        this.Group = container.Partitions.SelectMany(p => p.DoorGroups,
                                                     (p, hdg) => new {
                                                         parat = p, hdg,
                                                     })
                              .Where(a => a.hdg.Id == model.DoorGroupId)
                              .Select(a => a.hdg)
                              .FirstOrDefault();

        return this;
    }

    public IImportableAssignmentResult<HolidayDoorGroupAssignment, HolidayDoorAssignmentExportModel>
        PopulateFromExportModel(Customer customer,
                                IImportContainer container,
                                HolidayDoorGroupAssignment model)
    {
        ImportableAssignmentResult<HolidayDoorGroupAssignment, HolidayDoorAssignmentExportModel> res =
            new(model);

        // A missing time zone is reported as a plain error, like Group below.
        if (TimeZone == null)
        {
            res.AddError("Holiday Door Assignment does not contain TimeZone reference");
        }
        else
        {
            // Maps the exported time zone id to the time zone entity recorded in this import's
            // references.
            HolidayDoorGroupTimeZone? tz =
                container.References.FindReferenceByOriginalId<HolidayDoorGroupTimeZone>(TimeZone.Id);

            // The entity receives the resolved entity's Id, not the exported id, because ids can
            // differ between the two databases.
            if (tz == null)
                res.AddMissingReferenceError<HolidayDoorGroupTimeZone>(TimeZone.Id);
            else
                model.TimeZoneId = tz.Id;
        }

        if (Group == null)
        {
            res.AddError("Holiday Door Assignment does not contain Group reference");
        }
        else
        {
            // Resolves the group the same way, and sets DoorGroupId only when a match exists.
            HolidayDoorGroup? grp =
                container.References.FindReferenceByOriginalId<HolidayDoorGroup>(Group.Id);

            if (grp == null)
                res.AddMissingReferenceError<HolidayDoorGroup>(Group.Id);
            else
                model.DoorGroupId = grp.Id;
        }

        // Each reference adds at most one error, so the result carries zero, one or two errors.
        return res;
    }

    /// <summary>
    /// An existing assignment conflicts when it has the same DoorGroupId and the same HolidayId as
    /// model.Holiday.Id. This reads the Holiday navigation, so it must be loaded.
    /// </summary>
    public ReplacementResult<HolidayDoorGroupAssignment>
        HasConflict(IQueryable<HolidayDoorGroupAssignment> models, HolidayDoorGroupAssignment model)
        => models.ByCustomFilter(ErrorActionTaken.Replace,
                                 a => a.DoorGroupId == model.DoorGroupId
                                   && a.HolidayId == model.Holiday.Id);

    public void SetDefaults() { DefaultsModelManager.SetToDefaults(this); }
}

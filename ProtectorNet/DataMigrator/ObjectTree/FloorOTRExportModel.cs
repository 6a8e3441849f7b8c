/*
 * Converts a one-time floor run time zone between its database entity and a YAML export model, in
 * both directions. Export copies the scalar fields. It then looks up the floor among floors
 * already placed in the export container, trying standard elevator panels first and PRS elevator
 * panels second. Import copies the scalar fields back onto the entity and resolves the floor
 * through the import container's references, keyed by the exported floor id. A floor that can't be
 * resolved is recorded as an error on the result rather than thrown. HasConflict matches existing
 * records on floor, start time and stop time, and reports the match with a skip action.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using System;
using System.ComponentModel;
using System.Linq;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree;

public class FloorOTRExportModel : IExportableObject<FloorOneTimeRunTimeZone, FloorOTRExportModel>,
                                 IImportableObject<FloorOneTimeRunTimeZone, FloorOTRExportModel>,
                                 ISupportDefaultValues
{
    /// <summary>
    /// Runs SetDefaults before any populate call, so properties start from whatever
    /// DefaultsModelManager assigns and are then overwritten field by field.
    /// </summary>
    public FloorOTRExportModel()
    {
        SetDefaults();
    }

    #region Exportable Properties

    /// <summary>
    /// Holds the entity's id from the source database, serialized under the short key "$i".
    /// </summary>
    [YamlMember("$i")]
    public int Id { get; set; }

    /// <summary>
    /// Stays null after export when no elevator floor in the container has the entity's FloorId.
    /// </summary>
    [YamlMember("floor")]
    public FloorExportModel? Floor { get; set; }

    [YamlMember("name")]
    public string Name { get; set; }

    [YamlMember("desc")]
    [DefaultValue(null)]
    public string? Description { get; set; }

    [YamlMember("start")]
    public DateTime StartTime { get; set; }

    [YamlMember("stop")]
    public DateTime StopTime { get; set; }

    [YamlMember("mode")]
    public FloorTimeZoneMode Mode { get; set; }

    #endregion Exportable Properties

    #region Export Object

    public FloorOTRExportModel PopulateFromModel(ContainerExportModel container,
                                                 FloorOneTimeRunTimeZone model,
                                                 ILogger<DataExportUtility> _log,
                                                 IServiceProvider serviceProvider)
    {
        this.Id = model.Id;
        this.Name = model.Name;
        this.Description = model.Description;
        // The entity stores the mode as TimeSpanState, and the export model renames it to Mode.
        this.Mode = model.TimeSpanState;
        this.StartTime = model.StartTime;
        this.StopTime = model.StopTime;

        // defaults to standard elevator panel. if not located check prs panels
        this.Floor = container.Partitions.SelectMany(p => p.Panels.OfType<ELE8PanelExportModel>(),
                                                     (p, pnl) => new {
                                                         parat = p, pnl,
                                                     })
                            .SelectMany(a => a.pnl.Elevators, (a, e) => new {
                                 a.parat,
                                 a.pnl,
                                 e,
                             })
                            .SelectMany(a => a.e.Floors, (a, f) => new {
                                 a.parat,
                                 a.pnl,
                                 a.e,
                                 f,
                             })
                            .Where(a => a.f.Id == model.FloorId)
                            .Select(a => a.f)
                            .OfType<FloorExportModel>()
                            .FirstOrDefault();

        // The PRS search runs only when no ELE8 panel matched. If the same floor id appears under
        // both kinds of panel, the ELE8 floor wins.
        if (this.Floor == null)

            // check prs panels
            this.Floor = container.Partitions.SelectMany(p => p.Panels.OfType<PRSElevPanelExportModel>(),
                                                         (p, pnl) => new {
                                                             parat = p, pnl,
                                                         })
                                .SelectMany(a => a.pnl.Elevators, (a, e) => new {
                                     a.parat,
                                     a.pnl,
                                     e,
                                 })
                                .SelectMany(a => a.e.Floors, (a, f) => new {
                                     a.parat,
                                     a.pnl,
                                     a.e,
                                     f,
                                 })
                                .Where(a => a.f.Id == model.FloorId)
                                .Select(a => a.f)
                                .OfType<FloorExportModel>()
                                .FirstOrDefault();
        // Returns the same instance so callers can use the populated model directly.
        return this;
    }

    #endregion Export Object

    #region Import Logic

    public IImportableAssignmentResult<FloorOneTimeRunTimeZone, FloorOTRExportModel> PopulateFromExportModel(
        Customer customer,
        IImportContainer container,
        FloorOneTimeRunTimeZone model)
    {
        ImportableAssignmentResult<FloorOneTimeRunTimeZone, FloorOTRExportModel> res = new(model);

        // Only scalar fields are copied here; the floor link is set separately below, through a
        // reference lookup.
        model.Name = Name;
        model.Description = Description;
        model.TimeSpanState = Mode;
        model.StartTime = StartTime;
        model.StopTime = StopTime;

        // Looks up the floor entity that the import container has recorded for the exported
        // floor's id.
        Floor? floor = container.References.FindReferenceByOriginalId<Floor>(Floor.Id);

        // An unresolved floor adds a missing-reference error and leaves model.Floor unchanged, so
        // the import continues and reports the problem.
        if (floor == null)
            res.AddMissingReferenceError<Floor>(Floor.Id);
        else
            model.Floor = floor;

        return res;
    }

    /// <summary>
    /// Two zones count as the same when FloorId, StartTime and StopTime all match. A match is
    /// returned with ErrorActionTaken.Skip, so the existing record is kept.
    /// </summary>
    public ReplacementResult<FloorOneTimeRunTimeZone> HasConflict(IQueryable<FloorOneTimeRunTimeZone> models,
                                                                  FloorOneTimeRunTimeZone model)
        => models.ByCustomFilterIgnoreDeleted(ErrorActionTaken.Skip,
                                              a => a.FloorId == model.FloorId
                                                && a.StartTime == model.StartTime
                                                && a.StopTime == model.StopTime);

    /// <summary>
    /// Delegates to DefaultsModelManager, which receives this instance and sets its defaults.
    /// </summary>
    public void SetDefaults() { DefaultsModelManager.SetToDefaults(this); }

    #endregion Import Logic
}

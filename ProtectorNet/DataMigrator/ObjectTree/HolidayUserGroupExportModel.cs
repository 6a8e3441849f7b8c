/*
 * Maps a HolidayUserGroup entity to and from a YAML model with short keys. Export copies Id, Name,
 * Description and CustomerIdentifier, which it stores as Position. Import writes Name, Description
 * and Position back onto an existing entity and clears DeletedOn. HasConflict treats an entity in
 * the same partition with the same CustomerIdentifier as the one to replace.
 */
namespace ProtectorNet.DataMigrator.ObjectTree;

using System;
using System.ComponentModel;
using System.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using SharpYaml.Serialization;
using Microsoft.Extensions.Logging;

/// <summary>
/// Export model for <see cref="HolidayUserGroup"/>.
/// </summary>
public class HolidayUserGroupExportModel : IExportableObject<HolidayUserGroup, HolidayUserGroupExportModel>, IImportableObject<HolidayUserGroup, HolidayUserGroupExportModel>, ISupportDefaultValues
{
    public HolidayUserGroupExportModel()
    {
        // Defaults are applied in the constructor, so a model read from YAML with missing keys
        // keeps its default values.
        this.SetDefaults();
    }

    [YamlMember("$i")]
    public int Id { get; set; }

    [YamlMember("nm")]
    public string Name { get; set; }
    
    [YamlMember("pos")]
    public int Position { get; set; }

    [YamlMember("desc")]
    [DefaultValue(null)]
    public string? Description { get; set; }

    public HolidayUserGroupExportModel PopulateFromModel(ContainerExportModel container, HolidayUserGroup model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
    {
        Id = model.Id;
        Name = model.Name;
        Description = model.Description;
        Position = model.CustomerIdentifier;

        return this;
    }

    public IImportableAssignmentResult<HolidayUserGroup, HolidayUserGroupExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, HolidayUserGroup model)
    {
        var result = new ImportableAssignmentResult<HolidayUserGroup, HolidayUserGroupExportModel>(model);

        // Id is not assigned here, so the target entity keeps its own key.
        model.Name = Name;
        model.Description = Description;
        // Position goes back into CustomerIdentifier, which is where export read it from.
        model.CustomerIdentifier = Position;
        // Setting DeletedOn to null leaves the target not marked deleted, even if the matched row
        // had been.
        model.DeletedOn = null;

        return result;
    }

    public ReplacementResult<HolidayUserGroup> HasConflict(IQueryable<HolidayUserGroup> models, HolidayUserGroup model)
    {
        // A match needs the same partition id and the same CustomerIdentifier, and any match is
        // reported with ErrorActionTaken.Replace. model.Partition must be non-null here.
        return InputReplacementHelpers.ByPartition(models, model.Partition.Id, ErrorActionTaken.Replace, a => a.CustomerIdentifier == model.CustomerIdentifier);
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }
}

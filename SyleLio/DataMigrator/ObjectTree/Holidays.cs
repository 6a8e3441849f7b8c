/*
 * Converts holidays and their floor, door, user and IO group assignments between database entities
 * and YAML export models, in both directions. On export, PopulateFromModel copies the holiday's
 * scalar fields and turns each non-empty assignment collection into a list of child models,
 * skipping assignments whose group has DeletedOn set. Each child then finds its time zone and
 * group by id among the objects already gathered in the container's partitions. On import,
 * PopulateFromExportModel writes values back onto an entity and maps exported ids to new ids
 * through the import container's references, while HasConflict decides whether a matching existing
 * record is replaced or skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree;

/// <summary>
/// Id is written on export but never copied back onto the entity on import, so an imported holiday
/// keeps whatever key the entity already has.
/// </summary>
public class HolidayExportModel : IExportableObject<Holiday, HolidayExportModel>, IImportableObject<Holiday, HolidayExportModel>, ISupportDefaultValues
{
    public HolidayExportModel()
    {
        // Defaults are applied in the constructor, so they are in place before a deserializer
        // assigns the properties read from YAML, and any property absent from the input keeps its
        // default.
        SetDefaults();
    }

    [YamlMember("$i")]
    public int Id { get; set; }

    [YamlMember("nm")]
    public string Name { get; set; }

    [YamlMember("desc")]
    [DefaultValue(null)]
    public string Description { get; set; }

    [YamlMember("date")]
    public DateTime InitialDate { get; set; }
    
    [YamlMember("cxId")]
    public int CustomerIdentifier { get; set; }
    
    [YamlMember("reoccurs")]
    [DefaultValue(false)]
    public bool Reoccuring { get; set; }
    
    [YamlMember("floors")]
    [DefaultValue(null)]
    public List<HolidayFloorAssignmentExportModel> Floors { get; set; }
    
    [YamlMember("doors")]
    [DefaultValue(null)]
    public List<HolidayDoorAssignmentExportModel> Doors { get; set; }
    
    [YamlMember("users")]
    [DefaultValue(null)]
    public List<HolidayUserAssignmentExportModel> Users { get; set; }
    
    [YamlMember("io")]
    [DefaultValue(null)]
    public List<HolidayIOAssignmentModel> IO { get; set; }

    public HolidayExportModel PopulateFromModel(ContainerExportModel container,
        Holiday model,
        ILogger<DataExportUtility> _log,
        IServiceProvider serviceProvider)
    {
        Id = model.Id;
        Name = model.Name;
        Description = model.Description;
        InitialDate = model.InitialDate;
        CustomerIdentifier = model.CustomerIdentifier;
        Reoccuring = model.WillReoccur;

        // Each assignment list stays at its default of null when the entity's collection is null
        // or empty. If every item is filtered out as deleted, the list is created but left empty.
        if (model.HolidayDoorGroups != null && model.HolidayDoorGroups.Count > 0)
        {
            Doors = new List<HolidayDoorAssignmentExportModel>();
            
            // The filter reads the DoorGroup navigation property, so it must be loaded, or the
            // lambda throws. ProjectInto receives the target list, the logger, a factory making a
            // fresh child model and a callback that fills that child from its entity.
            model.HolidayDoorGroups
                .Where(e => !e.DoorGroup.DeletedOn.HasValue)
                .ProjectInto(
                    Doors,
                    _log,
                    _ => new(),
                    (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider)
                );
        }
        
        if (model.HolidayFloorGroups != null && model.HolidayFloorGroups.Count > 0)
        {
            Floors = new List<HolidayFloorAssignmentExportModel>();
            
            model.HolidayFloorGroups
                .Where(e => !e.FloorGroup.DeletedOn.HasValue)
                .ProjectInto(
                    Floors,
                    _log,
                    _ => new(),
                    (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider)
                );
        }
        
        if (model.HolidayUserGroups != null && model.HolidayUserGroups.Count > 0)
        {
            Users = new List<HolidayUserAssignmentExportModel>();
            
            model.HolidayUserGroups
                .Where(e => !e.UserGroup.DeletedOn.HasValue)
                .ProjectInto(
                    Users,
                    _log,
                    _ => new(),
                    (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider)
                );
        }
        
        if (model.HolidayIOGroups != null && model.HolidayIOGroups.Count > 0)
        {
            IO = new List<HolidayIOAssignmentModel>();
            
            model.HolidayIOGroups
                .Where(e => !e.DeviceGroup.DeletedOn.HasValue)
                .ProjectInto(
                    IO,
                    _log,
                    _ => new(),
                    (m, em) => em.PopulateFromModel(container, m, _log, serviceProvider)
                );
        }
        
        return this;
    }

    /// <summary>
    /// Only scalar fields are copied here; the assignment lists are not walked by this method. The
    /// returned result wraps the entity and records no errors of its own.
    /// </summary>
    public IImportableAssignmentResult<Holiday, HolidayExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, Holiday model)
    {
        var importResult = new ImportableAssignmentResult<Holiday, HolidayExportModel>(model);
        
        model.Name = Name;
        model.Description = Description;
        model.InitialDate = InitialDate;
        model.CustomerIdentifier = CustomerIdentifier;
        model.WillReoccur = Reoccuring;

        return importResult;
    }

    /// <summary>
    /// An existing holiday with the same partition and name, ignoring deleted ones, is treated as a
    /// conflict and replaced. model.Partition must be set before this is called.
    /// </summary>
    public ReplacementResult<Holiday> HasConflict(IQueryable<Holiday> models, Holiday model)
    {
        return InputReplacementHelpers.ByPartitionAndNameIgnoreDeleted(models, model.Partition.Id, model.Name, ErrorActionTaken.Replace);
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }
}

/// <summary>
/// Links a holiday to a floor group under a holiday floor time zone; both are exported as
/// references to objects held in the container.
/// </summary>
public class HolidayFloorAssignmentExportModel : IExportableObject<HolidayFloorGroupAssignment, HolidayFloorAssignmentExportModel>, IImportableObject<HolidayFloorGroupAssignment, HolidayFloorAssignmentExportModel>, ISupportDefaultValues
{
    public HolidayFloorAssignmentExportModel()
    {
        SetDefaults();
    }

    [YamlMember("tz")]
    public HolidayFloorTimeZoneExportModel TimeZone { get; set; }

    [YamlMember("grp")]
    public HolidayFloorGroupExportModel Group { get; set; }

    public HolidayFloorAssignmentExportModel PopulateFromModel(ContainerExportModel container,
        HolidayFloorGroupAssignment model,
        ILogger<DataExportUtility> _log,
        IServiceProvider serviceProvider)
    {
        // The time zone is found by id across all partitions, and the first match wins. Because
        // the lookup reads container.Partitions, floor holiday time zones must be gathered there
        // before holidays are exported, or TimeZone ends up null. Example: with TimeZoneId 7,
        // partition A holding zones 3 and 7 and partition B holding 7, A's zone 7 is returned.
        TimeZone = container.Partitions
            .SelectMany(p => p.FloorHolidayTimeZones, (p, hftz) => new { p, hftz })
            .Where(a => a.hftz.Id == model.TimeZoneId)
            .Select(a => a.hftz)
            .FirstOrDefault();
        
        // The group is found the same way, by FloorGroupId among every partition's FloorGroups,
        // and is null when no partition holds it.
        Group = container.Partitions
            .SelectMany(p => p.FloorGroups, (p, hfg) => new { p, hfg })
            .Where(a => a.hfg.Id == model.FloorGroupId)
            .Select(a => a.hfg)
            .FirstOrDefault();

        return this;
    }

    public IImportableAssignmentResult<HolidayFloorGroupAssignment, HolidayFloorAssignmentExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, HolidayFloorGroupAssignment model)
    {
        var importResult = new ImportableAssignmentResult<HolidayFloorGroupAssignment, HolidayFloorAssignmentExportModel>(model);

        // TimeZone and Group must both be non-null here, or reading Id throws. The lookup maps the
        // exported id to the entity created during this import. Example: exported id 7 resolving
        // to a new zone with Id 42 sets TimeZoneId to 42.
        var timeZone = container.References.FindReferenceByOriginalId<HolidayFloorGroupTimeZone>(TimeZone.Id);
        // A missing reference records an error and leaves the entity's field unchanged. The group
        // lookup below still runs, so both missing references are reported in one pass.
        if (timeZone == null)
            importResult.AddMissingReferenceError<HolidayFloorGroupTimeZone>(TimeZone.Id);
        else
            model.TimeZoneId = timeZone.Id;
        
        var floorGroup = container.References.FindReferenceByOriginalId<HolidayFloorGroup>(Group.Id);
        if (floorGroup == null)
            importResult.AddMissingReferenceError<HolidayFloorGroup>(Group.Id);
        else
            model.FloorGroupId = floorGroup.Id;

        return importResult;
    }

    /// <summary>
    /// An existing assignment with the same floor group and holiday is kept and the incoming one is
    /// skipped. model.Holiday must be set, since its Id is read inside the filter.
    /// </summary>
    public ReplacementResult<HolidayFloorGroupAssignment> HasConflict(IQueryable<HolidayFloorGroupAssignment> models, HolidayFloorGroupAssignment model)
    {
        return InputReplacementHelpers.ByCustomFilter(models, ErrorActionTaken.Skip, a => a.FloorGroupId == model.FloorGroupId && a.HolidayId == model.Holiday.Id);
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }
}

/// <summary>
/// Links a holiday to a user group under a holiday user time zone, and follows the same export
/// lookup and import mapping as the floor assignment.
/// </summary>
public class HolidayUserAssignmentExportModel : IExportableObject<HolidayUserGroupAssignment, HolidayUserAssignmentExportModel>, IImportableObject<HolidayUserGroupAssignment, HolidayUserAssignmentExportModel>, ISupportDefaultValues
{
    public HolidayUserAssignmentExportModel()
    {
        SetDefaults();
    }

    [YamlMember("tz")]
    public HolidayUserTimeZoneExportModel TimeZone { get; set; }

    [YamlMember("grp")]
    public HolidayUserGroupExportModel Group { get; set; }

    public HolidayUserAssignmentExportModel PopulateFromModel(ContainerExportModel container,
        HolidayUserGroupAssignment model,
        ILogger<DataExportUtility> _log,
        IServiceProvider serviceProvider)
    {
        // The first time zone whose id matches TimeZoneId in any partition's UserHolidayTimeZones
        // is chosen, and null is returned if none matches.
        TimeZone = container.Partitions
            .SelectMany(p => p.UserHolidayTimeZones, (p, hutz) => new { p, hutz })
            .Where(a => a.hutz.Id == model.TimeZoneId)
            .Select(a => a.hutz)
            .FirstOrDefault();
        
        Group = container.Partitions
            .SelectMany(p => p.UserGroups, (p, hug) => new { p, hug })
            .Where(a => a.hug.Id == model.UserGroupId)
            .Select(a => a.hug)
            .FirstOrDefault();

        return this;
    }

    public IImportableAssignmentResult<HolidayUserGroupAssignment, HolidayUserAssignmentExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, HolidayUserGroupAssignment model)
    {
        var importResult = new ImportableAssignmentResult<HolidayUserGroupAssignment, HolidayUserAssignmentExportModel>(model);

        // As with floors, TimeZone and Group must be non-null here. A reference that cannot be
        // found is recorded as an error, and the field is left as it was.
        var timeZone = container.References.FindReferenceByOriginalId<HolidayUserGroupTimeZone>(TimeZone.Id);
        if (timeZone == null)
            importResult.AddMissingReferenceError<HolidayUserGroupTimeZone>(TimeZone.Id);
        else
            model.TimeZoneId = timeZone.Id;
        
        var userGroup = container.References.FindReferenceByOriginalId<HolidayUserGroup>(Group.Id);
        if (userGroup == null)
            importResult.AddMissingReferenceError<HolidayUserGroup>(Group.Id);
        else
            model.UserGroupId = userGroup.Id;

        return importResult;
    }

    public ReplacementResult<HolidayUserGroupAssignment> HasConflict(IQueryable<HolidayUserGroupAssignment> models, HolidayUserGroupAssignment model)
    {
        // Unlike the floor and IO assignments, a duplicate user group and holiday pair replaces
        // the existing record rather than skipping the incoming one.
        return InputReplacementHelpers.ByCustomFilter(models, ErrorActionTaken.Replace, a => a.UserGroupId == model.UserGroupId && a.HolidayId == model.Holiday.Id);
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }
}

/// <summary>
/// Links a holiday to an IO device group, with separate input and output time zones; either time
/// zone may be absent.
/// </summary>
public class HolidayIOAssignmentModel : IExportableObject<HolidayIOGroupAssignment, HolidayIOAssignmentModel>, IImportableObject<HolidayIOGroupAssignment, HolidayIOAssignmentModel>, ISupportDefaultValues
{
    public HolidayIOAssignmentModel()
    {
        SetDefaults();
    }

    [YamlMember("intz")]
    public HolidayInputTimeZoneExportModel InputTimeZone { get; set; }
    
    [YamlMember("outtz")]
    public HolidayOutputTimeZoneExportModel OutputTimeZone { get; set; }

    [YamlMember("grp")]
    public HolidayIOGroupExportModel Group { get; set; }

    public HolidayIOAssignmentModel PopulateFromModel(ContainerExportModel container,
        HolidayIOGroupAssignment model,
        ILogger<DataExportUtility> _log,
        IServiceProvider serviceProvider)
    {
        // Input and output time zones are searched in separate per-partition collections, matched
        // by InputTimeZoneId and OutputTimeZoneId respectively.
        InputTimeZone = container.Partitions
            .SelectMany(p => p.InputHolidayTimeZones, (p, hitz) => new { p, hitz })
            .Where(a => a.hitz.Id == model.InputTimeZoneId)
            .Select(a => a.hitz)
            .FirstOrDefault();

        OutputTimeZone = container.Partitions
            .SelectMany(p => p.OutputHolidayTimeZones, (p, hotz) => new { p, hotz })
            .Where(a => a.hotz.Id == model.OutputTimeZoneId)
            .Select(a => a.hotz)
            .FirstOrDefault();
        
        // The entity's DeviceGroupId is matched against each partition's IOGroups.
        Group = container.Partitions
            .SelectMany(p => p.IOGroups, (p, hdg) => new { p, hdg })
            .Where(a => a.hdg.Id == model.DeviceGroupId)
            .Select(a => a.hdg)
            .FirstOrDefault();

        return this;
    }

    public IImportableAssignmentResult<HolidayIOGroupAssignment, HolidayIOAssignmentModel> PopulateFromExportModel(Customer customer, IImportContainer container, HolidayIOGroupAssignment model)
    {
        var importResult = new ImportableAssignmentResult<HolidayIOGroupAssignment, HolidayIOAssignmentModel>(model);

        var iOGroup = container.References.FindReferenceByOriginalId<HolidayIOGroup>(Group.Id);
        // This error call passes no id, unlike the floor and user variants, and DeviceGroupId is
        // left unchanged.
        if (iOGroup == null)
            importResult.AddMissingReferenceError<HolidayIOGroup>();
        else
            model.DeviceGroupId = iOGroup.Id;
        
        // The time zones are optional. When one is null in the input, or its reference cannot be
        // found, the entity's id stays unchanged and no error is recorded.
        if (InputTimeZone != null)
        {
            var inputTimeZone = container.References.FindReferenceByOriginalId<HolidayInputGroupTimeZone>(InputTimeZone.Id);
            if (inputTimeZone != null)
                model.InputTimeZoneId = inputTimeZone.Id;
        }
        
        if (OutputTimeZone != null)
        {
            var outputTimeZone = container.References.FindReferenceByOriginalId<HolidayOutputGroupTimeZone>(OutputTimeZone.Id);
            if (outputTimeZone != null)
                model.OutputTimeZoneId = outputTimeZone.Id;
        }

        return importResult;
    }

    public ReplacementResult<HolidayIOGroupAssignment> HasConflict(IQueryable<HolidayIOGroupAssignment> models, HolidayIOGroupAssignment model)
    {
        // A duplicate device group and holiday pair is skipped, keeping the existing assignment.
        return InputReplacementHelpers.ByCustomFilter(models, ErrorActionTaken.Skip, a => a.DeviceGroupId == model.DeviceGroupId && a.HolidayId == model.Holiday.Id);
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }
}

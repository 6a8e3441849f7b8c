/*
 * Converts action plan triggers between database entities and a compact YAML model for data
 * migration. Export copies scalar fields and links the trigger to action plan and site objects
 * already placed in the export container's partitions, matched by id. Import writes the scalars
 * back and normalises date-time strings to time-of-day. It then turns the exported ids of the
 * action plan, user, site and device into the new ids through the import container's reference
 * map. An unresolved action plan is reported as a missing reference; other unresolved links are
 * left unset or, for devices, set to -1.
 */
using System;
using System.Linq;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using SharpYaml.Serialization;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.DataMigrator.ObjectTree;

public class ActionPlanTriggerExportModel : IExportableObject<ActionPlanTrigger, ActionPlanTriggerExportModel>, IImportableObject<ActionPlanTrigger, ActionPlanTriggerExportModel>, ISupportDefaultValues
{
    public ActionPlanTriggerExportModel()
    {
        SetDefaults();
    }

    [YamlMember("$i")]
    public int Id { get; set; }

    [YamlMember("nm")]
    public string Name { get; set; }

    [YamlMember("ap")]
    public ActionPlanExportModel ActionPlan { get; set; }

    /// <summary>
    /// Falls back to 10 when the YAML omits the key.
    /// </summary>
    [YamlMember("drift")]
    [System.ComponentModel.DefaultValue(10)]
    public int AllowedDrift { get; set; }

    [YamlMember("days")]
    [System.ComponentModel.DefaultValue(DayOfWeekMultiSelection.All)]
    public DayOfWeekMultiSelection Days { get; set; }

    [System.ComponentModel.DefaultValue(null)]
    [YamlMember("devId")]
    public int? DeviceId { get; set; }

    [System.ComponentModel.DefaultValue(false)]
    [YamlMember("disable")]
    public bool Disabled { get; set; }

    [System.ComponentModel.DefaultValue(null)]
    [YamlMember("eTime")]
    public string EndTime { get; set; }

    [System.ComponentModel.DefaultValue(ACELogLevel.NotifyMain)]
    [YamlMember("log")]
    public ACELogLevel Logging { get; set; }

    /// <summary>
    /// Nullable, yet the declared default is 0 rather than null.
    /// </summary>
    [System.ComponentModel.DefaultValue(0)]
    [YamlMember("int")]
    public int? Interval { get; set; }

    [YamlMember("site")]
    [System.ComponentModel.DefaultValue(null)]
    public SiteExportModel Site { get; set; }

    [System.ComponentModel.DefaultValue(null)]
    [YamlMember("sTime")]
    public string StartTime { get; set; }

    [System.ComponentModel.DefaultValue(0)]
    [YamlMember("state")]
    public int State { get; set; }

    [System.ComponentModel.DefaultValue(null)]
    [YamlMember("tz")]
    public string TimeZone { get; set; }

    /// <summary>
    /// Has no declared default; on import it decides which entity type GetNewDeviceId searches.
    /// </summary>
    [YamlMember("type")]
    public ACETriggerType TriggerType { get; set; }

    [System.ComponentModel.DefaultValue(null)]
    [YamlMember("usr")]
    public int? UserId { get; set; }

    public ActionPlanTriggerExportModel PopulateFromModel(ContainerExportModel container, ActionPlanTrigger model, ILogger<DataExportUtility> _log,
        IServiceProvider serviceProvider)
    {
        this.Id = model.Id;
        this.Name = model.Name;
        // Flattens every partition's action plans and takes the first with the matching id; no
        // match gives null, which import then reports as a missing reference.
        this.ActionPlan = container.Partitions.SelectMany(p => p.ActionPlans, (p, ap) => new {p, ap})
            .Where(a => a.ap.Id == model.ActionPlanId).Select(a => a.ap).FirstOrDefault();

        this.AllowedDrift = model.AllowedDrift;
        this.Days = model.Days;
        this.DeviceId = model.DeviceId;
        this.Disabled = model.Disabled;
        this.EndTime = model.EndTime;
        this.Interval = model.Interval;
        this.Logging = model.Logging;
        this.StartTime = model.StartTime;
        this.State = model.State;
        this.TimeZone = model.TimeZone;
        this.TriggerType = model.TriggerType;
        // The user id is kept only if that user is also in the export container, so a user outside
        // the export leaves UserId null and import will not link it.
        if (model.UserId.HasValue)
        {
            var user = container.Users.Where(u => u.Id == model.UserId).FirstOrDefault();
            this.UserId = user?.Id;
        }
        
        if (model.SiteId.HasValue)
        {
            // Same lookup as the action plan, over every partition's sites; no match leaves Site
            // null.
            this.Site = container.Partitions.SelectMany(p => p.Sites, (p, s) => new {p, s}).Where(a => a.s.Id == model.SiteId).Select((a => a.s)).FirstOrDefault();
        }

        return this;
    }

    /// <summary>
    /// The order matters: ActionPlanId is set before the name fallback reads the resolved plan, and
    /// HasConflict later compares Name and ActionPlanId.
    /// </summary>
    public IImportableAssignmentResult<ActionPlanTrigger, ActionPlanTriggerExportModel> PopulateFromExportModel(Customer customer,
        IImportContainer container, ActionPlanTrigger model)
    {
        var result = new ImportableAssignmentResult<ActionPlanTrigger, ActionPlanTriggerExportModel>(model);
        
        model.Days = Days;
        model.Disabled = Disabled;
        model.Interval = Interval;
        model.Logging = Logging;
        model.State = State;
        model.TimeZone = TimeZone;
        model.TriggerType = TriggerType;
        model.AllowedDrift = AllowedDrift;
        // Null or empty leaves the entity's StartTime untouched. Only strings containing "T" that
        // DateTime.TryParse accepts are cut to time-of-day: a date-time with a "T" separator and
        // time 08:30 becomes "08:30:00". A plain "08:30" is stored as is, as is any "T" string
        // that fails to parse.
        if (!string.IsNullOrEmpty(StartTime))
        {
            if (StartTime.Contains("T") && DateTime.TryParse(StartTime, out var startTime))
            {
                model.StartTime = startTime.ToString("HH:mm:ss");
            }
            else
            {
                model.StartTime = StartTime;
            }
        }

        // Same normalisation and untouched-on-empty rule as StartTime.
        if (!string.IsNullOrEmpty(EndTime))
        {
            if (EndTime.Contains("T") && DateTime.TryParse(EndTime, out var endTime))
            {
                model.EndTime = endTime.ToString("HH:mm:ss");
            }
            else
            {
                model.EndTime = EndTime;
            }
        }

        // When the YAML carries no "ap" entry, the action plan is recorded as a missing reference.
        var actionPlan = ActionPlan != null ? container.References.FindReferenceByOriginalId<ActionPlan>(ActionPlan.Id) : null;
        if (actionPlan == null)
        {
            // With no ActionPlan in the YAML the error is recorded against id 0.
            result.AddMissingReferenceError<ActionPlan>(ActionPlan?.Id ?? default);
        }
        else
        {
            model.ActionPlanId = actionPlan.Id;
        }
        
        if (string.IsNullOrEmpty(Name))
        {
            // For example, trigger type Door and a resolved plan named "Lobby" give "Door -
            // Lobby"; an unresolved plan gives "Door - ".
            model.Name = TriggerType + " - " + actionPlan?.Name;
        }
        else
        {
            model.Name = Name;
        }

        if (UserId.HasValue)
        {
            var user = container.References.FindReferenceByOriginalId<User>(UserId.Value);
            // An unresolved user leaves the entity's UserId as it was.
            if (user != null)
            {
                model.UserId = user.Id;
            }
        }

        if (Site != null)
        {
            var site = container.References.FindReferenceByOriginalId<Site>(Site.Id);
            // An unresolved site likewise leaves SiteId unchanged.
            if (site != null)
            {
                model.SiteId = site.Id;
            }
        }

        if (DeviceId.HasValue)
        {
            // Unlike user and site, an unresolved device does not keep the old value but is set to
            // -1.
            model.DeviceId = GetNewDeviceId(container);
        }
        
        return result;
    }
    
    public ReplacementResult<ActionPlanTrigger> HasConflict(IQueryable<ActionPlanTrigger> models, ActionPlanTrigger model)
    {  
        // An existing trigger with the same name, partition and action plan is replaced. This
        // reads model.Partition.Id, so the entity's Partition must be set before the call.
        return InputReplacementHelpers.ByCustomFilter(models, ErrorActionTaken.Replace, 
            a => a.Name == model.Name && a.PartitionId == model.Partition.Id && a.ActionPlanId == model.ActionPlanId, null);
    }

    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }

    /// <summary>
    /// Called only when DeviceId has a value. The trigger type picks the entity type whose
    /// reference map is searched: Door maps to DoorBase, Input to PanelInputConfiguration, Output
    /// to PanelRelayConfiguration and UserDb to User. No match, or a trigger type not listed,
    /// returns -1.
    /// </summary>
    private int? GetNewDeviceId(IImportContainer container)
    {
        switch (TriggerType)
        {
            case ACETriggerType.Door:
                var door = container.References.FindReferenceByOriginalId<DoorBase>(DeviceId.Value);
                if (door != null) return door.Id;
                break;
            case ACETriggerType.Floor:
                var floor = container.References.FindReferenceByOriginalId<Floor>(DeviceId.Value);
                if (floor != null) return floor.Id;
                break;
            case ACETriggerType.Input:
                var input = container.References.FindReferenceByOriginalId<PanelInputConfiguration>(DeviceId.Value);
                if (input != null) return input.Id;
                break;
            case ACETriggerType.Output:
                var output = container.References.FindReferenceByOriginalId<PanelRelayConfiguration>(DeviceId.Value);
                if (output != null) return output.Id;
                break;
            case ACETriggerType.Panel:
                var panel = container.References.FindReferenceByOriginalId<HardwarePanel>(DeviceId.Value);
                if (panel != null) return panel.Id;
                break;
            case ACETriggerType.Reader:
                var reader = container.References.FindReferenceByOriginalId<Reader>(DeviceId.Value);
                if (reader != null) return reader.Id;
                break;
            case ACETriggerType.UserDb:
                var user = container.References.FindReferenceByOriginalId<User>(DeviceId.Value);
                if (user != null) return user.Id;
                break;
        }

        return -1;
    }


}

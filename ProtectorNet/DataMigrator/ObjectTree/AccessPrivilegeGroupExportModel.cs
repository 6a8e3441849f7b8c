/*
 * Converts an access privilege group between its database entity and its YAML form. Export copies
 * the scalar fields and resolves the holiday group from partitions already placed in the export
 * container. It also exports the reader and floor assignments whose reader or floor has no
 * deletion date. Import writes the fields onto a supplied entity and maps the holiday group
 * through the container's original-id references. Each assignment is imported separately; a failed
 * one is logged on the container and left out. An optional container setting makes a group that
 * ends up with no assignments fail.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using SharpYaml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class AccessPrivilegeGroupExportModel : IExportableObject<AccessPrivilegeGroup, AccessPrivilegeGroupExportModel>,
        IImportableObject<AccessPrivilegeGroup, AccessPrivilegeGroupExportModel>,
        ISupportDefaultValues
    {
        /// <summary>
        /// Calls SetDefaults on construction, so every instance starts from the state
        /// DefaultsModelManager gives it, including instances the deserializer creates.
        /// </summary>
        public AccessPrivilegeGroupExportModel()
        {
            SetDefaults();
        }

        [YamlMember("rdrs")]
        public List<APGReaderAssignmentExportModel> Readers { get; set; } = new List<APGReaderAssignmentExportModel>();

        [YamlMember("flrs")]
        public List<APGFloorAssignmentExportModel> Floors { get; set; } = new List<APGFloorAssignmentExportModel>();

        /// <summary>
        /// Key looked up in the import container's settings; its value is parsed as a boolean.
        /// </summary>
        private const string SETTING_SKIPEMPTY = "APG_SKIPEMPTY";
        /// <summary>
        /// Stays false unless the setting is present and parses as true, because a failed
        /// bool.TryParse writes false.
        /// </summary>
        private bool skipEmpty;

        /// <summary>
        /// Holds the id from the source database; importers pass ids like this to
        /// FindReferenceByOriginalId to find the new record.
        /// </summary>
        [YamlMember("$i")] public int Id { get; set; }
        [YamlMember("nm")] public string Name { get; set; }
        [YamlMember("desc"), DefaultValue(null)] public string? Description { get; set; }
        [YamlMember("src"), DefaultValue(ObjectSource.Local)] public ObjectSource GroupSource { get; set; }
        [YamlMember("ldapId"), DefaultValue(null)] public Guid? LDAPId { get; set; }
        [YamlMember("ldapPath"), DefaultValue(null)] public string? LDAPPath { get; set; }
        [YamlMember("strtOn")] public DateTime? StartedOn { get; set; }
        [YamlMember("exprOn")] public DateTime? ExpiresOn { get; set; }
        /// <summary>
        /// Set to the same instance held in the container's partition list, so with aliases enabled
        /// it can be written as a reference rather than a second copy.
        /// </summary>
        [YamlMember("hg")] public HolidayUserGroupExportModel HolidayGroup { get; set; }

        public AccessPrivilegeGroupExportModel PopulateFromModel(ContainerExportModel container, AccessPrivilegeGroup model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            Id = model.Id;
            Name = model.Name;
            Description = model.Description;
            GroupSource = model.GroupSource;
            // Both the group id and the partition must match, so a holiday group from another
            // partition gives null. The group's partition and its user groups must already be in
            // the container before this runs.
            HolidayGroup = container.Partitions
                .SelectMany(p => p.UserGroups, (p, hg) => new { p, hg })
                .Where(a => a.hg.Id == model.HolidayTimeZoneGroupId && a.p.Id == model.PartitionId)
                .Select(a => a.hg)
                .FirstOrDefault();
            LDAPId = model.LDAPId;
            LDAPPath = model.LDAPPath;
            StartedOn = model.StartedOn;
            ExpiresOn = model.ExpiresOn;
            // Reads each assignment's Reader and Floor navigation to check DeletedOn, so those
            // must be loaded on the entity.
            foreach (var ra in model.ReadersAssigned.Where(a => !a.Reader.DeletedOn.HasValue)) Readers.Add(new APGReaderAssignmentExportModel().PopulateFromModel(container, ra, _log, serviceProvider));
            foreach (var fa in model.FloorsAssigned.Where(a => !a.Floor.DeletedOn.HasValue)) Floors.Add(new APGFloorAssignmentExportModel().PopulateFromModel(container, fa, _log, serviceProvider));
            return this;
        }

        public IImportableAssignmentResult<AccessPrivilegeGroup, AccessPrivilegeGroupExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, AccessPrivilegeGroup model)
        {
            var result = new ImportableAssignmentResult<AccessPrivilegeGroup, AccessPrivilegeGroupExportModel>(model);

            // A value such as "True" or "false" parses without regard to case; any other value
            // leaves skipEmpty false.
            if(container.Settings.ContainsKey(SETTING_SKIPEMPTY)) bool.TryParse(container.Settings[SETTING_SKIPEMPTY], out skipEmpty);

            model.Name = Name;
            model.Description = Description;
            model.GroupSource = GroupSource;
            model.LDAPId = LDAPId;
            model.LDAPPath = LDAPPath;
            model.StartedOn = StartedOn;
            model.ExpiresOn = ExpiresOn;

            // An unresolved holiday group adds an error but the rest of the copy still runs, so
            // the caller gets a fully filled entity in a failed result.
            if (HolidayGroup != null)
            {
                var hg = container.References.FindReferenceByOriginalId<HolidayUserGroup>(HolidayGroup.Id);
                if (hg == null) result.AddMissingReferenceError<HolidayUserGroup>(HolidayGroup.Id);
                else model.HolidayTimeZoneGroupId = hg.Id;
            }

            foreach (var r in Readers)
            {
                // Each assignment is built on a new entity; a failure is recorded on the container
                // with the Skip action and does not fail the group itself.
                var imported = r.PopulateFromExportModel(customer, container, new APGReaderAssignment());
                if (imported.Success) model.ReadersAssigned.Add(imported.Obj);
                else container.AddError(imported.Obj, string.Join(", ", imported.Errors), ErrorActionTaken.Skip);
            }

            foreach (var f in Floors)
            {
                var imported = f.PopulateFromExportModel(customer, container, new APGFloorAssignment());
                if (imported.Success) model.FloorsAssigned.Add(imported.Obj);
                else container.AddError(imported.Obj, string.Join(", ", imported.Errors), ErrorActionTaken.Skip);

            }
            // Checks the entity's collections after the loops. For example, with the setting on
            // and both of a group's two reader assignments failing and no floors, the group fails
            // with this message.
            if (skipEmpty && model.ReadersAssigned.Count == 0 && model.FloorsAssigned.Count == 0)
            {
                result.AddError($"Skipped APG {Name} that has no importable readers or floors assigned");
            }
            return result;
        }

        /// <summary>
        /// Conflicts are found by partition id and name among records that are not deleted, with
        /// Replace as the action. model.Partition must be set before this is called.
        /// </summary>
        public ReplacementResult<AccessPrivilegeGroup> HasConflict(IQueryable<AccessPrivilegeGroup> models, AccessPrivilegeGroup model)
        {
            return models.ByPartitionAndNameIgnoreDeleted(model.Partition.Id, model.Name, ErrorActionTaken.Replace);
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}

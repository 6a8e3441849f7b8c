/*
 * Holds one set of APB settings so that a Door and a Site can share the same YAML shape during
 * data migration. On export, PopulateFromModel copies the entity's APB fields into these
 * properties. On import, PopulateFromExportModel writes them back onto the target entity in place.
 * Only the Site variants carry ResetDaily and ResetOnHour; for a Door those two stay at the values
 * SetDefaults gave them and are never written to the door. Neither HasConflict overload ever
 * reports a conflict.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using SharpYaml.Serialization;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Linq;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// One class implements export and import for both Door and Site, so it is chosen by the
    /// generic model type and not by any field in the YAML.
    /// </summary>
    public class APBSettings : IExportableObject<Door, APBSettings>, IExportableObject<Site, APBSettings>,
        IImportableObject<Door, APBSettings>,
        IImportableObject<Site, APBSettings>,
        ISupportDefaultValues
    {
        public APBSettings()
        {
            // Defaults are applied at construction, so a key missing from the YAML leaves the
            // value SetDefaults gives rather than an unset property.
            SetDefaults();
        }

        [DefaultValue(false)]
        [YamlMember("enable")]
        public bool Enable { get; set; }

        [DefaultValue(false)]
        [YamlMember("iDC")]
        public bool IgnoreDoorContact { get; set; }

        [DefaultValue(false)]
        [YamlMember("soft")]
        public bool Soft { get; set; }

        [DefaultValue(false)]
        [YamlMember("exSec")]
        public bool ExcludeSecurity { get; set; }

        [DefaultValue(false)]
        [YamlMember("exSup")]
        public bool ExcludeSupervisor { get; set; }

        [DefaultValue(false)]
        [YamlMember("eTimeout")]
        public bool EnableTimeOut { get; set; }

        /// <summary>
        /// Null means no timeout value and passes through unchanged in both directions, whatever
        /// EnableTimeOut says.
        /// </summary>
        [DefaultValue(null)]
        [YamlMember("timeout")]
        public int? TimeOut { get; set; }

        [DefaultValue(false)]
        [YamlMember("reportUser")]
        public bool ReportUserLocation { get; set; }

        [DefaultValue(false)]
        [YamlMember("resetDaily")]
        public bool ResetDaily { get; set; }

        /// <summary>
        /// Filled only from a Site, so a door's export always carries the default 0 here.
        /// </summary>
        [DefaultValue(0)]
        [YamlMember("resetOnHour")]
        public int ResetOnHour { get; set; }

        /// <summary>
        /// Reads only the door entity; the container, logger and service provider are not
        /// consulted.
        /// </summary>
        public APBSettings PopulateFromModel(ContainerExportModel container, Door model,
            ILogger<DataExportUtility> _log,
            IServiceProvider serviceProvider)
        {
            this.Enable = model.EnableAPB;
            this.IgnoreDoorContact = model.APBIgnoreDoorContact;
            this.Soft = model.APBSoft;
            this.ExcludeSecurity = model.APBExcludeSecurity;
            this.ExcludeSupervisor = model.APBExcludeSupervisor;
            this.EnableTimeOut = model.EnableAPBTimeOut;
            this.TimeOut = model.APBTimeOut;
            this.ReportUserLocation = model.APBReportUserLocation;
            return this;
        }


        public APBSettings PopulateFromModel(ContainerExportModel container, Site model,
            ILogger<DataExportUtility> _log,
            IServiceProvider serviceProvider)
        {
            this.Enable = model.EnableAPB;
            this.IgnoreDoorContact = model.APBIgnoreDoorContact;
            this.Soft = model.APBSoft;
            this.ExcludeSecurity = model.APBExcludeSecurity;
            this.ExcludeSupervisor = model.APBExcludeSupervisor;
            this.EnableTimeOut = model.EnableAPBTimeOut;
            this.TimeOut = model.APBTimeOut;
            this.ReportUserLocation = model.APBReportUserLocation;

            // These reset fields are copied for sites only, since the door overload has no
            // equivalent.
            this.ResetDaily = model.ResetAPBDaily;
            this.ResetOnHour = model.ResetAPBOnHour;

            return this;
        }

        /// <summary>
        /// Mutates the passed door directly and returns a result wrapping that same door with no
        /// errors added; ResetDaily and ResetOnHour are ignored for doors.
        /// </summary>
        public IImportableAssignmentResult<Door, APBSettings> PopulateFromExportModel(Customer customer,
            IImportContainer container, Door model)
        {
            var result = new ImportableAssignmentResult<Door, APBSettings>(model);
            model.EnableAPB = this.Enable;
            model.APBIgnoreDoorContact = this.IgnoreDoorContact;
            model.APBSoft = this.Soft;
            model.APBExcludeSecurity = this.ExcludeSecurity;
            model.APBExcludeSupervisor = this.ExcludeSupervisor;
            model.EnableAPBTimeOut = this.EnableTimeOut;
            model.APBTimeOut = this.TimeOut;
            model.APBReportUserLocation = this.ReportUserLocation;
            return result;
        }

        /// <summary>
        /// Always no conflict, so these settings never cause an existing door to be replaced or
        /// skipped.
        /// </summary>
        public ReplacementResult<Door> HasConflict(IQueryable<Door> models, Door model)
        {
            return ReplacementResult<Door>.None();
        }

        /// <summary>
        /// Same copy as the door overload plus the two daily-reset fields.
        /// </summary>
        public IImportableAssignmentResult<Site, APBSettings> PopulateFromExportModel(Customer customer,
            IImportContainer container, Site model)
        {
            var result = new ImportableAssignmentResult<Site, APBSettings>(model);
            model.EnableAPB = this.Enable;
            model.APBIgnoreDoorContact = this.IgnoreDoorContact;
            model.APBSoft = this.Soft;
            model.APBExcludeSecurity = this.ExcludeSecurity;
            model.APBExcludeSupervisor = this.ExcludeSupervisor;
            model.EnableAPBTimeOut = this.EnableTimeOut;
            model.APBTimeOut = this.TimeOut;
            model.APBReportUserLocation = this.ReportUserLocation;
            model.ResetAPBDaily = this.ResetDaily;
            model.ResetAPBOnHour = this.ResetOnHour;
            return result;
        }

        /// <summary>
        /// Always no conflict for sites either.
        /// </summary>
        public ReplacementResult<Site> HasConflict(IQueryable<Site> models, Site model)
        {
            return ReplacementResult<Site>.None();
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}

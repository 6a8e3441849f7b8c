using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ProtectorNet.CommonActors;
using SharpYaml.Serialization;
using UserDescriptionField = ProtectorNet.Db.UserDescriptionField;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Represents a <see cref="UserDescriptionField"/> that can be exported
    /// </summary>
    public class CustomFieldExportModel
        : IExportableObject<UserDescriptionField, CustomFieldExportModel>,
          IImportableObject<UserDescriptionField, CustomFieldExportModel>, ISupportDefaultValues
    {
        /// <summary>
        /// Constructs an instance of <see cref="CustomFieldExportModel"/>
        /// </summary>
        public CustomFieldExportModel()
        {
            // Defaults are applied here, so a field missing "type" imports as Text and one missing
            // "ordr" gets sort order 1.
            SetDefaults();
        }
        /// <summary>
        /// Gets/Sets an ID for this model
        /// </summary>
        [YamlMember("$i")]
        public int Id { get; set; }
        /// <summary>
        /// Gets/Sets the name of the field
        /// </summary>
        [YamlMember("nm")]
        public string Name { get; set; }
        /// <summary>
        /// Gets/Sets the format string of the field.
        /// </summary>
        [YamlMember("format")]
        [DefaultValue(null)]
        public string FormatString { get; set; }
        /// <summary>
        /// Gets/Sets whether or not this field is required.
        /// </summary>
        [YamlMember("req")]
        [DefaultValue(false)]
        public bool Required { get; set; }
        /// <summary>
        /// Gets/Sets the type of the field
        /// </summary>
        [YamlMember("type")]
        [DefaultValue(UserDescriptionType.String)]
        public UserDescriptionType FieldType { get; set; }
        /// <summary>
        /// Gets/Sets the sort order of this field
        /// </summary>
        [YamlMember("ordr")]
        [DefaultValue(1)]
        public int SortOrder { get; set; }
        /// <summary>
        /// Gets/Sets whether or not this field appears in the monitoring application
        /// </summary>
        [YamlMember("mon")]
        [DefaultValue(false)]
        public bool AppearsInMonitoring { get; set; }
        /// <summary>
        /// Gets/Sets the name of the LDAP attribute that is mapped to this custom field
        /// </summary>
        [YamlMember("mapTo")]
        [DefaultValue(null)]
        public string MappedToLDAPField { get; set; }
        /// <summary>
        /// Gets/Sets a set of available options for the custom field (if it is selectable)
        /// </summary>
        [YamlMember("opts")]
        public List<CustomFieldOptionExportModel> Options { get; set; } = new List<CustomFieldOptionExportModel>();
        /// <inheritDoc />
        /// <param name="_log"></param>
        public CustomFieldExportModel PopulateFromModel(ContainerExportModel container, UserDescriptionField model, Microsoft.Extensions.Logging.ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            Id = model.Id;
            this.Name = model.Name;
            this.FormatString = model.FormatString;
            this.Required = model.Mandatory;
            this.FieldType = model.Type;
            this.SortOrder = model.SortOrder;
            this.AppearsInMonitoring = model.AppearsInMonitoring;
            this.MappedToLDAPField = model.MappedToLDAPField;
            // Options are exported only for Selectable fields that have an option list; for any
            // other type "opts" stays an empty list, never null.
            if (model.Type == UserDescriptionType.Dropdown && model.FieldOptions != null)
                model.FieldOptions.ProjectInto(Options, _log, m => new CustomFieldOptionExportModel(), (m, em) => em.PopulateFromModel(container,m, _log, serviceProvider));

            return this;
        }

        /// <inheritDoc />
        public IImportableAssignmentResult<UserDescriptionField, CustomFieldExportModel> PopulateFromExportModel(Db.Customer customer, IImportContainer container, UserDescriptionField model)
        {
            // The Id is not copied onto the entity, so the importing side keeps its own key for
            // the field.
            var assignResult = new ImportableAssignmentResult<UserDescriptionField, CustomFieldExportModel>(model);
            model.Name = Name;
            model.FormatString = FormatString;
            model.Mandatory = Required;
            model.Type = FieldType;
            model.SortOrder = SortOrder;
            model.AppearsInMonitoring = AppearsInMonitoring;
            model.MappedToLDAPField = MappedToLDAPField;
            return assignResult;
        }
        /// <inheritDoc />
        public ReplacementResult<UserDescriptionField> HasConflict(IQueryable<UserDescriptionField> models, UserDescriptionField model)
        {
            // Fields are matched by exact name only, so two exported fields with the same name
            // resolve to the same existing record and the import replaces it.
            return InputReplacementHelpers.ByCustomFilter(models, ErrorActionTaken.Replace, a => a.Name == model.Name);
        }

        /// <inheritDoc/>
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}

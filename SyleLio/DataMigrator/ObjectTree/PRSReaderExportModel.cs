/*
 * Maps a Reader entity to and from its YAML form. It adds reader-specific settings (user action
 * flags, OSDP address and encryption, and up to six panel actions) on top of the shared fields in
 * ReaderExportModelBase. Export first copies the common fields through HandleCommonProperties,
 * then turns each action whose foreign key is set into a nested PanelActionExportModel. Import
 * mirrors this through HandleCommonImportProperties and rebuilds each present action as a new
 * PanelAction tied to the reader's parent panel. HasConflict treats an existing reader in the same
 * panel slot as the one to replace.
 */
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using Microsoft.Extensions.Logging;
using SharpYaml.Serialization;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Security;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using System.Runtime.Versioning;
using System.ComponentModel;
using ProtectorNet.Licensing.Abstract;
using System.ComponentModel.DataAnnotations;
using System.Transactions;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Database;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using ProtectorNet.DateHelpers;

#nullable enable

namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Represents a part of a tree that is used to export/import reader models
    /// </summary>
    public class PRSReaderExportModel : ReaderExportModelBase, IExportableObject<Reader, PRSReaderExportModel>,
        IImportableObject<Reader, PRSReaderExportModel>, ISupportDefaultValues
    {
        public PRSReaderExportModel()
        {
            // Defaults are applied before any field is populated or deserialized in.
            SetDefaults();
        }

        /// <summary>
        /// A flag indicating whether action is disabled
        /// </summary>
        [DefaultValue(false)]
        [YamlMember("actionDisable")]
        public bool UserActionDisable { get; set; }

        /// <summary>
        /// A flag determining whether the action should be fired for only valid users
        /// </summary>
        [DefaultValue(true)]
        [YamlMember("actionValidOnly")]
        public bool ReaderActionValidUserOnly { get; set; }

        /// <summary>
        /// OSDPAddress of the Reader
        /// </summary>
        [YamlMember("osdpAddr")]
        public int? OSDPAddress { get; set; }

        /// <summary>
        /// OSDP encrypts only the data being transmitted
        /// </summary>
        [YamlMember("osdpEncrypt")]
        public bool OSDPEncryptedDataOnly { get; set; }

        /// <summary>
        /// User action model
        /// </summary>
        [DefaultValue(null)]
        [YamlMember("rAction")]
        public PanelActionExportModel? ReaderAction { get; set; }

        /// <summary>
        /// User action model for triple swipe action 0
        /// </summary>
        [DefaultValue(null)]
        [YamlMember("rAction0")]
        public PanelActionExportModel? ReaderAction0 { get; set; }

        /// <summary>
        /// User action model for triple swipe action 1
        /// </summary>
        [DefaultValue(null)]
        [YamlMember("rAction1")]
        public PanelActionExportModel? ReaderAction1 { get; set; }

        /// <summary>
        /// User action model for triple swipe action 2
        /// </summary>
        [DefaultValue(null)]
        [YamlMember("rAction2")]
        public PanelActionExportModel? ReaderAction2 { get; set; }

        /// <summary>
        /// User action model for triple swipe action 3
        /// </summary>
        [DefaultValue(null)]
        [YamlMember("rAction3")]
        public PanelActionExportModel? ReaderAction3 { get; set; }

        /// <summary>
        /// User action model for triple swipe action 4
        /// </summary>
        [DefaultValue(null)]
        [YamlMember("rAction4")]
        public PanelActionExportModel? ReaderAction4 { get; set; }

        public PRSReaderExportModel PopulateFromModel(ContainerExportModel container, Reader model,
            ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            // The common fields come first. The base helper finds Area by searching the
            // container's partitions, then sites, then areas for the reader's AreaId. So that area
            // must already be in the container's tree, or Area ends up null.
            HandleCommonProperties(container, model);

            UserActionDisable = model.UserActionDisable;
            ReaderActionValidUserOnly = model.ReaderActionValidUserOnly;

            // OSDPAddress is nullable and has no DefaultValue attribute, so a null address is
            // exported as null and imported back as null.
            OSDPAddress = model.OSDPAddress;
            OSDPEncryptedDataOnly = model.OSDPEncryptedDataOnly;

            // An action is exported only when its foreign key is set. The matching navigation
            // property is then dereferenced with the null-forgiving operator, so it must be loaded
            // whenever the id has a value. If the id is null, the export field keeps its null
            // default.
            if (model.ReaderActionId.HasValue)
                ReaderAction = new PanelActionExportModel()
                    .PopulateFromModel(container, model.ReaderAction!, _log, serviceProvider);
            // Triple swipe actions 0 to 4 follow the same rule, each into its own nested model.
            if (model.ReaderTSAction0Id.HasValue)
                ReaderAction0 = new PanelActionExportModel()
                    .PopulateFromModel(container, model.ReaderTSAction0!, _log, serviceProvider);

            if (model.ReaderTSAction1Id.HasValue)
                ReaderAction1 = new PanelActionExportModel()
                    .PopulateFromModel(container, model.ReaderTSAction1!, _log, serviceProvider);

            if (model.ReaderTSAction2Id.HasValue)
                ReaderAction2 = new PanelActionExportModel()
                    .PopulateFromModel(container, model.ReaderTSAction2!, _log, serviceProvider);

            if (model.ReaderTSAction3Id.HasValue)
                ReaderAction3 = new PanelActionExportModel()
                    .PopulateFromModel(container, model.ReaderTSAction3!, _log, serviceProvider);

            if (model.ReaderTSAction4Id.HasValue)
                ReaderAction4 = new PanelActionExportModel()
                    .PopulateFromModel(container, model.ReaderTSAction4!, _log, serviceProvider);

            return this;
        }

        public IImportableAssignmentResult<Reader, PRSReaderExportModel>
            PopulateFromExportModel(Customer customer, IImportContainer container, Reader model)
        {
            var result = new ImportableAssignmentResult<Reader, PRSReaderExportModel>(model);

            // Sets CustomerId and the common fields. The area is looked up by its original id
            // through the import container's references, and AreaId is left untouched when no
            // reference is found.
            HandleCommonImportProperties(customer.Id, container, model);

            model.UserActionDisable = UserActionDisable;
            model.ReaderActionValidUserOnly = ReaderActionValidUserOnly;

            model.OSDPAddress = OSDPAddress;
            model.OSDPEncryptedDataOnly = OSDPEncryptedDataOnly;

            // Each present action becomes a new PanelAction whose ParentPanelId comes from
            // model.ParentPanel, so ParentPanel must be assigned on the reader before this runs.
            // Only the nested result's Obj is kept. An absent action leaves the reader's existing
            // action as it was.
            if (ReaderAction != null)
                model.ReaderAction = ReaderAction
                    .PopulateFromExportModel(customer, container, new PanelAction { ParentPanelId = model.ParentPanel.Id })
                    .Obj;

            // Triple swipe actions are rebuilt the same way, one per slot.
            if (ReaderAction0 != null)
                model.ReaderTSAction0 = ReaderAction0
                    .PopulateFromExportModel(customer, container, new PanelAction { ParentPanelId = model.ParentPanel.Id })
                    .Obj;

            if (ReaderAction1 != null)
                model.ReaderTSAction1 = ReaderAction1
                    .PopulateFromExportModel(customer, container, new PanelAction { ParentPanelId = model.ParentPanel.Id })
                    .Obj;

            if (ReaderAction2 != null)
                model.ReaderTSAction2 = ReaderAction2
                    .PopulateFromExportModel(customer, container, new PanelAction { ParentPanelId = model.ParentPanel.Id })
                    .Obj;

            if (ReaderAction3 != null)
                model.ReaderTSAction3 = ReaderAction3
                    .PopulateFromExportModel(customer, container, new PanelAction { ParentPanelId = model.ParentPanel.Id })
                    .Obj;

            if (ReaderAction4 != null)
                model.ReaderTSAction4 = ReaderAction4
                    .PopulateFromExportModel(customer, container, new PanelAction { ParentPanelId = model.ParentPanel.Id })
                    .Obj;

            return result;
        }

        public ReplacementResult<Reader> HasConflict(IQueryable<Reader> models, Reader model)
        {
            // A reader conflicts with an existing one on the same parent panel at the same
            // IndexOnPanel, for example index 1 on panel 12. The match is handled as Replace. Name
            // and description play no part, so a renamed reader in the same slot still replaces
            // the old one.
            return InputReplacementHelpers.ByCustomFilterIgnoreDeleted(
                models,
                ErrorActionTaken.Replace, m =>
                    m.ParentPanelId == model.ParentPanel.Id &&
                    m.IndexOnPanel == model.IndexOnPanel);
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}

/*
 * Converts a user record to and from a YAML-serializable model so users can be exported and
 * imported. Export copies scalar fields, packs the permission flags into a string of letters, and
 * resolves partitions, access groups, custom fields and crisis level against objects the export
 * container already holds instead of building new ones. Import writes those values onto a given
 * User, maps each reference through the container's imported references, and merges child
 * collections without adding duplicate links. HasConflict uses the conflict strategy that
 * PopulateFromExportModel reads from the container settings, so without that earlier call it runs
 * with the Duplicate default. The nested panel-action model follows the same export, import and
 * conflict pattern for per-reader actions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Security;
using SharpYaml.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class UserExportModel : IExportableObject<User, UserExportModel>, IImportableObject<User, UserExportModel>, ISupportDefaultValues
    {
        /// <summary>
        /// SetDefaults runs first, and Partitions is then set to an empty list, so Partitions is
        /// non-null after construction; the export loop adds to it without a null check.
        /// </summary>
        public UserExportModel()
        {
            SetDefaults();
            Partitions = new List<PartitionExportModel>();
        }

        #region Basic properties

        [YamlMember("$i")]
        public int Id { get; set; }
        [YamlMember("fn")]
        public string FirstName { get; set; }
        [YamlMember("ln")]
        public string LastName { get; set; }
        [YamlMember("email")]
        public string Email { get; set; }
        [YamlMember("start")]
        [DefaultValue(null)]
        public DateTime? StartedOn { get; set; }
        [YamlMember("expire")]
        [DefaultValue(null)]
        public DateTime? ExpiresOn { get; set; }
        /// <summary>
        /// Holds one letter per enabled flag, appended in the order used by PopulateFromModel; for
        /// example, a master user who is also disabled exports as "MD".
        /// </summary>
        [YamlMember("perm")]
        [DefaultValue(null)]
        public string PermissionString { get; set; }
        [YamlMember("src")]
        [DefaultValue(ObjectSource.Local)]
        public ObjectSource Source { get; set; }
        [YamlMember("creds")]
        [DefaultValue(null)]
        public List<CardExportModel> Credentials { get; set; }
        [YamlMember("ldapId")]
        [DefaultValue(null)]
        public string LDAPId { get; set; }
        [YamlMember("ldapPath")]
        [DefaultValue(null)]
        public string LDAPPath { get; set; }

        /// <summary>
        /// Import decodes flags with Contains, so each letter must stay distinct or one flag would
        /// turn on another.
        /// </summary>
        private const char PERMISSION_MASTER = 'M';
        private const char PERMISSION_SUPERVISOR = 'S';
        private const char PERMISSION_SECURITY = 'Y';
        private const char PERMISSION_AUTOOPENER = 'A';
        private const char PERMISSION_FIRST_CARD_IN = 'F';
        private const char PERMISSION_TRIPLE_SWIPE = 'T';
        private const char PERMISSION_EMERGENCY_ALARM = 'E';
        private const char PERMISSION_DISABLED = 'D';

        /// <summary>
        /// The flag properties are computed from PermissionString and marked YamlIgnore, so only
        /// the letter string is written; a null or empty string reads as every flag false.
        /// </summary>
        [YamlIgnore]
        public bool IsMaster => !String.IsNullOrEmpty(PermissionString) && PermissionString.Contains(PERMISSION_MASTER);
        [YamlIgnore]
        public bool IsSupervisor => !String.IsNullOrEmpty(PermissionString) && PermissionString.Contains(PERMISSION_SUPERVISOR);
        [YamlIgnore]
        public bool IsSecurity => !String.IsNullOrEmpty(PermissionString) && PermissionString.Contains(PERMISSION_SECURITY);
        [YamlIgnore]
        public bool FirstCardInEnabled => !String.IsNullOrEmpty(PermissionString) && PermissionString.Contains(PERMISSION_FIRST_CARD_IN);
        [YamlIgnore]
        public bool HandicapOpener => !String.IsNullOrEmpty(PermissionString) && PermissionString.Contains(PERMISSION_AUTOOPENER);
        [YamlIgnore]
        public bool CanTripleSwipe => !String.IsNullOrEmpty(PermissionString) && PermissionString.Contains(PERMISSION_TRIPLE_SWIPE);
        [YamlIgnore]
        public bool CanDisengageEmergencyAlarm => !String.IsNullOrEmpty(PermissionString) && PermissionString.Contains(PERMISSION_EMERGENCY_ALARM);
        [YamlIgnore]
        public bool Disabled => !String.IsNullOrEmpty(PermissionString) && PermissionString.Contains(PERMISSION_DISABLED);

        [YamlMember("crisis")]
        public CrisisLevelExportModel CrisisLevel { get; set; }
        [YamlMember("part")]
        public List<PartitionExportModel> Partitions { get; set; }
        [YamlMember("apg")]
        [DefaultValue(null)]
        public List<AccessPrivilegeGroupExportModel> AccessGroups { get; set; }
        [YamlMember("actions")]
        [DefaultValue(null)]
        public List<UserPanelActionExportModel> PanelActions { get; set; }
        [YamlMember("custom")]
        [DefaultValue(null)]
        public Dictionary<string, string> CustomFields { get; set; }

        #endregion


        #region Alt id's

        [YamlMember("aId1")]
        [DefaultValue(null)]
        public string AltId1 { get; set; }
        [YamlMember("aId2")]
        [DefaultValue(null)]
        public string AltId2 { get; set; }

        #endregion

        #region Model POCO converter

        public UserExportModel PopulateFromModel(ContainerExportModel container, User model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {

            Id = model.Id;
            FirstName = model.FirstName;
            LastName = model.LastName;
            Email = model.Email;
            StartedOn = model.StartedOn;
            ExpiresOn = model.ExpiresOn;
            LDAPId = model.LDAPId?.ToString();
            LDAPPath = model.LDAPPath;
            Source = model.UserSource;

            // Reset to an empty string before the appends, so a user with no flags exports ""
            // rather than null.
            PermissionString = String.Empty;
            AltId1 = model.AlternateId1;
            // AltId2 takes the source user's own Id as text, which import then writes to
            // AlternateId2 on the target user.
            AltId2 = model.Id.ToString();

            if (model.IsMaster) PermissionString += PERMISSION_MASTER;
            if (model.IsSupervisor) PermissionString += PERMISSION_SUPERVISOR;
            if (model.IsSecurity) PermissionString += PERMISSION_SECURITY;
            if (model.HandicapOpener) PermissionString += PERMISSION_AUTOOPENER;
            if (model.FirstCardInEnabled) PermissionString += PERMISSION_FIRST_CARD_IN;
            if (model.CanTripleSwipe) PermissionString += PERMISSION_TRIPLE_SWIPE;
            if (model.CanDisengageEmergencyAlarm) PermissionString += PERMISSION_EMERGENCY_ALARM;
            if (model.Disabled) PermissionString += PERMISSION_DISABLED;

            // Each collection is created only when the source has entries, so empty ones stay
            // null. If every card is soft-deleted, Credentials is still created but stays empty.
            if (model.Cards != null && model.Cards.Count > 0) Credentials = new List<CardExportModel>();
            if (model.AccessPrivillegeGroups != null && model.AccessPrivillegeGroups.Count > 0) AccessGroups = new List<AccessPrivilegeGroupExportModel>();
            if (model.CustomFieldValues != null && model.CustomFieldValues.Count > 0) CustomFields = new Dictionary<string, string>();
            if (model.PanelActions != null && model.PanelActions.Count > 0) PanelActions = new List<UserPanelActionExportModel>();

            // The loops that follow run only when the matching source collection had entries,
            // which is also the only case where the target collection was created above.
            foreach (Card cred in model.Cards.Where(a => !a.DeletedOn.HasValue)) Credentials.Add(new CardExportModel().PopulateFromModel(container, cred, _log, serviceProvider));
            // Partitions are not copied; the container's existing export model with the same Id is
            // reused. Partitions the container does not hold are dropped without error.
            foreach (Partition partition in model.Partitions.Select(a => a.Partition).Where(e => !e.DeletedOn.HasValue))
            {
                PartitionExportModel em = container.Partitions.Where(p => p.Id == partition.Id).FirstOrDefault();
                if (em != null) Partitions.Add(em);
            }
            foreach (AccessPrivilegeGroup accessGroup in model.AccessPrivillegeGroups.Select(a => a.AccessPrivilegeGroup).Where(a => !a.DeletedOn.HasValue))
            {
                // Access groups hang off partitions in the container, so every partition's group
                // list is flattened and the first group with a matching Id is taken.
                AccessPrivilegeGroupExportModel apg =
                    container.Partitions.SelectMany(p => p.AccessGroups, (p, apg) => new { p, apg })
                        .Where(a => a.apg.Id == accessGroup.Id).Select(a => a.apg).FirstOrDefault();
                if (apg != null) AccessGroups.Add(apg);
            }
            foreach (UserDescriptionFieldValue customFieldValues in model.CustomFieldValues)
            {
                // Values are keyed by the custom field's Name rather than its Id, which lets
                // import match fields by name on the target side. Values whose field is not in the
                // container are dropped.
                CustomFieldExportModel customExport = container.CustomFields.Where(cf => cf.Id == customFieldValues.DescriptionFieldId).FirstOrDefault();
                if (customExport != null) CustomFields.Add(customExport.Name, customFieldValues.Value);
            }
            foreach (UserReaderPanelAction action in model.PanelActions) PanelActions.Add(new UserPanelActionExportModel().PopulateFromModel(container, action, _log, serviceProvider));

            // Left null when the user's SecurityLevelId matches no crisis level in the container.
            CrisisLevel = container.CrisisLevels.Where(a => a.Id == model.SecurityLevelId).FirstOrDefault();

            return this;
        }

        public IImportableAssignmentResult<User, UserExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, User model)
        {
            // The result wraps the passed-in model, and errors are recorded alongside it; fields
            // are still written to the model even when a reference is missing.
            ImportableAssignmentResult<User, UserExportModel> result = new ImportableAssignmentResult<User, UserExportModel>(model);

            // Enum.TryParse accepts names or numbers, so "Name" or "2" both select Name; on a
            // parse failure the out field receives the enum default, Duplicate.
            if (container.Settings.ContainsKey(SETTING_CONFLICT)) Enum.TryParse(container.Settings[SETTING_CONFLICT], out this.conflictStrategy);
            // Boolean.TryParse sets the field to false when the setting is not "true" or "false".
            if (container.Settings.ContainsKey(SETTING_SKIPUNPRIVILEGED)) Boolean.TryParse(container.Settings[SETTING_SKIPUNPRIVILEGED], out skipUnprivileged);

            model.CustomerId = customer.Id;
            model.FirstName = this.FirstName;
            model.LastName = this.LastName;
            model.Email = this.Email;
            model.StartedOn = this.StartedOn;
            model.ExpiresOn = this.ExpiresOn;
            // Empty or null text gives a null LDAPId; any other text is parsed with the Guid
            // constructor.
            model.LDAPId = String.IsNullOrEmpty(LDAPId) ? null : new Guid?(new Guid(LDAPId));
            model.LDAPPath = this.LDAPPath;

            model.UserSource = this.Source;
            // Every flag is assigned, not just the set ones, so flags missing from the string are
            // cleared on an existing user; for example, "SY" leaves only IsSupervisor and
            // IsSecurity true.
            model.HandicapOpener = PermissionString.Contains(PERMISSION_AUTOOPENER);
            model.Disabled = PermissionString.Contains(PERMISSION_DISABLED);
            model.CanDisengageEmergencyAlarm = PermissionString.Contains(PERMISSION_EMERGENCY_ALARM);
            model.FirstCardInEnabled = PermissionString.Contains(PERMISSION_FIRST_CARD_IN);
            model.IsMaster = PermissionString.Contains(PERMISSION_MASTER);
            model.IsSecurity = PermissionString.Contains(PERMISSION_SECURITY);
            model.IsSupervisor = PermissionString.Contains(PERMISSION_SUPERVISOR);
            model.CanTripleSwipe = PermissionString.Contains(PERMISSION_TRIPLE_SWIPE);

            model.AlternateId1 = AltId1;
            model.AlternateId2 = AltId2;

            if (CrisisLevel != null)
            {
                // The crisis level is matched by its Level number, not its Id: first among
                // imported references, then among all security levels in the database. A miss adds
                // a missing-reference error and leaves SecurityLevelId unchanged.
                SecurityLevel cl = container.References.FindReferenceByOriginalFilter<SecurityLevel>(a => a.Level == CrisisLevel.Level);
                if (cl == null) cl = container.Db.SecurityLevels.FirstOrDefault(e => e.Level == CrisisLevel.Level);
                if (cl == null) result.AddMissingReferenceError<SecurityLevel>(CrisisLevel.Level);
                else model.SecurityLevelId = cl.Id;
            }

            #region Custom Fields

            if (CustomFields != null)
            {
                foreach (KeyValuePair<String, String> cf in CustomFields)
                {
                    // The field is matched by name without regard to case, and only among imported
                    // references; unlike the crisis level, there is no database fallback.
                    UserDescriptionField customField = container.References.FindReferenceByOriginalFilter<UserDescriptionField>(a => a.Name.ToLower() == cf.Key.ToLower());
                    if (customField == null)
                    {
                        result.AddMissingReferenceError<UserDescriptionField>(cf.Key);
                        continue;
                    }
                    string cfValue = cf.Value;
                    // Dropdown values are exported as option ids. If the text parses as an int and
                    // that option was imported, the value is rewritten to the option's new id;
                    // otherwise the original text is kept.
                    if (customField.Type == UserDescriptionType.Dropdown)
                    {
                        Int32 selectedOptionId;
                        if (Int32.TryParse(cf.Value, out selectedOptionId))
                        {
                            UserDescriptionFieldOption selectedOption = container.References.FindReferenceByOriginalId<UserDescriptionFieldOption>(selectedOptionId);
                            if (selectedOption != null) cfValue = selectedOption.Id.ToString();
                        }
                    }
                    // An existing value for a field with the same name is overwritten in place;
                    // otherwise a new value row is linked to the user.
                    UserDescriptionFieldValue customValue = model.CustomFieldValues.FirstOrDefault(e => e.DescriptionField.Name == customField.Name);
                    if (customValue != null) customValue.Value = cfValue;
                    else model.CustomFieldValues.Add(new UserDescriptionFieldValue() { User = model, DescriptionField = customField, Value = cfValue });
                }
            }

            #endregion

            #region Partitions

            // If the reference partition isn't part of the mapping, skip adding it to the user.
            if (Partitions != null)
                foreach (PartitionExportModel pem in Partitions.Where(a => container.PartitionMapping.Keys.Contains(a.Id)))
                {
                    // The partition is found through its exported Id among imported references; an
                    // unmapped Id was already filtered out above, so a miss here is reported as an
                    // error.
                    Partition matchingPartition = container.References.FindReferenceByOriginalId<Partition>(pem.Id);
                    if (matchingPartition == null)
                    {
                        result.AddMissingReferenceError<Partition>(pem.Id);
                        continue;
                    }

                    // The link is added only if the user is not already linked to that partition,
                    // so a repeated import adds no duplicates.
                    if (!model.Partitions.Where(a => a.PartitionId == matchingPartition.Id).Any()) model.Partitions.Add(new UserPartitions() { User = model, Partition = matchingPartition });
                }

            #endregion

            #region Access Privilege Groups

            if (AccessGroups != null)
            {
                foreach (AccessPrivilegeGroupExportModel apgem in AccessGroups)
                {
                    // Groups that were not imported are skipped without an error, unlike
                    // partitions. Existing links to the same group are not added again.
                    AccessPrivilegeGroup matchingapg = container.References.FindReferenceByOriginalId<AccessPrivilegeGroup>(apgem.Id);
                    if (matchingapg != null) if (!model.AccessPrivillegeGroups.Where(a => a.AccessPrivilegeGroupId == matchingapg.Id).Any()) model.AccessPrivillegeGroups.Add(new AccessPrivilegeGroupUsers() { User = model, AccessPrivilegeGroupId = matchingapg.Id });
                }
            }
            // The count includes groups the user already had before this import, so an existing
            // privileged user is not flagged. The flag only adds an error here; the model still
            // keeps its other changes.
            if (skipUnprivileged && model.AccessPrivillegeGroups.Count == 0) result.AddError($"Skipped user {FirstName} {LastName} due to no permissions to mapped partition");

            #endregion

            #region Panel Actions

            if (PanelActions != null)
            {
                // Actions whose reader was not found at export time carry a null Reader and are
                // ignored.
                foreach (UserPanelActionExportModel upaem in PanelActions.Where(e => e.Reader != null))
                {
                    Reader matchingReader = container.References.FindReferenceByOriginalId<Reader>(upaem.Reader.Id);
                    UserReaderPanelAction pa = null;
                    if (matchingReader != null)
                    {
                        // An existing action on the same reader is passed in and updated in place;
                        // a new action is created and added only when none exists.
                        pa = model.PanelActions?.FirstOrDefault(e => e.ReaderId == matchingReader.Id);
                        IImportableAssignmentResult<UserReaderPanelAction, UserPanelActionExportModel> action = upaem.PopulateFromExportModel(customer, container, pa ?? new UserReaderPanelAction());
                        if (!action.Success) result.AddMissingReferenceError<UserReaderPanelAction>();
                        else
                        {
                            if (pa == null) model.PanelActions.Add(action.Obj);
                        }
                    }
                }
            }

            #endregion

            #region Credentials

            if (this.Credentials != null)
            {
                foreach (CardExportModel cred in this.Credentials)
                {
                    // A card matches on site code and number; when the site code is 0 the PIN must
                    // match too. For example, site 0 / card 1234 matches only with the same PIN,
                    // while site 12 / card 1234 matches whatever the PIN is.
                    Card editModel = model.Cards.FirstOrDefault(e => e.SiteCode == cred.SiteCode && e.CardNumber == (int)cred.CardNumber && (e.SiteCode != 0 || e.PinNumber == cred.PinNumber));
                    IImportableAssignmentResult<Card, CardExportModel> cardImportResult = cred.PopulateFromExportModel(customer, container, editModel ?? new Card());
                    if (!cardImportResult.Success)
                    {
                        // A card failure is recorded on the container, not on the user result, so
                        // the user and their other cards still import.
                        container.AddError<Card>(editModel, String.Join(", ", cardImportResult.Errors), ErrorActionTaken.Skip);
                        continue;
                    }
                    // The conflict check runs against all cards in the database. An Error
                    // recommendation adds a user error only under the Duplicate strategy, and
                    // neither Error nor Replace adds the card; any other recommendation adds it.
                    ReplacementResult<Card> replacementResult = cred.HasConflict(container.Db.Cards, cardImportResult.Obj);
                    switch (replacementResult.Reccomendation)
                    {
                        case ErrorActionTaken.Error:
                            if (this.conflictStrategy == ConflictStrategy.Duplicate) result.AddError(replacementResult.ErrorMessage);
                            break;
                        case ErrorActionTaken.Replace:
                            break;
                        default:
                            model.Cards.Add(cardImportResult.Obj);
                            break;
                    }
                }
            }


            #endregion

            return result;
        }

        #endregion

        #region IIImportableObject<Database.User,UserExportModel> members

        /// <summary>
        /// Credentials and Both require every exported credential to resolve to one and the same
        /// active user; any credential with no holder, or held by a different user, clears the
        /// match and stops. For example, two cards both on user 7 match user 7, while cards on
        /// users 7 and 9 match nobody. Both also requires equal first and last names. Name takes
        /// the first non-deleted user with the same names. Duplicate skips straight to the LDAP
        /// lookup.
        /// </summary>
        public ReplacementResult<User> HasConflict(IQueryable<User> models, User model)
        {
            User matchedModel = null;
            switch (conflictStrategy)
            {
                case ConflictStrategy.Credentials:
                case ConflictStrategy.Both:
                    if (Credentials != null)
                    {
                        foreach (CardExportModel cred in Credentials)
                        {
                            // The child collections are loaded so that PopulateFromExportModel can
                            // merge cards, actions, custom values, groups and partitions into the
                            // matched user.
                            User thisMatchedModel = models
                                .FilterSoftDeleted()
                                .Include(a => a.Cards)
                                .Include(a => a.PanelActions).ThenInclude(a => a.PanelAction)
                                .Include(a => a.CustomFieldValues)
                                .Include(a => a.AccessPrivillegeGroups)
                                .Include(a => a.Partitions)
                                .FirstOrDefault(e => e.Cards.Any(f => !f.DeletedOn.HasValue && f.SiteCode == cred.SiteCode && f.CardNumber == (int)cred.CardNumber && (f.SiteCode != 0 || f.PinNumber == cred.PinNumber)));

                            // With no credentials, the loop never runs and matchedModel stays
                            // null, so these strategies fall through to the LDAP lookup.
                            if (thisMatchedModel == null || (matchedModel != null && matchedModel.Id != thisMatchedModel.Id))
                            {
                                matchedModel = null;
                                break;
                            }
                            else matchedModel = thisMatchedModel;
                        }
                    }
                    if (matchedModel != null)
                    {
                        if (this.conflictStrategy == ConflictStrategy.Both && (matchedModel.FirstName != this.FirstName || matchedModel.LastName != this.LastName)) matchedModel = null;
                    }
                    break;
                case ConflictStrategy.Name:
                    matchedModel = models
                        .Include(a => a.Cards)
                        .Include(a => a.PanelActions).ThenInclude(a => a.PanelAction)
                        .Include(a => a.CustomFieldValues)
                        .Include(a => a.AccessPrivillegeGroups).ThenInclude(a => a.AccessPrivilegeGroup)
                        .Include(a => a.Partitions)
                        .FilterSoftDeleted()
                        .FirstOrDefault(e => e.FirstName == FirstName && e.LastName == LastName);
                    break;
            }
            if (matchedModel != null) return ReplacementResult<User>.Replace(matchedModel, true);

            // The fallback matches on LDAP id text and loads the same child collections by path
            // name. A user without an LDAPId never matches, and neither does an export model whose
            // LDAPId is null.
            ReplacementResult<User> userResult = InputReplacementHelpers.ByCustomFilterIgnoreDeleted<User>(models, new String[] { nameof(User.Cards), nameof(User.PanelActions), $"{nameof(User.PanelActions)}.{nameof(UserReaderPanelAction.PanelAction)}", nameof(User.CustomFieldValues), nameof(User.AccessPrivillegeGroups), nameof(User.Partitions) }, ErrorActionTaken.Replace, a =>
            {
                return a.LDAPId.HasValue && a.LDAPId.ToString() == LDAPId;
            });
            // Set on the LDAP result whether or not a user was found.
            userResult.ShouldRerunAssignment = true;
            return userResult;
        }
        #endregion

        #region ISupportDefaultValues implementatio

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults<UserExportModel>(this);
        }

        #endregion



        /// <summary>
        /// Exports a user's action on one reader as a reference to the reader's export model plus
        /// the exported panel action.
        /// </summary>
        public class UserPanelActionExportModel : IExportableObject<UserReaderPanelAction, UserPanelActionExportModel>, IImportableObject<UserReaderPanelAction, UserPanelActionExportModel>, ISupportDefaultValues
        {
            public UserPanelActionExportModel()
            {
                SetDefaults();
            }

            [YamlMember("rdr")]
            public ReaderExportModelBase Reader { get; set; }
            [YamlMember("exec")]
            public PanelActionExportModel Action { get; set; }

            public UserPanelActionExportModel PopulateFromModel(ContainerExportModel container, UserReaderPanelAction model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
            {
                // The reader is found by searching every panel of every partition in the
                // container; it stays null when the reader was not exported, and import then skips
                // the entry.
                Reader = container.Partitions.SelectMany(p => p.Panels, (p, pa) => new { p, pa })
                    .SelectMany(a => a.pa.Readers, (a, r) => new { a, r })
                    .Where(a => a.r.Id == model.ReaderId).Select(a => a.r).FirstOrDefault();
                Action = new PanelActionExportModel().PopulateFromModel(container, model.PanelAction, _log, serviceProvider);
                return this;
            }

            public IImportableAssignmentResult<UserReaderPanelAction, UserPanelActionExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, UserReaderPanelAction model)
            {
                ImportableAssignmentResult<UserReaderPanelAction, UserPanelActionExportModel> result = new ImportableAssignmentResult<UserReaderPanelAction, UserPanelActionExportModel>(model);
                // Callers filter out null readers first. If the reader was not imported, the
                // result comes back with no errors and the model is left unchanged.
                Reader matchingReader = container.References.FindReferenceByOriginalId<Reader>(Reader.Id);
                if (matchingReader != null)
                {
                    model.ReaderId = matchingReader.Id;
                    // A new PanelAction, parented to the matched reader's panel, is always built;
                    // the model's existing action is replaced rather than edited.
                    IImportableAssignmentResult<PanelAction, PanelActionExportModel> panelAction = Action.PopulateFromExportModel(customer, container, new PanelAction() { ParentPanelId = matchingReader.ParentPanel.Id });
                    if (panelAction.Success) model.PanelAction = panelAction.Obj;
                    else result.AddMissingReferenceError<PanelAction>(Action.Id);
                }
                return result;
            }
            /// <summary>
            /// An existing row with the same panel action, reader and user is reported with the
            /// Skip recommendation.
            /// </summary>
            public ReplacementResult<UserReaderPanelAction> HasConflict(IQueryable<UserReaderPanelAction> models, UserReaderPanelAction model)
            {
                return InputReplacementHelpers.ByCustomFilter<UserReaderPanelAction>(models, ErrorActionTaken.Skip, a => a.PanelActionId == model.PanelAction.Id && a.ReaderId == model.ReaderId && a.UserId == model.User.Id);
            }

            #region ISupportDefaultValues implementatio

            public void SetDefaults()
            {
                DefaultsModelManager.SetToDefaults<UserPanelActionExportModel>(this);
            }

            #endregion
        }
        /// <summary>
        /// Stored per instance and set only by PopulateFromExportModel from the USER_CONFLICT
        /// setting; it defaults to Duplicate.
        /// </summary>
        private ConflictStrategy conflictStrategy = ConflictStrategy.Duplicate;
        private const string SETTING_CONFLICT = "USER_CONFLICT";
        /// <summary>
        /// Set from the USER_SKIPUNPRIVILEGED setting; when true, a user left with no access groups
        /// gets an error.
        /// </summary>
        private Boolean skipUnprivileged = false;
        private const string SETTING_SKIPUNPRIVILEGED = "USER_SKIPUNPRIVILEGED";

        /// <summary>
        /// Explicit numbers let the setting be given as a name or a digit; Duplicate does no
        /// credential or name matching, leaving only the LDAP lookup.
        /// </summary>
        public enum ConflictStrategy { Duplicate = 0, Credentials = 1, Name = 2, Both = 3 }
    }
}

/*
 * Converts an action plan between its database entity and its YAML form. On export the stored
 * contents are decrypted with the customer's key and the plan's salt, and written as plain text.
 * On import, record ids embedded in that text are rewritten to the ids the records received in the
 * target database. The text is then encrypted again with a new salt and the target customer's key.
 * Other fields are copied directly, and the creation time is set to the time of import.
 */
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using ProtectorNet.Security;
using SharpYaml.Serialization;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class ActionPlanExportModel : IExportableObject<ActionPlan, ActionPlanExportModel>,
        IImportableObject<ActionPlan, ActionPlanExportModel>,
        ISupportDefaultValues
    {
        /// <summary>
        /// Matches quoted fragments such as "readerId":42, capturing the name before Id ("reader")
        /// and the digits ("42").
        /// </summary>
        private readonly Regex parameterExtracterRegex = new Regex(@"\""(?<RefName>[a-zA-z]{0,1}[a-zA-z0-9]{1,})Id\""\:(?<Id>[0-9]{1,})");

        public ActionPlanExportModel()
        {
            SetDefaults();
        }

        [YamlMember("$i")] public int Id { get; set; }
        [YamlMember("nm")] public string Name { get; set; }
        /// <summary>
        /// Holds the decrypted text, or null when export could not decrypt it.
        /// </summary>
        [YamlMember("content")] public string Contents { get; set; }
        [YamlMember("desc"), DefaultValue(null)] public string? Description { get; set; }
        [YamlMember("type")] public ActionPlanType PlanType { get; set; }
        [YamlMember("hs")] public bool HighSecurity { get; set; }

        public ActionPlanExportModel PopulateFromModel(ContainerExportModel container, ActionPlan model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            Id = model.Id;
            Name = model.Name;

            if (!String.IsNullOrEmpty(model.Contents))
            {
                try
                {
                    // The key is the customer's AKey bytes read as ASCII, and the salt is used in
                    // its string form. Both must match the values used when the text was
                    // encrypted.
                    Contents = RijndaelEncrypter.Decrypt(model.Contents, Encoding.ASCII.GetString(model.Customer.AKey), model.Salt.ToString()!);
                }
                catch (FormatException ex)
                {
                    // Only a FormatException is caught here; the plan is still exported without
                    // contents, and any other exception stops the export. The null-conditional
                    // call allows a null logger.
                    _log?.LogError(ex, "Contents of action plan {Id} '{Name}' could not be decrypted and were not exported.", model.Id, model.Name);
                    Contents = null;
                }
            }

            Description = model.Description;
            PlanType = model.PlanType;
            HighSecurity = model.HighSecurity;

            return this;
        }

        public IImportableAssignmentResult<ActionPlan, ActionPlanExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, ActionPlan model)
        {
            var result = new ImportableAssignmentResult<ActionPlan, ActionPlanExportModel>(model);

            model.Name = Name;
            model.Description = Description;
            model.PlanType = PlanType;
            model.HighSecurity = HighSecurity;
            // The creation time is not taken from the source; every imported plan gets the current
            // UTC time.
            model.CreatedOn = DateTime.UtcNow;

            // With no contents, the entity's Contents and Salt are left as they were.
            if (!String.IsNullOrEmpty(Contents))
            {
                // Ids are rewritten before encryption, and a new salt is drawn for every import,
                // so the stored ciphertext never equals the source's.
                var salt = CyvonixSecurityProvider.GetSalt();
                var processedContents = ProcessContents(container, Contents);
                
                model.Salt = salt;
                model.Contents = RijndaelEncrypter.Encrypt(Encoding.ASCII.GetBytes(processedContents), Encoding.ASCII.GetString(customer.AKey), salt.ToString());
            }

            return result;
        }

        public ReplacementResult<ActionPlan> HasConflict(IQueryable<ActionPlan> models, ActionPlan model)
        {
            return models.ByPartitionAndNameIgnoreDeleted(model.Partition.Id, model.Name, ErrorActionTaken.Replace);
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }

        /// <summary>
        /// Rewrites every matched id with the id from the container's reference map. Unresolved ids
        /// become -1, and so do names not listed in the switch; for example, "fooId":9 becomes
        /// "fooId":-1.
        /// </summary>
        private string ProcessContents(IImportContainer container, string? contents) 
        {
            var retval = new StringBuilder(contents);
            // Matches are processed from the end of the text backwards, so a replacement of a
            // different length does not move the positions of matches not yet handled. For
            // example, if "userId":5 at index 10 became 123 first, a later match at index 30 would
            // shift by two.
            var results = parameterExtracterRegex.Matches(contents!).OfType<Match>().OrderByDescending(a => a.Index);

            foreach (var match in results)
            {
                var refType = match.Groups["RefName"].Value;
                // A digit string beyond the int range throws OverflowException, which ends the
                // import of this plan.
                var id = int.Parse(match.Groups["Id"].Value);

                int newId = -1;

                // Lower-casing the captured name means "UserId" and "userId" both reach the user
                // case.
                switch(refType.ToLower())
                {
                    case "user":
                        {
                            var record = container.References.FindReferenceByOriginalId<User>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "accessprivilegegroup":
                        {
                            var record = container.References.FindReferenceByOriginalId<AccessPrivilegeGroup>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "panel":
                        {
                            var record = container.References.FindReferenceByOriginalId<HardwarePanel>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "door":
                        {
                            var record = container.References.FindReferenceByOriginalId<DoorBase>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "reader":
                        {
                            var record = container.References.FindReferenceByOriginalId<Reader>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "floor":
                        {
                            var record = container.References.FindReferenceByOriginalId<Floor>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "elevator":
                        {
                            var record = container.References.FindReferenceByOriginalId<Elevator>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "input":
                        {
                            var record = container.References.FindReferenceByOriginalId<PanelInputConfiguration>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "output":
                        {
                            var record = container.References.FindReferenceByOriginalId<PanelRelayConfiguration>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "crisislevel":
                        {
                            var record = container.References.FindReferenceByOriginalId<SecurityLevel>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "camera":
                        {
                            var record = container.References.FindReferenceByOriginalId<Camera>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "site":
                        {
                            var record = container.References.FindReferenceByOriginalId<Site>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "customfield":
                        {
                            var record = container.References.FindReferenceByOriginalId<UserDescriptionField>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "area":
                        {
                            var record = container.References.FindReferenceByOriginalId<Area>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "card":
                        {
                            var record = container.References.FindReferenceByOriginalId<Card>(id);
                            newId = (record != null) ? record.Id : -1;
                        }
                        break;
                    case "cameraintegrator":
                        {
                            var record = container.References.FindReferenceByOriginalId<CameraIntegrator>(id);
                            newId = record != null ? record.Id : -1;
                        }
                        break;
                }
                // The replacement is limited to the span of the Id group, so only that number
                // changes, for example "panelId":12 becoming "panelId":305 when panel 12 was
                // imported as 305.
                retval.Replace(match.Groups["Id"].Value, newId.ToString(), match.Groups["Id"].Index, match.Groups["Id"].Length);
            }

            return retval.ToString();
        }
    }
}

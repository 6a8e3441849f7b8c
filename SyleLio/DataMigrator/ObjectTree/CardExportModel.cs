/*
 * Maps a Card entity to and from a flat YAML record with short keys, and decides how an imported
 * card collides with existing cards. PopulateFromModel copies entity fields out for export.
 * PopulateFromExportModel writes them back on import and stamps the importing customer.
 * HasConflict then picks none, replace or error. Two private MapCredentialType overloads translate
 * between the nested CredenialType enum and CommonActors.CredentialType, and both fall back to
 * CardAndPin for values they do not list.
 */
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using SharpYaml.Serialization;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using System.ComponentModel;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Represents a part of a tree that is used to export/import card models
    /// </summary>
    public class CardExportModel : IExportableObject<Card, CardExportModel>, IImportableObject<Card, CardExportModel>, ISupportDefaultValues
    {
        public CardExportModel()
        {
            // Defaults are applied before any field is copied or deserialized in, so every new
            // instance starts from what DefaultsModelManager sets.
            SetDefaults();
        }

        /// <summary>
        /// Numeric identifier of the model
        /// </summary>
        [YamlMember("$i")]
        public int Id { get; set; }

        /// <summary>
        /// Card holder
        /// </summary>
        [YamlMember("name")]
        [DefaultValue("")]
        public string Name { get; set; }

        /// <summary>
        /// Site code as an unsigned value
        /// </summary>
        [DefaultValue(0)]
        [YamlMember("site")]
        public int SiteCode { get; set; }

        /// <summary>
        /// Card number as an unsigned value
        /// </summary>
        [DefaultValue(0u)]
        [YamlMember("card")]
        public uint CardNumber { get; set; }

        /// <summary>
        /// Pin number as a signed value (in the same way that all other controller
        /// values are stored)
        /// </summary>
        [DefaultValue(0)]
        [YamlMember("pin")]
        public int PinNumber { get; set; }

        /// <summary>
        /// Stored as the nested CredenialType rather than the entity's enum. MapCredentialType
        /// converts between the two, and the entity's PinOnly becomes Pin here.
        /// </summary>
        [DefaultValue(CredenialType.CardAndPin)]
        [YamlMember("type")]
        public CredenialType CredentialType { get; set; }

        [DefaultValue(ObjectSource.Local)]
        [YamlMember("src")]
        public ObjectSource Source { get; set; }

        [DefaultValue(false)]
        [YamlMember("disable")]
        public bool Disabled { get; set; }

        public CardExportModel PopulateFromModel(ContainerExportModel container, Card model, ILogger<DataExportUtility> _log,
            IServiceProvider serviceProvider)
        {
            // The entity id is exported, but PopulateFromExportModel does not copy it back to the
            // entity.
            Id = model.Id;

            Name = model.Name;
            CardNumber = model.UnsignedCardNumber;
            PinNumber = model.PinNumber;
            SiteCode = model.SiteCode;
            Disabled = model.Disabled;
            Source = model.CardSource;
            CredentialType = MapCredentialType(model.CredentialType);

            return this;
        }

        public IImportableAssignmentResult<Card, CardExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, Card model)
        {
            var result = new ImportableAssignmentResult<Card, CardExportModel>(model);

            model.Name = Name;
            model.UnsignedCardNumber = CardNumber;
            model.PinNumber = PinNumber;
            model.SiteCode = SiteCode;
            model.Disabled = Disabled;
            model.CardSource = Source;
            // CustomerId comes from the importing customer, not from the file.
            model.CustomerId = customer.Id;
            // PinOnly is derived, not stored: it is true only for Pin. For example, type Pin gives
            // PinOnly = true and CredentialType = PinOnly, while QRCode gives PinOnly = false.
            model.PinOnly = CredentialType == CredenialType.Pin;
            model.CredentialType = MapCredentialType(CredentialType);

            return result;
        }

        public ReplacementResult<Card> HasConflict(IQueryable<Card> models, Card model)
        {
            // A match needs equal SiteCode and CardNumber, and when the incoming site code is 0
            // the PIN must match too. For example, site 0, card 100, pin 1234 conflicts only with
            // 0/100/1234, while site 7, card 100 conflicts with any 7/100 whatever its PIN.
            // Soft-deleted rows are filtered out and the first match is taken.
            var qItem = models.Where(a => a.SiteCode == model.SiteCode && a.CardNumber == model.CardNumber && (
                        model.SiteCode != 0 || model.PinNumber == a.PinNumber))
                    .FilterSoftDeleted()
                    .FirstOrDefault();

            if (qItem == null)
                return ReplacementResult<Card>.None();

            // A match owned by the same user is replaced. A match owned by another user is an
            // error whose message is formatted with that user's id.
            if (qItem.UserId == model.UserId)
                return ReplacementResult<Card>.Replace(qItem);

            return ReplacementResult<Card>.Error(qItem, string.Format(Validation.CardConflict, qItem.UserId));
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }

        /// <summary>
        /// Any entity value outside the four listed is exported as CardAndPin.
        /// </summary>
        private CredenialType MapCredentialType(CommonActors.CredentialType credentialType)
        {
            switch (credentialType)
            {
                case CommonActors.CredentialType.CardAndPin:
                    return CredenialType.CardAndPin;
                case CommonActors.CredentialType.PinOnly:
                    return CredenialType.Pin;
                case CommonActors.CredentialType.STIDGreen:
                    return CredenialType.STIDGreen;
                case CommonActors.CredentialType.QRCode:
                    return CredenialType.QRCode;
                default:
                    return CredenialType.CardAndPin;
            }
        }

        /// <summary>
        /// Reverse mapping used on import, where anything unlisted also becomes CardAndPin.
        /// </summary>
        private CommonActors.CredentialType MapCredentialType(CredenialType credenialType)
        {
            switch (credenialType)
            {
                case CredenialType.CardAndPin:
                    return CommonActors.CredentialType.CardAndPin;
                case CredenialType.Pin:
                    return CommonActors.CredentialType.PinOnly;
                case CredenialType.STIDGreen:
                    return CommonActors.CredentialType.STIDGreen;
                case CredenialType.QRCode:
                    return CommonActors.CredentialType.QRCode;
                default:
                    return CommonActors.CredentialType.CardAndPin;
            }
        }

        public enum CredenialType
        {
            CardAndPin = 0,
            Pin = 1,
            STIDGreen = 2,
            QRCode = 3,
        }
    }
}

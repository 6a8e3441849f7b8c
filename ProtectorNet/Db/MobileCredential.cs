/*
 * Holds the phone-side state of a credential that is keyed one-to-one to a Card. CardId is both
 * the primary key and the foreign key, so each card has at most one such row, and the row cannot
 * exist without its card. The row keeps registration data, the ids and generation times of issued
 * refresh and access tokens, device details and language, BLE values, push and VoIP tokens for
 * intercom invites, and visitor-pass settings together with the linked visitor access links.
 * Because the class is a DataContract, only members marked DataMember are serialized. The
 * registration key and expiry are explicitly excluded, and so are the token fields, push tokens,
 * visitor settings and links, which carry no DataMember. The registration key and both BLE fields
 * are also marked IgnorePanelChange.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.PanelChangeTracker;

namespace ProtectorNet.Db
{
    /// <summary>
    ///     database class for holding mobile credential information
    /// </summary>
    [Serializable]
    [DataContract]
    public class MobileCredential
    {
        #region Misc Properties (concrete)

        /// <inheritdoc />
        [DataMember]
        [ForeignKey("Card")]
        [Key]
        public Int32 CardId { get; set; }

        /// <summary>
        /// Gets the registration key.
        /// </summary>
        /// <value>
        /// The registration key.
        /// </value>
        [IgnoreDataMember]
        [IgnorePanelChange]
        public String RegistrationKey { get; set; }

        /// <summary>
        /// Gets the registration expiry.
        /// </summary>
        /// <value>
        /// The registration expiry.
        /// </value>
        [IgnoreDataMember]
        public DateTime? RegistrationExpiry { get; set; }

        /// <summary>
        ///     Gets or sets the refresh token identifier.
        /// </summary>
        /// <value>
        ///     The refresh token identifier.
        /// </value>
        public String RefreshTokenId { get; set; }

        /// <summary>
        ///     Gets or sets the last refresh.
        /// </summary>
        /// <value>
        ///     The last refresh.
        /// </value>
        public DateTime? LastRefreshGeneration { get; set; }

        /// <summary>
        ///     Gets or sets the access token identifier.
        /// </summary>
        /// <value>
        ///     The access token identifier.
        /// </value>
        public String AccessTokenId { get; set; }

        /// <summary>
        ///     Gets or sets the last access.
        /// </summary>
        /// <value>
        ///     The last access.
        /// </value>
        public DateTime? LastAccessGeneration { get; set; }

        /// <summary>
        ///     Gets or sets the device identifier.
        /// </summary>
        /// <value>
        ///     The device identifier.
        /// </value>
        [DataMember]
        public String DeviceId { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance has an unused visitor credential.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has visitor access link; otherwise, <c>false</c>.
        /// </value>
        public Boolean HasVisitorAccessLink { get; set; }

        /// <summary>
        ///     Gets or sets the visitor pass maximum duration.
        /// </summary>
        /// <value>
        ///     The visitor pass maximum duration.
        /// </value>
        public Single? VisitorPassMaxDuration { get; set; }

        /// <summary>
        ///     Gets or sets the type of the device.
        /// </summary>
        /// <value>
        ///     The type of the device.
        /// </value>
        [DataMember]
        public String DeviceType { get; set; }

        /// <summary>
        ///     Gets or sets the language.
        /// </summary>
        /// <value>
        ///     The language.
        /// </value>
        [DataMember]
        public String Language { get; set; }

        /// <summary>
        /// Gets the credential create date.
        /// </summary>
        /// <value>
        /// The credential create date.
        /// </value>
        [DataMember]
        public DateTime CreatedOn { get; set; }

        /// <summary>
        ///     Gets or sets the BLE credential pay load.
        /// </summary>
        /// <value>
        ///     The BLE credential pay load.
        /// </value>
        [DataMember]
        [IgnorePanelChange]
        public String WaveBLECredentialPayLoad { get; set; }

        /// <summary>
        ///     Gets or sets the wave BLERS232 device identifier.
        /// </summary>
        /// <value>
        ///     The wave BLERS232 device identifier.
        /// </value>
        [DataMember]
        [IgnorePanelChange]
        public String WaveBLEDeviceId { get; set; }

        /// <summary>
        ///     Gets or sets the push token used as destination for intercom invites.
        /// </summary>
        /// <value>
        ///     The push token.
        /// </value>
        public String PushToken { get; set; }

        /// <summary>
        ///     Gets or sets the voip push token used as destination for intercom invites made via local pairing.
        /// </summary>
        /// <value>
        ///     The voip push token.
        /// </value>
        public String VoipToken { get; set; }

        #endregion

        #region Misc properties (navigational, reference)

        /// <summary>
        ///     Gets the <see cref="Card" /> of the cred.
        /// </summary>
        /// <value>
        ///     The card.
        /// </value>
        [IgnoreDataMember]
        public virtual Card Card { get; set; }

        /// <summary>
        /// Gets or sets a collection of visitor access links associated with this card.
        /// </summary>
        public virtual ICollection<VisitorAccessLink> VisitorAccessLinks { get; set; }

        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="MobileCredential" /> class.
        /// </summary>
        public MobileCredential()
        {
            // The constructor gives every new credential an empty, non-null VisitorAccessLinks
            // list, so links can be added before the entity is first saved. It sets nothing else,
            // so CreatedOn stays at DateTime.MinValue and every nullable field stays null until
            // the caller fills it. Entity Framework replaces or fills the list when it loads the
            // related links.
            VisitorAccessLinks = new List<VisitorAccessLink>();
        }
    }
}

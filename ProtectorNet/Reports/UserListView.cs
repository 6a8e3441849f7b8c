/*
 * Defines the row shapes returned by the user list and users reports. Both inherit the custom
 * field collection and build the display name from last and first name. Both carry role flags,
 * working dates, access groups, partition ids, crisis level and user source. Only UserListView
 * adds card, PIN and credential data and a per-card disabled flag.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Reports
{
    public class UserListView: HasCustomFields
    {
        public int UserId { get; set; }
        /// <summary>
        /// Always "Last, First"; a null part becomes empty text, so a user with only a last name
        /// shows with a trailing ", ".
        /// </summary>
        public string Name { get => LastName + ", " + FirstName; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public DateTime? StartWorkingDate { get; set; }
        public DateTime? LastWorkingDate { get; set; }
        public bool IsMaster { get; set; }
        public bool IsSupervisor { get; set; }
        public bool IsSecurity { get; set; }
        public bool AutoOpenerEnabled { get; set; }
        public bool FirstCardInEnabled { get; set; }
        public bool CanTripleSwipe { get; set; }
        public CredentialType credentialType { get; set; }
        public int SiteCode { get; set; }
        public int SignedCardNumber { get; set; }
        /// <summary>
        /// The card number is stored signed and formatted by credential type. Csn credentials show
        /// the signed value as uppercase hexadecimal; all others are reinterpreted as unsigned
        /// 32-bit decimal, so high values stay positive. For example, -1 gives "4294967295" for a
        /// non-Csn card and "FFFFFFFF" for Csn, and 255 gives "255" or "FF".
        /// </summary>
        public string CardNumber => credentialType != CredentialType.Csn ? ((UInt32)SignedCardNumber).ToString() : SignedCardNumber.ToString("X");
        public string PinNumber { get; set; }
        public bool CanDisengageEmergencyAlarm { get; set; }

        public bool CardDisabled { get; set; }
        public bool UserDisabled { get; set; }
        public IEnumerable<string> AccessGroups { get; set; }
        public IEnumerable<CredentialView> Credentials { get; set; }
        public IEnumerable<int> Partitions { get; set; }
        public string CrisisLevel { get; set; }
        public CommonActors.ObjectSource UserSource { get; set; }
        /// <summary>
        /// Credentials hold their card number as ready-made text, so the formatting above is not
        /// applied to them.
        /// </summary>
        public class CredentialView
        {
            public int Id { get; set; }
            public string CardNumber { get; set; }
            public string PinNumber { get; set; }
        }
    }
    public class UsersView : HasCustomFields
    {
        public int UserId { get; set; }
        public string Name { get => LastName + ", " + FirstName; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public DateTime? StartWorkingDate { get; set; }
        public DateTime? LastWorkingDate { get; set; }
        public bool IsMaster { get; set; }
        public bool IsSupervisor { get; set; }
        public bool IsSecurity { get; set; }
        public bool AutoOpenerEnabled { get; set; }
        public bool FirstCardInEnabled { get; set; }
        public bool CanTripleSwipe { get; set; }
        public bool CanDisengageEmergencyAlarm { get; set; }
        public bool UserDisabled { get; set; }
        public IEnumerable<string> AccessGroups { get; set; }
        public IEnumerable<int> Partitions { get; set; }
        public string CrisisLevel { get; set; }
        public CommonActors.ObjectSource UserSource { get; set; }
    }
}

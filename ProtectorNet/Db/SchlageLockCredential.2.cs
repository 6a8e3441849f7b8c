using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Credential sent to a lock; the NotMapped fields are filled in at runtime and never saved.
    /// </summary>
    [DataContract]
    public class SchlageLockCredential
    {
        public int Id { get; set; }

        //1-79999 for user account access codes
        [DataMember]
        public string CredentialString { get; set; }

        //StartTime of a credential restricted by create date
        [DataMember]
        public string StartTime { get; set; }

        //EndTime of a credential restricted by create date
        [DataMember]
        public string EndTime { get; set; }

        //user role for all schlage users
        [DataMember]
        public string Role { get; set; }

        [DataMember]
        public bool HandicapOpener { get; set; }

        //serial number of schlage lock
        [DataMember]
        public string LockSerialNumber { get; set; }

        //Dynamic property.  Index of the credential.
        [NotMapped]
        [DataMember]
        public int CredentialScheduleNumber { get; set; }

        //Dynamic property to sort list of credentials regardless of type (card or code) for display in a table
        [NotMapped]
        public string SortingString { get; set; }

        [DataMember]
        public int UserId { get; set; }

        /// <summary>
        /// Zero when the credential has no card or time zone.
        /// </summary>
        [DataMember]
        public int CardId { get; set; }

        [DataMember]
        public int TimeZoneId { get; set; }

    }
}

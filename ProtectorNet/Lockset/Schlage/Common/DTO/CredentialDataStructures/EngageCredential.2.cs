/*
 * Models the nested credential database payload. EngageCredential wraps a DatabaseBlock under the
 * key "db". That block gathers a UserRecordBlock, lists of schedules, holidays and auto-unlock
 * entries, and a next-version timestamp string. UserRecordBlock splits user changes into a
 * delete-all value, a delete list, and separate update and add lists of UserRecord. Every type
 * here is a data contract, so only properties marked DataMember reach the serialized form.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.CredentialDataStructures
{
    [DataContract]
    public class EngageCredential
    {
        [DataMember(Name = "db")]
        public DatabaseBlock DB { get; set; }
    }

    [DataContract]
    public class DatabaseBlock
    {
        [DataMember(Name = "usrRcrd")]
        public UserRecordBlock UserRecord { get; set; }

        [DataMember(Name = "schedules")]
        public List<CredentialScheduleBlock> Schedules { get; set; }

        [DataMember(Name = "holidays")]
        public List<HolidayBlock> Holidays { get; set; }

        [DataMember(Name = "autoUnlock")]
        public List<AutoUnlockBlock> AutoUnlock { get; set; }

        [DataMember(Name = "nxtDbVerTS")]
        public string NextDbVerTS { get; set; }
    }

    [DataContract]
    public class UserRecordBlock
    {
        /// <summary>
        /// DeleteAll is an int rather than a bool, so it serializes as a number.
        /// </summary>
        [DataMember(Name = "deleteAll")]
        public int DeleteAll { get; set; }

        [DataMember(Name = "delete")]
        public List<UserDeleteRecord> Delete { get; set; }

        [DataMember(Name = "update")]
        public List<UserRecord> Update { get; set; }

        [DataMember(Name = "add")]
        public List<UserRecord> Add { get; set; }
    }

    [DataContract]
    public class HolidayBlock
    {
        [DataMember(Name = "strtDtTm")]
        public string StartDateTime { get; set; }

        [DataMember(Name = "endDtTm")]
        public string EndDateTime { get; set; }

        [DataMember(Name = "action")]
        public string Action { get; set; }
    }

    [DataContract]
    public class UserRecord
    {
        [DataMember(Name = "usrID")]
        public int UserId { get; set; }

        [DataMember(Name = "adaEn")]
        public int ADAEnable { get; set; }

        [DataMember(Name = "fnctn")]
        public string Function { get; set; }

        /// <summary>
        /// CredentialSchedule is a list of ints, not embedded CredentialScheduleBlock objects.
        /// </summary>
        [DataMember(Name = "crSch")]
        public List<int> CredentialSchedule { get; set; }

        [DataMember(Name = "actDtTm")]
        public string ActivationDateTime { get; set; }

        [DataMember(Name = "expDtTm")]
        public string ExpirationDateTime { get; set; }

        [DataMember(Name = "primeCr")]
        public string PrimeCredentials { get; set; }

        [DataMember(Name = "prCrTyp")]
        public string PrimeCredentialType { get; set; }

        [DataMember(Name = "scndCrTyp")]
        public string SecondaryCredentialType { get; set; }

        /// <summary>
        /// SortingHelper has no DataMember, so data-contract serialization skips it and it never
        /// appears in the payload.
        /// </summary>
        public string SortingHelper { get; set; }
    }

    [DataContract]
    public class UserDeleteRecord
    {
        [DataMember(Name = "primeCr")]
        public string PrimeCredentials { get; set; }

        [DataMember(Name = "prCrTyp")]
        public string PrimeCredentialType { get; set; }

        /// <summary>
        /// UserId has no DataMember here, so a serialized delete record carries only its prime
        /// credential and that credential's type.
        /// </summary>
        public int UserId { get; set; }
    }
}

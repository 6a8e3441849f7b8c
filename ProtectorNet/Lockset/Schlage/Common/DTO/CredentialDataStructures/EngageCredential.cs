/*
 * Models the JSON body of a lock database update. EngageCredential wraps one DatabaseBlock, which
 * groups user-record changes, credential schedules, holidays and auto-unlock entries under the
 * short wire keys set by DataMember. Every class opts in with DataContract, so only members marked
 * DataMember are written and the rest stay in memory. DatabaseBlock and UserRecordBlock start each
 * list empty, so callers can append to it without creating it first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.CredentialDataStructures
{
    [DataContract]
    public class CredentialScheduleBlock
    {
        /// <summary>
        /// IgnoreDataMember keeps this out of the wire body, so it exists only in memory.
        /// </summary>
        [IgnoreDataMember]
        public int Index { get; set; }

        /// <summary>
        /// Starts as null, unlike the lists in DatabaseBlock, so it must be assigned before items
        /// are added.
        /// </summary>
        [DataMember(Name = "days")]
        public List<string> Days { get; set; } = null;

        [DataMember(Name = "strtHr")]
        public int StartHour { get; set; }

        [DataMember(Name = "strtMn")]
        public int StartMin { get; set; }

        [DataMember(Name = "lngth")]
        public int Length { get; set; }
    }



    [DataContract]
    public class EngageCredential
    {
        [DataMember(Name = "db")]
        public DatabaseBlock DB { get; set; }
    }


    [DataContract]
    public class DatabaseBlock
    {
        [DataMember(Name = "nxtDbVerTS")]
        public string NextDbVerTS { get; set; } = null;

        [DataMember(Name = "usrRcrd")]
        public UserRecordBlock UserRecord { get; set; } = new UserRecordBlock();

        [DataMember(Name = "schedules")]
        public List<CredentialScheduleBlock> Schedules { get; set; } = new List<CredentialScheduleBlock>();

        [DataMember(Name = "holidays")]
        public List<HolidayBlock> Holidays { get; set; } = new List<HolidayBlock>();

        [DataMember(Name = "autoUnlock")]
        public List<AutoUnlockBlock> AutoUnlock { get; set; } = new List<AutoUnlockBlock>();
    }

    [DataContract]
    public class UserRecordBlock
    {
        /// <summary>
        /// An int rather than a bool, and 0 by default; the add, update and delete lists are sent
        /// alongside it.
        /// </summary>
        [DataMember(Name = "deleteAll")]
        public int DeleteAll { get; set; } = 0;

        [DataMember(Name = "delete")]
        public List<UserDeleteRecord> Delete { get; set; } = new List<UserDeleteRecord>();

        [DataMember(Name = "update")]
        public List<UserRecord> Update { get; set; } = new List<UserRecord>();

        [DataMember(Name = "add")]
        public List<UserRecord> Add { get; set; } = new List<UserRecord>();
    }

    [DataContract]
    public class HolidayBlock
    {
        [DataMember(Name = "strtDtTm")]
        public string StartDateTime { get; set; }

        [DataMember(Name = "endDtTm")]
        public string EndDateTime { get; set; }

        [DataMember(Name = "action")]
        public String Action { get; set; }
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
        /// Defaults to null, and nothing in this class initialises it.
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
        /// Has no DataMember attribute, so the contract serializer leaves it out of the body even
        /// though the class is a DataContract.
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
        /// Like SortingHelper, this is not marked DataMember and is not serialized, so only the
        /// credential and its type reach the wire.
        /// </summary>
        public int UserId { get; set; }
    }
}

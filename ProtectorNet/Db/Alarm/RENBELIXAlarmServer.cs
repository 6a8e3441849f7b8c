/*
 * Extends AlarmServer with key material and connection tracking; data contract output omits
 * Secret, PublicKey and LastLogin but includes the connection, update and failed-login times and
 * the connection IP.
 */
using System;
using System.Runtime.Serialization;

namespace ProtectorNet.Db.Alarm
{
    [DataContract]
    public class RENBELIXAlarmServer : AlarmServer
    {
        [IgnoreDataMember]
        public string Secret { get; set; }

        [IgnoreDataMember]
        public string PublicKey { get; set; }

        [DataMember]
        public DateTime? LastConnection { get; set; }

        [DataMember]
        public DateTime LastUpdated { get; set; }

        public DateTime? LastLogin { get; set; }

        [DataMember]
        public string LastConnectionIP { get; set; }

        [DataMember]
        public DateTime? LastFailedLogin { get; set; }
    }
}

/*
 * Holds the settings of one alarm panel record: its database and customer identity, partition,
 * time zone, and the access, installer and master codes that the rest of the alarm integration
 * reads.
 */
using ProtectorNet.Alarm.Abstract.SignalR;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;

namespace ProtectorNet.Alarm.RENBELIX.SignalR
{
    public class DSCAPPanel : RENBELIXAlarmPanel
    {
        public DSCAPPanel() { }

        /// <summary>
        /// Copies every argument into the matching property with no checks, so null or empty codes
        /// are stored as given; the parameterless constructor leaves all properties at their
        /// defaults.
        /// </summary>
        public DSCAPPanel(int id, string integrationId, string name, int partitionId, int customerId, string timeZone, 
            string integrationAccessCode, string installerCode, string masterCode)
        {
            Id = id;
            IntegrationId = integrationId;
            Name = name;
            PartitionId = partitionId;
            CustomerId = customerId;
            TimeZone = timeZone;
            IntegrationAccessCode = integrationAccessCode;
            InstallerCode = installerCode;
            MasterCode = masterCode;
        }

        public int Id { get; set; }
        public string IntegrationId { get; set; }
        public string Name { get; set; }
        public int PartitionId { get; set; }
        public int CustomerId { get; set; }
        public string TimeZone { get; set; }
        public string IntegrationAccessCode { get; set; }
        public string InstallerCode { get; set; }
        public string MasterCode { get; set; }
    }
}

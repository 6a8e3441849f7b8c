/*
 * A notification history record holding local and UTC times, customer, partition and site, a
 * title, message and event description, and a camera association device and time stored as
 * strings.
 */
namespace ProtectorNet.WebServices.ReportsService
{
    public class NotificationHistory
    {
        public string CameraAssociationDevice { get; set; }
        public string CameraAssociationTime { get; set; }
        public int CustomerId { get; set; }
        public int PartitionId { get; set; }
        /// <summary>
        /// The id is a long, unlike the int ids used elsewhere in these records.
        /// </summary>
        public long Id { get; set; }
        public DateTime LocalTime { get; set; }
        public string Message { get; set; }
        public string NotificiationIdentifier { get; set; }
        public string EventDescription { get; set; }
        public string SiteName { get; set; }
        public string Title { get; set; }
        public DateTime UtcTime { get; set; }
    }
}

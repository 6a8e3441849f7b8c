/*
 * Defines the shapes that user-doors calls exchange: a visitor-link request, a partition → site →
 * reader tree, elevators with their floors, a per-user view of one visit, and the mobile card
 * response. Most types are plain property bags that their constructors fill. PartitionSiteReader
 * and SiteAndReaderTemplate nest into partition → site → reader lists, and each starts with
 * exactly one child, so any further child must be appended to its list after construction.
 * VisitByUser is the only type with logic: its constructor reduces a visit's attendee list to one
 * user's check-in status and the single key that user needs next.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db.Visitor;

namespace ProtectorNet.WebAPI.UserControllers.UserDoorsService
{
    public class VisitorLinkRequest
    {
        public int ReaderId { get; set; }

        /// <summary>
        /// Start and end are kept as raw strings, and no parsing or range check happens in this
        /// type.
        /// </summary>
        public string StartDate { get; set; }

        public string EndDate { get; set; }

        public int NumOfUses { get; set; }
    }

    public class SiteAndDeployment
    {
        public SiteAndDeployment(int siteId, string siteName, int partitionId, string partitionName)
        {
            SiteId = siteId;
            SiteName = siteName;
            PartitionId = partitionId;
            PartitionName = partitionName;
        }
        public int SiteId { get; set; }

        public string SiteName { get; set; }

        public int PartitionId { get; set; }

        public string PartitionName { get; set; }
    }


    public class PartitionTemplate
    {
        public string Partition { get; set; } = null!;

        public int Id { get; set; }

        public PartitionTemplate(string partition, int id)
        {
            Partition = partition;
            Id = id;
        }
    }

    public class FloorTemplate
    {
        public int FloorId { get; set; }

        public string FloorName { get; set; } = null!;

        public int ElevatorId { get; set; }

        public string? ElevatorName { get; set; }

        public FloorTemplate(int floorId, string floorName, int elevatorId, string? elevatorName)
        {
            FloorId = floorId;
            FloorName = floorName;
            ElevatorId = elevatorId;
            ElevatorName = elevatorName;
        }
    }

    public class ElevatorTemplate
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public ReaderTemplate ReaderTemplate { get; set; }

        public PartitionTemplate PartitionTemplate { get; set; }

        public List<FloorTemplate> Floors { get; set; } = null!;

        /// <summary>
        /// The id is the second parameter and the name the first, the reverse of the property
        /// order, so positional calls must match this signature.
        /// </summary>
        public ElevatorTemplate(string name, int id, ReaderTemplate readerTemplate,
            PartitionTemplate partition, List<FloorTemplate> floors)
        {
            Id = id;
            Name = name;
            ReaderTemplate = readerTemplate;
            PartitionTemplate = partition;
            Floors = new List<FloorTemplate>();
            // Floors ends up as the caller's list object, because a list assignment copies only
            // the reference, so later changes to that list show here, and a null argument leaves
            // Floors null.
            Floors = floors;
        }
    }

    public class ReaderTemplate
    {
        public ReaderTemplate(string name, string siteName, int id, int parentPanelSiteId, int hasVisitorAccess, int parentPartitionId)
        {
            Name = name;
            SiteName = siteName;
            Id = id;
            ParentPanelSiteId = parentPanelSiteId;
            HasVisitorAccess = hasVisitorAccess;
            ParentPartitionId = parentPartitionId;
        }

        public string Name { get; set; }

        public string SiteName { get; set; }

        public int Id { get; set; }

        public int ParentPanelSiteId { get; set; }

        /// <summary>
        /// An int rather than a bool, so callers compare it against whatever values they store.
        /// </summary>
        public int HasVisitorAccess { get; set; }

        public int ParentPartitionId { get; set; }
    }

    public class PartitionSiteReader
    {
        public int PartitionId { get; set; }

        public string? Partition { get; set; }

        public List<SiteAndReaderTemplate> SiteAndReaderTemplates { get; set; }

        /// <summary>
        /// The tree node always starts with exactly the one site passed in.
        /// </summary>
        public PartitionSiteReader(string? partition, int partitionId, SiteAndReaderTemplate siteAndReaderTemplate)
        {
            Partition = partition;
            PartitionId = partitionId;
            SiteAndReaderTemplates = new List<SiteAndReaderTemplate> { siteAndReaderTemplate };
        }
    }

    public class SiteAndReaderTemplate
    {
        public string? Site { get; set; }

        public string? Partition { get; set; }

        public int SiteId { get; set; }

        public int PartitionId { get; set; }

        public List<ReaderTemplate> Readers { get; set; }

        /// <summary>
        /// Readers always starts with exactly the one reader passed in.
        /// </summary>
        public SiteAndReaderTemplate(string? site, string? partition, int siteId, int partitionId, ReaderTemplate reader)
        {
            Site = site;
            SiteId = siteId;
            Partition = partition;
            PartitionId = partitionId;
            Readers = new List<ReaderTemplate> { reader };
        }
    }

    public class VisitByUser
    {
        public string? Name { get; set; }

        public int VisitId { get; set; }

        public string? Description { get; set; }

        public DateOnly Date { get; set; }

        public TimeOnly StartTime { get; set; }

        public TimeOnly EndTime { get; set; }

        public DateTime StartDateTime { get; set; }

        public DateTime EndDateTime { get; set; }

        public string? TimeZone { get; set; }

        public DayOfWeek DayOfWeek { get; set; }

        public VisitStatus Status { get; set; }

        public CredentialType CredentialType { get; set; }

        public int PartitionId { get; set; }

        public CheckInStatus CheckinStatus { get; set; }

        public string? CheckinKey { get; set; }
        public string? CheckoutKey { get; set; }

        /// <summary>
        /// _Attendes must not be null, because the constructor reads its Count and a null list
        /// throws NullReferenceException.
        /// </summary>
        public VisitByUser(string? _Name, int _VisitId, string? _Description, DateOnly _Date, TimeOnly _StartTime
            , TimeOnly _EndTime, DateTime _StartDateTime, DateTime _EndDateTime, string? _TimeZone,
            DayOfWeek _DayOfWeek, VisitStatus _Status, CredentialType _CredentialType, int _PartitionId, List<VisitAttendee> _Attendes, int UserId)
        {
            Name = _Name;
            VisitId = _VisitId;
            Description = _Description;
            Date = _Date;
            StartTime = _StartTime;
            EndTime = _EndTime;
            TimeZone = _TimeZone;
            DayOfWeek = _DayOfWeek;
            StartDateTime = _StartDateTime;
            EndDateTime = _EndDateTime;
            TimeZone = _TimeZone;
            DayOfWeek = _DayOfWeek;
            Status = _Status;
            CredentialType = _CredentialType;
            PartitionId = _PartitionId;
            // The status comes from the first attendee whose UserId and VisitId match, as the keys
            // below do. With no attendees, or no match, it falls back to NotCheckedin.
            CheckinStatus = _Attendes.Count > 0 ? (_Attendes.Where(e => e.UserId == UserId && e.VisitId == _VisitId).FirstOrDefault() != null ? (_Attendes.Where(e => e.UserId == UserId && e.VisitId == _VisitId).FirstOrDefault()!).CheckInStatus : CheckInStatus.NotYet) : CheckInStatus.NotYet;
            // The check-in key is taken only while the user is NotCheckedin. It comes from the
            // first attendee matching user, visit and NotCheckedin status, and otherwise it is a
            // single space. For example, with attendee {UserId 7, VisitId 3, NotCheckedin, key K}
            // and user 7 on visit 3, CheckinKey is K and CheckoutKey is " ".
            CheckinKey = CheckinStatus == CheckInStatus.NotYet ? (_Attendes.Count > 0 ? (_Attendes.Where(e => e.UserId == UserId && e.VisitId == _VisitId && e.CheckInStatus == CheckInStatus.NotYet).FirstOrDefault() != null ? (_Attendes.Where(e => e.UserId == UserId && e.VisitId == _VisitId && e.CheckInStatus == CheckInStatus.NotYet).FirstOrDefault()!).CheckInKey : " ") : " ") : " ";
            // This is the mirror of the check-in key: the check-out key is taken only once the
            // status is something other than NotCheckedin. In any case at most one of the two keys
            // holds a real value, and the other is " ".
            CheckoutKey = CheckinStatus != CheckInStatus.NotYet ? (_Attendes.Count > 0 ? (_Attendes.Where(e => e.UserId == UserId && e.VisitId == _VisitId && e.CheckInStatus != CheckInStatus.NotYet).FirstOrDefault() != null ? (_Attendes.Where(e => e.UserId == UserId && e.VisitId == _VisitId && e.CheckInStatus != CheckInStatus.NotYet).FirstOrDefault()!).CheckOutKey : " ") : " ") : " ";
        }
    }

    /// <summary>
    /// A plain data carrier with no logic, and its non-nullable strings have no initializer, so any
    /// property the filler leaves unset stays null.
    /// </summary>
    public class UserCardResponse
    {
        public string Name { get; set; }
        public int UserId { get; set; }

        public string Email { get; set; }
        public string AccessTokenId { get; set; }
        public string RefreshTokenId { get; set; }
        public bool VisitorPassAllowed { get; set; }
        public int VisitorPassMaxDuration { get; set; }
        public string CredentialPayload { get; set; }
        public string SiteCode { get; set; }
        public string CardNumber { get; set; }
        public string DeviceId { get; set; }
        public bool AllowBackgroundBLE { get; set; }
        public bool PushSubscribed { get; set; }
        public bool CallSubscribed { get; set; }
    }
}

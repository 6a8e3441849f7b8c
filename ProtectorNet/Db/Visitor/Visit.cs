/*
 * Visit is an Entity Framework entity that keeps a visit's local date, start time, two durations
 * and time-zone id, and computes the UTC start, end and auto-check-out times from them in the
 * constructor and in Update. Attendees, hosts and access privilege groups sit in private lists
 * that EF maps through backing fields, and the Add methods stop one user from being both attendee
 * and host. SetReservation books room slots in one or two Reservation rows, depending on whether
 * the UTC span crosses midnight. GetSlots merges those bookings back into slots, and
 * CancelReservation frees them. VisitAttendee records a single check-in and check-out, enables or
 * disables the user and their cards, and uses Key strings for the check-in and check-out keys.
 */
using System.Linq.Expressions;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Visitor;
using ProtectorNet.Db.Visitor.DTOs;

namespace ProtectorNet.Db.Visitor;

public class Visit : ISoftDeletable, IActor, IBelongToAPartition
{
    /// <summary>
    /// Shortest allowed Duration, in minutes. GetSlots also divides the local-to-UTC offset by this
    /// value to get the slot shift it passes to MergeBits.
    /// </summary>
    private const int MIN_DURATION = 15;
    /// <summary>
    /// UTC times kept in these fields are written only by the constructor and Update. EF reads and
    /// writes them through the BackingField attributes below.
    /// </summary>
    private DateTime _startTime;
    private DateTime _endTime;
    private DateTime _autoCheckOutTime;

    public int PartitionId { get; set; }
    public DateTime? DeletedOn { get ; set ; }
    [System.ComponentModel.DataAnnotations.Key]
    public virtual int Id { get ; protected set; } 
    public string Name { get; set; }
    public string? Description { get; set; }
    public DateOnly Date { get; private set; }
    public TimeOnly StartTime { get; private set; }
    /// <summary>
    /// Duration is the visit length in minutes. Duration2 adds minutes after the end before auto
    /// check-out. For start 09:00, Duration 60 and Duration2 30, EndTime is 10:00 and
    /// AutoCheckOutTime is 10:30.
    /// </summary>
    public int Duration { get; private set; }
    public int Duration2 { get; private set; }


    /// <summary>
    /// TimeOnly.AddMinutes wraps at midnight, so 23:30 plus 60 gives 00:30. EndTime can therefore
    /// be earlier than StartTime, and the date is not carried over.
    /// </summary>
    public TimeOnly EndTime => StartTime.AddMinutes(Duration);
    public TimeOnly AutoCheckOutTime => StartTime.AddMinutes(Duration + Duration2);
    public string TimeZone { get; private set; }

    public int? FlowId { get; private set; }
    public int? ReservationRoomId { get; set; }
    public int CreatorId { get; private set; }
    public DateTime CreatedOn { get; private set; } = DateTime.UtcNow;
    /// <summary>
    /// Starts as Pending. SetStatus refuses to go back to Pending once the status has changed, but
    /// UpdateStatus sets any value.
    /// </summary>
    public ProtectorNet.CommonActors.VisitStatus Status { get; private set; } = CommonActors.VisitStatus.Requested;
    public Recurrence Recurring { get; private set; }
    public CredentialType CredentialType { get; private set; }

    /// <summary>
    /// Converts a wall-clock time in TimeZone to UTC. A time that falls in the spring-forward gap
    /// is moved one hour forward first, because TimeZoneInfo.ConvertTimeToUtc throws for times that
    /// do not exist in the zone.
    /// </summary>
    private DateTime ToUtc(DateTime time)
    {
        var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(TimeZone); // get timezone info


        // if time is invalide meaning within the skipped daylight saved hour.
        if (timeZoneInfo.IsInvalidTime(time))
        {
            var timeZoneTableId = TimeZoneInfo.FindSystemTimeZoneById(TimeZone.ToString());
            return TimeZoneInfo.ConvertTimeToUtc(time.AddHours(1), timeZoneTableId); // update with skipped time
        }
        return TimeZoneInfo.ConvertTimeToUtc(time, timeZoneInfo);
    }

    public bool Deleted => DeletedOn != null;
    /// <summary>
    /// Update refuses a time-zone change while this is true.
    /// </summary>
    public bool IsRoomSelected => ReservationRoomId != null;
    public DayOfWeek DayOfWeek { get; private set; }
    [Microsoft.EntityFrameworkCore.BackingField("_startTime")]
    public DateTime UtcStartTime => _startTime;
    [Microsoft.EntityFrameworkCore.BackingField("_endTime")]
    public DateTime UtcEndTime => _endTime;
    [Microsoft.EntityFrameworkCore.BackingField("_autoCheckOutTime")]
    public DateTime UtcAutoCheckOutTime => _autoCheckOutTime;
    /// <summary>
    /// The UTC start and end are also split into date and time columns. The end date differs from
    /// the start date when the visit crosses UTC midnight.
    /// </summary>
    public DateOnly UtcStartDateOnly { get; private set; }
    public TimeOnly UtcStartTimeOnly { get; private set; }
    public DateOnly UtcEndDateOnly { get; private set; }
    public TimeOnly UtcEndTimeOnly { get; private set; }
    [Microsoft.EntityFrameworkCore.BackingField("_startTime")]
    public DateTime LocalStartTime => Date.ToDateTime(StartTime, DateTimeKind.Local);
    [Microsoft.EntityFrameworkCore.BackingField("_endTime")]
    public DateTime LocalEndTime => LocalStartTime.AddMinutes(Duration);
    [Microsoft.EntityFrameworkCore.BackingField("_autoCheckOutTime")]
    public DateTime LocalAutoCheckOutTime => LocalStartTime.AddMinutes(Duration + Duration2);
    //? Refrences
    //? Visit References
    public Room? ReservationRoom { get; private set; }
    public Administrator Creator { get; set; }
    public Partition Partition { get; set; }
    public VisitEnrollmentFlow? Flow { get; set; }

    //? Attendee Reference
    private readonly List<VisitAttendee> _attendees = new List<VisitAttendee>();
    [Microsoft.EntityFrameworkCore.BackingField("_attendees")]
    public IReadOnlyCollection<VisitAttendee>? Attendees => _attendees.AsReadOnly();

    //? Host Reference
    private readonly List<VisitHost> _hosts = new List<VisitHost>();
    [Microsoft.EntityFrameworkCore.BackingField("_hosts")]
    public IReadOnlyCollection<VisitHost>? Hosts => _hosts.AsReadOnly();

    //? APGs Reference
    private readonly List<VisitAPG> _apgs = new List<VisitAPG>();
    [Microsoft.EntityFrameworkCore.BackingField("_apgs")]
    public IReadOnlyCollection<VisitAPG>? APGs => _apgs.AsReadOnly();

    /// <summary>
    /// SetReservation adds join rows here, and CancelReservation removes them. GetSlots and ToDTO
    /// depend on their order, with the first row treated as the first UTC day.
    /// </summary>
    public List<VisitReservation> VisitReservations { get; private set; } = new List<VisitReservation>();
    public List<Reservation> Reservations { get; private set; } = new List<Reservation>();
    /// <summary>
    /// Parameterless constructor used when EF loads the entity.
    /// </summary>
    public Visit()
    {
    }
    /// <summary>
    /// Validates the ids, name and duration, then converts the local start to UTC. For 09:00 in a
    /// zone at UTC+2 with duration 60 and duration2 30, _startTime is 07:00 UTC, _endTime 08:00 and
    /// _autoCheckOutTime 08:30.
    /// </summary>
    public Visit(int creatorId, int partitionId, string name, 
                string? description, DateOnly date, TimeOnly start, 
                int duration, int duration2, string timeZone, 
                CredentialType credentialType, Recurrence recurrence, int? roomId)
    {
        // TimeZone is set first because the conversion below looks this id up.
        // FindSystemTimeZoneById throws TimeZoneNotFoundException for an unknown id.
        TimeZone = timeZone;
        ReservationRoomId = roomId;
        if (creatorId <= 0 || creatorId > int.MaxValue) throw new ArgumentOutOfRangeException(nameof(creatorId));
        CreatorId = creatorId;
        if (partitionId <= 0 || partitionId > int.MaxValue) throw new ArgumentOutOfRangeException(nameof(partitionId));
        PartitionId = partitionId;
        Name = name ?? throw new ArgumentNullException(nameof(name), "Name cannot be null");
        Description = description;
        CredentialType = credentialType;
        Recurring = recurrence;

        
        Date = date;
        if (MIN_DURATION > duration) throw new ArgumentException($"Minimum duration is {MIN_DURATION} minutes", nameof(start));
        StartTime = start;
        Duration = duration;

        Duration2 = duration2;
        // Taken from the local date, not the UTC date.
        DayOfWeek = date.DayOfWeek;
        DateTime t_start = DateTime.MinValue;

        // Time of creation is local time.
        var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
        // DateOnly.ToDateTime returns an Unspecified-kind value, so ConvertTimeToUtc reads it as a
        // time in the given zone. A gap time such as 02:30 on a night when clocks jump from 02:00
        // to 03:00 is converted as 03:30.
        if (timeZoneInfo.IsInvalidTime(Date.ToDateTime(start)))
        {
            t_start = TimeZoneInfo.ConvertTimeToUtc(Date.ToDateTime(start).AddHours(1), TimeZoneInfo.FindSystemTimeZoneById(TimeZone));
        }
        else
        {
            t_start = TimeZoneInfo.ConvertTimeToUtc(Date.ToDateTime(start), TimeZoneInfo.FindSystemTimeZoneById(TimeZone));
        }

    
        if(MIN_DURATION > duration) throw new ArgumentException($"Minimum duration is {MIN_DURATION} minutes", nameof(start));
        _startTime = t_start;
        _endTime = _startTime.AddMinutes(duration);
        _autoCheckOutTime = _startTime.AddMinutes(duration + duration2);

        UtcStartDateOnly = DateOnly.FromDateTime(_startTime);
        UtcStartTimeOnly = TimeOnly.FromDateTime(_startTime);
        UtcEndDateOnly = DateOnly.FromDateTime(_endTime);
        UtcEndTimeOnly = TimeOnly.FromDateTime(_endTime);
    }

    //--- Relational methods ---
    public void AddAttendee(int userId, Guid tenantId)
    {
        // If the attendee is not already in the list, add it
        var key = new Key(tenantId, Id);
        var inAttendees = Attendees.Any(a => a.UserId == userId);
        var inHosts = Hosts.Any(h => h.UserId == userId);

        // A user who is already an attendee or a host is skipped without error. AddHost applies
        // the same rule, so each user holds only one role.
        if (!inAttendees && !inHosts)
        {
            _attendees.Add(new VisitAttendee(this, userId, key.ToString()));
        }
    }
    public void AddHost(int userId)
    {
        // If the host is not already in the list, add it
        var inAttendees = Attendees.Any(a => a.UserId == userId);
        var inHosts = Hosts.Any(h => h.UserId == userId);
        if (!inAttendees && !inHosts)
        {
            _hosts.Add(new VisitHost(this, userId)); // Build User header
        }
    }
    public void AddAPG(int apgId)
    {
        // If the apg is not already in the list, add it
        var inApgs = APGs.Any(a => a.AccessPrivilegeGroupId == apgId);
        if (!inApgs)
        {
            _apgs.Add(new VisitAPG(this, apgId)); // add Access Privilege Group 
        }
    }
    public void RemoveAttendee(int userId)
    {
        // If the attendee is in the list, remove it
        var attendee = _attendees.SingleOrDefault(a => a.UserId == userId);
        if (attendee != null) _attendees.Remove(attendee);
    }
    public void RemoveHost(int userId)
    {
        // If the host is in the list, remove it
        var attendee = Hosts.SingleOrDefault(a => a.UserId == userId);
        if (attendee != null) _hosts.Remove(attendee);
    }
    public void RemoveAPG(int apgId)
    {
        // If the apg is in the list, remove it
        var apg = APGs.SingleOrDefault(a => a.AccessPrivilegeGroupId == apgId);
        if (apg != null)
        {
            _apgs.Remove(apg);
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException when the user is absent, and so does GetHost. GetAPG returns
    /// null instead.
    /// </summary>
    public VisitAttendee GetAttendee(int id)
    {
        var owner = Attendees.SingleOrDefault(a => a.UserId == id);
        if (owner == null)
        {
            throw new KeyNotFoundException($"Cannot find attendee with id {id}");
        }
        else return owner;
    }
    public VisitHost GetHost(int hostId)
    {
        var owner = Hosts.SingleOrDefault(a => a.UserId == hostId);
        if (owner == null)
        {
            throw new KeyNotFoundException($"Cannot find user with id {hostId}");
        }
        else return owner;
    }
    public VisitAPG? GetAPG(int apgId)
    {
        return APGs.SingleOrDefault(a => a.AccessPrivilegeGroupId == apgId);
    }

    public void UpdateStatus(VisitStatus status)
    {
        Status = status;
    }

    /// <summary>
    /// Recomputes every time field just as the constructor does, but leaves VisitReservations
    /// untouched. Bookings made earlier keep their old slots until they are cancelled and set
    /// again.
    /// </summary>
    public void Update(string name, string? description, DateOnly date, TimeOnly start, int duration, int duration2, string timeZone)
    {
        // The time zone may change only while no room is selected. With a room, passing the same
        // zone id is still accepted.
        if (IsRoomSelected && timeZone != TimeZone)
        {
            throw new InvalidOperationException("Cannot update timezone when room is selected");
        }
        Name = name ?? throw new ArgumentNullException(nameof(name), "Name cannot be null");
        Description = description;
        TimeZone = timeZone;
        Date = date;
        if (MIN_DURATION > duration) throw new ArgumentException($"Minimum duration is {MIN_DURATION} minutes", nameof(start));
        StartTime = start;
        Duration = duration;
        Duration2 = duration2;
        DayOfWeek = date.DayOfWeek;
        DateTime t_start = DateTime.MinValue;

        var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
        if (timeZoneInfo.IsInvalidTime(Date.ToDateTime(start)))
        {
            t_start = TimeZoneInfo.ConvertTimeToUtc(Date.ToDateTime(start).AddHours(1), TimeZoneInfo.FindSystemTimeZoneById(TimeZone));
        }
        else
        {
            t_start = TimeZoneInfo.ConvertTimeToUtc(Date.ToDateTime(start), TimeZoneInfo.FindSystemTimeZoneById(TimeZone));
        }

        
        if(MIN_DURATION > duration) throw new ArgumentException($"Minimum duration is {MIN_DURATION} minutes", nameof(start));
        _startTime = t_start;
        _endTime = _startTime.AddMinutes(duration);
        _autoCheckOutTime = _startTime.AddMinutes(duration + duration2);

        UtcStartDateOnly = DateOnly.FromDateTime(_startTime);
        UtcStartTimeOnly = TimeOnly.FromDateTime(_startTime);
        UtcEndDateOnly = DateOnly.FromDateTime(_endTime);
        UtcEndTimeOnly = TimeOnly.FromDateTime(_endTime);
    }
    /// <summary>
    /// With one reservation, books the slots from UTC start to UTC end. With two, the first books
    /// from UTC start to the end of the day and the second from midnight to UTC end. For example,
    /// 23:00 to 01:00 UTC books 23:00 to day end on the first and 00:00 to 01:00 on the second. An
    /// empty list or more than two entries books nothing.
    /// </summary>
    public void SetReservation(List<Reservation> reservations)
    {
        if (reservations.Count == 1)
        {
            var visitReservation = new VisitReservation
            {
                Reservation = reservations[0],
                Visit = this,
                Date = reservations[0].Date // ! utc start date
            };

            visitReservation.BookedSlots = reservations[0].On(Reservation.TimeToSlotNumbers(TimeOnly.FromDateTime(UtcStartTime), TimeOnly.FromDateTime(UtcEndTime)).ToArray());
            VisitReservations.Add(visitReservation);
        }
        else if (reservations.Count == 2)
        {
            var firstVisitReservation = new VisitReservation
            {
                Reservation = reservations[0],
                Visit = this,
                Date = reservations[0].Date
            };

            firstVisitReservation.BookedSlots = reservations[0].On(Reservation.TimeToSlotNumbers(TimeOnly.FromDateTime(UtcStartTime), TimeOnly.MaxValue).ToArray());
            VisitReservations.Add(firstVisitReservation);

            var secondVisitReservation = new VisitReservation
            {
                Reservation = reservations[1],
                Visit = this,
                Date = reservations[1].Date
            };

            secondVisitReservation.BookedSlots = reservations[1].On(Reservation.TimeToSlotNumbers(TimeOnly.MinValue, TimeOnly.FromDateTime(UtcEndTime)).ToArray());
            VisitReservations.Add(secondVisitReservation);
        }
    }
    /// <summary>
    /// Books the whole UTC start-to-end span on one reservation. Unlike the list overload, it
    /// leaves Date unset on the join row.
    /// </summary>
    public void SetReservation(Reservation reservation)
    {
        var visitReservation = new VisitReservation
        {
            Reservation = reservation,
            Visit = this
        };
        visitReservation.BookedSlots = reservation.On(Reservation.TimeToSlotNumbers(TimeOnly.FromDateTime(UtcStartTime), TimeOnly.FromDateTime(UtcEndTime)).ToArray());
        VisitReservations.Add(visitReservation);
    }
    public void SetStatus(VisitStatus status)
    {
        if (Status != VisitStatus.Requested)
        {
            if (status == VisitStatus.Requested) throw new InvalidOperationException("Cannot revert status");
        }
        Status = status;
    }
    public void SetNewFlowId(int flowId){
        FlowId = flowId;
    }
    /// <summary>
    /// Gets the offset in minutes as local start minus UTC start. For local 09:00 and UTC 07:00
    /// that is 120, and 120 / 15 gives 8, which MergeBits uses with the first and second bookings'
    /// bits. With only one booking the second bits are zero, and with none an empty array is
    /// returned.
    /// </summary>
    public Slot[] GetSlots()
    {
        var timeFromLocalToUTCStartTime = LocalStartTime - UtcStartTime;
        var extraMinuteToMidnight = (int)timeFromLocalToUTCStartTime.TotalMinutes;
        
        var bits = VisitReservations.Select(v=> v.Bits).ToList();
        if(bits.Count == 0)return Enumerable.Empty<Slot>().ToArray();

        var fBits = bits[0];
        var sBits = bits.Count > 1 ? bits[1] : (UInt128)0;
        return Reservation.UInt128ToSlots(Reservation.MergeBits(fBits, sBits, (extraMinuteToMidnight / Visit.MIN_DURATION)));
    }
    /// <summary>
    /// Iterates over a copy, because removing from VisitReservations while enumerating it would
    /// throw. Each booking's slots are released on its Reservation first, and a null Reservation is
    /// skipped.
    /// </summary>
    public void CancelReservation()
    {
        foreach (var v in VisitReservations.ToList())
        {
            v.Reservation?.Off(Reservation.UInt128ToNumArray(v.Bits));
            VisitReservations.Remove(v);
        }
    }
    /// <summary>
    /// With details false, attendees, hosts and groups are left null. RoomName comes from the first
    /// booking's room and is null when there is no booking or no room.
    /// </summary>
    public VisitDTO ToDTO(bool details = true){
        return new VisitDTO
        {
            Id = Id,
            Name = Name,
            Description = Description,
            CreatorId = CreatorId,
            CreatorName = Creator?.Name,
            PartitionId = PartitionId,
            Date = Date,
            StartTime = StartTime,
            EndTime = EndTime,
            StartDateTime = Date.ToDateTime(StartTime),
            Duration = Duration,
            Duration2 = Duration2,
            TimeZone = TimeZone,
            DayOfWeek = DayOfWeek,
            Status = Status,
            CredentialType = this.CredentialType,
            Recurring = this.Recurring,
            Attendees = details ? Attendees?.Select(a => a.ToDTO()) : null,
            Hosts = details ? Hosts?.Select(a => a.ToDTO()) : null,
            APGs = details ? APGs?.Select(a => a.AccessPrivilegeGroup) : null,
            BookedSlots = this.GetSlots(),
            IsRoomSelected = IsRoomSelected,
            RoomId = ReservationRoomId,
            RoomName = this.VisitReservations.Count > 0 && this.VisitReservations[0].Reservation.Room != null ? this.VisitReservations[0].Reservation.Room.Name : null,
        };
    }
    /// <summary>
    /// Goes through the constructor, so the UTC times are recomputed and the inputs validated
    /// again. The copy is Approved and shares Creator and Partition, but it has no attendees,
    /// hosts, groups or bookings, and it gets a new Id when saved.
    /// </summary>
    public Visit Clone(Guid tenantId){
        var visit = new Visit(CreatorId, PartitionId, Name, Description, Date, StartTime, Duration, Duration2, TimeZone, CredentialType, Recurring, ReservationRoomId);
        visit.Status = VisitStatus.Approved;
        visit.Creator = Creator;
        visit.Partition = this.Partition;
        return visit;
    }
}
/// <summary>
/// Join row linking a visit to an access privilege group. One constructor takes the Visit object,
/// for visits that have no Id yet, and the other takes both ids.
/// </summary>
public class VisitAPG
{
    public int VisitId { get; set; }
    public int AccessPrivilegeGroupId { get; set; }
    public Visit Visit { get; set; }
    public AccessPrivilegeGroup AccessPrivilegeGroup { get; set; }
    public VisitAPG()
    {
    }
    public VisitAPG(Visit visit, int apgId)
    {
        Visit = visit;
        if (apgId <= 0 || apgId > int.MaxValue) throw new ArgumentOutOfRangeException(nameof(apgId));
        AccessPrivilegeGroupId = apgId;
    }
    public VisitAPG(int visitId, int apgId)
    {
        if (visitId <= 0 || visitId > int.MaxValue) throw new ArgumentOutOfRangeException(nameof(visitId));
        VisitId = visitId;
        if (apgId <= 0 || apgId > int.MaxValue) throw new ArgumentOutOfRangeException(nameof(apgId));
        AccessPrivilegeGroupId = apgId;
    }
}
/// <summary>
/// Join row for a visit attendee that tracks check-in state: pending, then checkedIn, then
/// checkedOut.
/// </summary>
public class VisitAttendee
{
    public int UserId { get; set; }
    public int VisitId { get; set; }
    public int? CardId { get; private set; }
    public string? CheckInKey { get ; private set ; }
    public string? CheckOutKey { get ; private set ; }
    public ProtectorNet.CommonActors.CheckInStatus CheckInStatus { get ; private set ; }
    private DateTime? _checkInTime = null;
    public  DateTime? CheckInTime { 
        get => _checkInTime; 
        // Check-in can be recorded only once, and never after check-out. Either case throws, and a
        // successful set moves the status to checkedIn.
        private set{
            if(_checkInTime != null)  throw new InvalidOperationException(Lang.VisitManagement.AlreadyCheckedIn);
            if(_checkOutTime != null)  throw new InvalidOperationException(Lang.VisitManagement.AlreadyCheckedOut);
            _checkInTime = value;
            CheckInStatus = CommonActors.CheckInStatus.CheckIn;
        } 
    }
    private DateTime? _checkOutTime = null;
    public  DateTime? CheckOutTime { 
        get => _checkOutTime; 
        // Ignores the value when there was no check-in or a check-out is already recorded, so only
        // the first check-out after a check-in counts.
        private set{
            if(_checkInTime == null) return;
            if(_checkOutTime != null) return;
            _checkOutTime = value;
            CheckInStatus = ProtectorNet.CommonActors.CheckInStatus.CheckOut;
        } 
    }
    public Visit Visit { get; set; }
    public User User { get; set; }

    public VisitAttendee()
    {
    }
    public VisitAttendee(Visit visit, int userId, string checkInKey)
    {
        // Parsing checks the key format and throws on a bad key. The parsed value is not used
        // further.
        var key = Visitor.Key.Parse(checkInKey);
        if (userId <= 0 || userId > int.MaxValue) throw new ArgumentOutOfRangeException(nameof(userId));
        UserId = userId;
        Visit = visit;
        CheckInKey = checkInKey;
        CheckInStatus = ProtectorNet.CommonActors.CheckInStatus.NotYet; // Make it pending
    }
    public VisitAttendee(int visitid, int userId, string checkInKey)
    {
        var key = Visitor.Key.Parse(checkInKey);
        if (userId <= 0 || userId > int.MaxValue) throw new ArgumentOutOfRangeException(nameof(userId));
        UserId = userId;
        if (visitid <= 0 || visitid > int.MaxValue) throw new ArgumentOutOfRangeException(nameof(visitid));
        VisitId = visitid;
        CheckInKey = checkInKey;
        CheckInStatus = CommonActors.CheckInStatus.NotYet; // Make it pending
    }

    public void UpdateCheckInKey(string checkInKey)
    {
        var key = Visitor.Key.Parse(checkInKey);
        CheckInKey = checkInKey;
    }
    /// <summary>
    /// If a check-in is already recorded, the CheckInTime setter throws before anything else
    /// changes. Otherwise this re-enables the user and all their cards, and needs User and its
    /// Cards loaded.
    /// </summary>
    public void CheckIn()
    {
        CheckInTime = DateTime.UtcNow;


        #region user activation and reservation
        User.Disabled = false;
        // A temporary user now expires at the visit's UTC auto-check-out time.
        if (User.IsTemporary) User.ExpiresOn = Visit.UtcAutoCheckOutTime;

        //? activate user cards
        foreach (var card in User.Cards)
        {
            card.Disabled = false;
        }
        #endregion

        // The check-out key reuses the tenant and visit id from the check-in key, but gets a fresh
        // random part, so it never equals the check-in key.
        var key = Key.Parse(CheckInKey);
        var checkOutKey = new Key(key.TenantId, key.VisitId);
        CheckOutKey = checkOutKey.ToString();
    }
    /// <summary>
    /// Only a temporary user on a non-recurring visit is disabled, together with their cards that
    /// are not deleted. This runs even when the CheckOutTime setter ignored the new time.
    /// </summary>
    public void CheckOut(Recurrence recurring)
    {
        CheckOutTime = DateTime.UtcNow;

        if (User.IsTemporary && recurring == Recurrence.None)
        {
            User.Disabled = true;
            foreach (var card in User.Cards.Where(c => !c.DeletedOn.HasValue))
            {
                card.Disabled = true;
            }
        }
    }
    public VisitAttendeeDTO ToDTO(){
        // The "g" format prints the short date and time in the current culture.
        return new VisitAttendeeDTO{
            UserId = this.UserId,
            FirstName = this.User?.FirstName,
            LastName = this.User?.LastName,
            EmailAddress = this.User?.Email,
            CheckInTime = this.CheckInTime?.ToString("g"),
            CheckOutTime = this.CheckOutTime?.ToString("g"),
            CheckInStatus = this.CheckInStatus,
            VisitId = this.VisitId
        };
    }
}
/// <summary>
/// Key text has three parts joined by '+': a random Guid, the tenant Guid and the visit id, as in
/// guid+guid+42. Guid text contains no '+', so splitting back into three parts is unambiguous.
/// </summary>
public struct Key
{
    private Guid _randomValue;
    private Guid _tenantId;
    private int _visitId;
    private Key(string key)
    {
        // split by '+'
        var values = key.Split('+');
        // Anything other than exactly three parts throws here. A bad Guid or int part makes
        // Guid.Parse or int.Parse throw FormatException.
        if (values.Length != 3) throw new ArgumentException("Key format is invalid");
        _randomValue = Guid.Parse(values[0]);
        _tenantId = Guid.Parse(values[1]);
        _visitId = int.Parse(values[2]);
    }

    public static Key Parse(string key)
    {
        return new Key(key);
    }
    public Key(string tenantId, int visitId)
    {
        Guid.TryParse(tenantId, out _tenantId);
        _randomValue = Guid.NewGuid();
        _visitId = visitId;
    }
    public Key(Guid tenantId, int visitId)
    {
        // Every key built from a tenant and visit gets a new random Guid, so two keys for the same
        // visit always differ.
        _randomValue = Guid.NewGuid();
        _tenantId = tenantId;
        _visitId = visitId;
    }

    public Guid TenantId => _tenantId;
    public int VisitId => _visitId;
    public override string ToString() => string.Join('+', _randomValue, _tenantId, _visitId);

}
/// <summary>
/// Enrollment flow for visits in a partition, starting at its Head node. ToDTO includes the head
/// only when it is loaded.
/// </summary>
public class VisitEnrollmentFlow
{
    public int Id { get; set; }
    public string Title { get; set; }
    public int? HeadId { get; set; }
    public VisitEnrollmentNode Head { get; set; }
    public int PartitionId { get ; set; }
    public Partition Partition { get; set; }
    public FlowDTO ToDTO()
    {
        return new FlowDTO
        {
            Id = Id,
            Title = Title,
            HeadId = HeadId,
            Head = Head?.ToDTO()
        };
    }
}
/// <summary>
/// Edge in the enrollment flow that leads from Node to NextNode. Flags is stored as an
/// uninterpreted string.
/// </summary>
public class VisitEnrollmentFlowBranch
{
    /// <summary>
    /// current node
    /// </summary>
    public int NodeId { get; set; }
    public virtual VisitEnrollmentNode Node { get; set; }
    public string Flags { get; set; }
    public int NextNodeId { get; set; }
    public virtual VisitEnrollmentNode NextNode { get; set; }
}

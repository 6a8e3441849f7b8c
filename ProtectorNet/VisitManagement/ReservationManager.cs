/*
 * Builds per-day room reservations for visits and attaches them to the visit. GetReservation loads
 * a room with its reservations, reuses or creates the one for a date, and marks as occupied the
 * time slots of upcoming visits in that room whose repeats can fall on that date. Which visits
 * count depends on the recurrence of the visit being booked. MakeReservation does this for the
 * visit's start day and, if different, its end day, then passes the list to the visit. Cancel
 * loads a visit with its reservations and cancels them. None of these methods calls SaveChanges.
 */
#nullable disable

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Visitor;
using ProtectorNet.Lang;

namespace ProtectorNet.VisitManagement;

public class ReservationManager
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public ReservationManager(IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    public Reservation GetReservation(MainDatabaseContext db, int roomId, DateOnly date, Recurrence recurring)
    {
        var room = db.Rooms
            .Where(r => r.Id == roomId)
            .Include(r => r.Reservations)
            .ThenInclude(r => r.Visits)
            .SingleOrDefault();

        if (room == null)
            throw new KeyNotFoundException(nameof(roomId));

        // If the room has more than one reservation with this date, SingleOrDefault throws
        // InvalidOperationException.
        var reservation = room.Reservations.Where(r => r.Date == date).SingleOrDefault();

        if (reservation == null)
        {
            reservation = new Reservation(room, date);
        }


        // The base set is visits in this room that are not soft-deleted, start after now, fall on
        // a different date, and are neither canceled nor finished without exit. They are read
        // without change tracking.
        var tempFutureVisits = db.Visits.FilterSoftDeleted().AsNoTracking()
                                                            .Where(v => v.UtcStartTime > DateTime.UtcNow)
                                                            .Where(v => v.Date != date)
                                                            .Where(v => v.Status != VisitStatus.Cancelled &&
                                                                        v.Status != VisitStatus.Completed)
                                                            .Where(v => v.ReservationRoomId == roomId);

        // With NoRepeat, only earlier yearly visits, or earlier weekly visits on the same weekday,
        // count. Weekly also counts later yearly visits and later visits on the same weekday.
        // Yearly counts every later visit. A recurrence value not listed throws
        // SwitchExpressionException.
        var futureVisits = recurring switch
        {
            Recurrence.None =>
                tempFutureVisits.Where(v => v.Date < date)
                                .Where(v => v.Recurring == Recurrence.Daily
                                            || (v.Recurring == Recurrence.Weekly && v.DayOfWeek == date.DayOfWeek)),
            Recurrence.Weekly =>
                tempFutureVisits
                    .Where(v => v.Date < date &&
                                ((v.Recurring == Recurrence.Daily) ||
                                 (v.Recurring == Recurrence.Weekly && v.DayOfWeek == date.DayOfWeek)) ||
                                (v.Date > date && ((v.Recurring == Recurrence.Daily) ||
                                                   (v.DayOfWeek == date.DayOfWeek)))),
            Recurrence.Daily =>
                tempFutureVisits.Where(v =>
                    v.Date < date && ((v.Recurring == Recurrence.Daily) ||
                                      (v.Recurring == Recurrence.Weekly && v.DayOfWeek == date.DayOfWeek)) ||
                    (v.Date > date))
        };

        foreach (var futureVisit in futureVisits)
        {
            try
            {
                // A one-day visit blocks its own start-to-end slots. A visit spanning two days
                // blocks from its start to the end of the day if it starts on this date, and
                // otherwise from midnight to its end time.
                if (futureVisit.UtcStartDateOnly == futureVisit.UtcEndDateOnly)
                    reservation.On(
                        Reservation.TimeToSlotNumbers(futureVisit.UtcStartTimeOnly, futureVisit.UtcEndTimeOnly)
                            .ToArray());
                else
                {
                    if (futureVisit.UtcStartDateOnly == date)
                        reservation.On(
                            Reservation.TimeToSlotNumbers(futureVisit.UtcStartTimeOnly, TimeOnly.MaxValue).ToArray());
                    else
                        reservation.On(
                            Reservation.TimeToSlotNumbers(TimeOnly.MinValue, futureVisit.UtcEndTimeOnly).ToArray());
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        return reservation;
    }

    public List<Reservation> MakeReservation(MainDatabaseContext db, int roomId, int visitId)
    {
        var visit = db.Visits.Where(v => v.Id == visitId)
            .Include(v => v.VisitReservations)
            .ThenInclude(a => a.Reservation)
            .ThenInclude(r => r.Room)
            .SingleOrDefault();
        if (visit == null)
        {
            throw new KeyNotFoundException(string.Format(Lang.VisitManagement.VisitNotExist, visitId));
        }

        return MakeReservation(db, roomId, visit);
    }

    /// <summary>
    /// For example, a visit from 23:00 on one day to 01:00 the next gets two reservations: one for
    /// its start date and one for its end date.
    /// </summary>
    public List<Reservation> MakeReservation(MainDatabaseContext db, int roomId, Visit visit)
    {
        List<Reservation> reservations = new();

        // Start Date Reservation
        reservations.Add(GetReservation(db, roomId, visit.UtcStartDateOnly, visit.Recurring));

        // End Date Reservation
        if (visit.UtcStartDateOnly != visit.UtcEndDateOnly)
        {
            reservations.Add(GetReservation(db, roomId, visit.UtcEndDateOnly, visit.Recurring));
        }

        try
        {
            visit.SetReservation(reservations);
        }
        catch (DbUpdateConcurrencyException)
        {
            throw new InvalidOperationException(Lang.VisitManagement.AlreadyReserved);
        }


        // Returns the reservations the visit now holds, read back from its VisitReservations, not
        // the locally built list.
        var visitReservations = visit.VisitReservations.Select(r => r.Reservation).ToList();

        return visitReservations;
    }

    public async Task Cancel(MainDatabaseContext db, int visitId)
    {
        // Reservations are included so CancelReservation can reach the visit's loaded
        // reservations.
        var visit = await db.Visits.Where(v => v.Id == visitId).Include(v => v.Reservations).SingleOrDefaultAsync();

        if (visit == null)
            throw new KeyNotFoundException(string.Format(Lang.VisitManagement.VisitNotExist, visitId));

        visit.CancelReservation();
    }
}

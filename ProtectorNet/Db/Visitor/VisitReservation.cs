/*
 * Records a visit's reserved slots on one date as a 128-bit mask kept in two 64-bit fields;
 * BookedSlots converts between the mask and Slot values through Reservation.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Db.Visitor;

public class VisitReservation
{
    public int VisitId { get; set; }
    public Visit? Visit { get; set; }
    public Reservation? Reservation { get; set; }
    public DateOnly Date { get; set; }

    ulong _upper;
    ulong _lower;

    UInt128 _bookedSlots
    {
        get => new (_upper, _lower);
        set { this.SplitUInt128(value); }
    }

    /// <summary>
    /// For value 2^64 + 5, _upper becomes 1 and _lower becomes 5; the mask keeps only the low 64
    /// bits.
    /// </summary>
    void SplitUInt128(UInt128 value)
    {
        _upper = (ulong)(value >> 64);
        UInt128 mask = ((UInt128)1 << 64) - 1;
        _lower = (ulong)(value & mask);
    }

    [NotMapped]
    public IReadOnlyList<Slot> BookedSlots
    {
        get =>Reservation.UInt128ToSlots( new (_upper, _lower));
        set => _bookedSlots = Reservation.SlotsToUInt128(value.ToArray());
    }

    public UInt128 Bits => _bookedSlots;
}

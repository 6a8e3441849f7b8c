/*
 * Describes one bookable 15-minute slot by number and occupancy.
 */
namespace ProtectorNet.Db.Visitor
{
    using System;

    public class Slot
    {
        public Slot(int number, bool occupied)
        {
            Number = number;
            IsOccupied = occupied;
        }

        public int Number { get; private set; }

        /// <summary>
        /// Slot 1 starts at 00:00 and slot 5 at 01:00, and TimeOnly wraps values past midnight.
        /// </summary>
        public TimeOnly Time { get => TimeOnly.MinValue.AddMinutes(15 * (Number - 1)); }

        public bool IsOccupied { get; private set; }
    }
}

/*
 * Carries a reservation's date, room id, all 96 slots and its visits for transfer.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using ProtectorNet.Db.Visitor.DTOs;

namespace ProtectorNet.Db.Visitor
{
    public class ReservationDTO
    {
        public DateOnly Date { get; set; }
        public IReadOnlyList<Slot> Slots { get; set; }
        public int RoomId { get; set; }
        public IEnumerable<VisitDTO> Visits { get; set; }
    }
}

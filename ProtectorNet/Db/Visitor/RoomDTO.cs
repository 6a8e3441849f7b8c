/*
 * Carries room fields, its access privilege groups and reservation transfer objects.
 */
using System.Collections.Generic;
using System.Net.Mail;

namespace ProtectorNet.Db.Visitor
{
    public class RoomDTO
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public int PartitionId { get; set; }
        public IEnumerable<AccessPrivilegeGroup> AGPs { get; set; }
        public IEnumerable<ReservationDTO> Reservations { get; set; }
    }
}

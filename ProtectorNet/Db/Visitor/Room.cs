/*
 * Defines a partitioned, soft-deletable room that owns its reservations and links to access
 * privilege groups through RoomAPG rows. EF Core fills the private lists through the BackingField
 * attributes, while callers see only read-only views and add groups through AddAPG. ToDTO flattens
 * the room, its groups and its reservations into a RoomDTO.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Db.Visitor;
using ProtectorNet.ModelBinder;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Db.Visitor
{
    public class Room: IActor, IBelongToAPartition, ISoftDeletable
    {
        public int Id { get; private set; }

        [SupportsModelBinding]
        public string? Name { get; set; }
        
        [SupportsModelBinding]
        public string? Description { get; set; }
        
        public DateTime? DeletedOn { get; set; }

        private readonly List<RoomAPG> _apgs = new();
        [BackingField(nameof(_apgs))]
        public IReadOnlyCollection<RoomAPG> APGs => _apgs.AsReadOnly();
        
        private readonly List<Reservation> _reservations = new();
        [BackingField(nameof(_reservations))]
        public IReadOnlyCollection<Reservation> Reservations => _reservations.AsReadOnly();

        public int PartitionId { get; set; }
        public Partition Partition { get; set; }

        /// <summary>
        /// A room counts as deleted whenever DeletedOn has a value.
        /// </summary>
        public bool Deleted => DeletedOn.HasValue;

        public Reservation GetReservation(DateOnly date)
        {
            // Returns null when the date has no reservation, and throws when more than one
            // reservation shares that date.
            return Reservations.Where(r => r.Date == date).SingleOrDefault();
        }

        public void AddAPG(RoomAPG apg)
        {
            _apgs.Add(apg);
        }

        /// <summary>
        /// Every RoomAPG must have AccessPrivilege loaded, and every reservation must have Room and
        /// its visits loaded.
        /// </summary>
        public RoomDTO ToDTO() => new RoomDTO
        {
            Id = Id,
            Name = Name,
            Description = Description,
            AGPs = APGs?.Select(s => s.AccessPrivilege).ToList(),
            Reservations = Reservations?.Select(r => r.ToDTO()).ToList(),
            PartitionId = PartitionId
        };
    }
}

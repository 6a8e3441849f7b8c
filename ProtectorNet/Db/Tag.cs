/*
 * A soft-deletable tag in a TagCategory that can group users, doors and access privilege groups.
 * Deleted is computed from DeletedOn, so setting DeletedOn back to null restores the tag.
 */
using ProtectorNet.CommonActors;
using System.Collections.Generic;
using System;

namespace ProtectorNet.Db
{
    public class Tag : ISoftDeletable, IActor
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public TagCategory Category { get; set; }
        public List<User> Users { get; set; } // users
        public List<DoorBase> Doors { get; set; } // Visitable Entities (doors, Protection Groups, Area Groups)
        public List<AccessPrivilegeGroup> Apgs { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted => DeletedOn.HasValue;
    }
}

/*
 * A saved set of holidays that an administrator can apply again: the request that made it is kept
 * whole as JSON in Template. Global templates are shared; the others belong to their administrator.
 */
using ProtectorNet.CommonActors;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayTemplate : ISoftDeletable
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Template { get; set; }

        [DataMember]
        public bool Global { get; set; }

        [DataMember]
        public int? AdministratorId { get; set; }

        [IgnoreDataMember]
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn.HasValue;
    }
}

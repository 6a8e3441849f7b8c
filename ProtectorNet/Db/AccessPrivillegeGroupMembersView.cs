/*
 * Read-only mapping of the vwAccessPrivillegeGroupMembersView view; each row pairs a user id, a
 * reader id and an access group id.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [Table("vwAccessPrivillegeGroupMembersView")]
    [DataContract]
    public class AccessPrivillegeGroupMembersView
    {
        [DataMember]
        public int UserId { get; set; }

        [DataMember]
        public int ReaderId { get; set; }

        [DataMember]
        public int AccessGroupId { get; set;}

    }
}

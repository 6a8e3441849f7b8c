/*
 * Assigns an access privilege group to the locksets of a lock integration; listed on the group as
 * LocksetAssigned.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db;

[DataContract]
[Table("APGLocksetAssignment")]
public class APGLocksetAssignment
{
    public int Id { get; set; }

    [DataMember]
    public int AccessPrivilegeGroupId { get; set; }
}

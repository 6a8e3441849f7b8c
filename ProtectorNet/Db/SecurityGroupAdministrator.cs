/*
 * Join row pairing an administrator with a security group; only the two ids are serialized.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class SecurityGroupAdministrator
    {
        [DataMember]
        public int AdministratorId { get; set; }

        /// <summary>
        /// Hidden so that serializing SecurityGroup.Administrators does not recurse through the
        /// administrator or back into the group.
        /// </summary>
        [IgnoreDataMember]
        public Administrator Administrator { get; set; }

        [DataMember]
        public int SecurityGroupId { get; set; }

        [IgnoreDataMember]
        public SecurityGroup SecurityGroup { get; set; }
    }
}

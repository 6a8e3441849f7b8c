/*
 * Request body for creating a user on the device server, serialized as {"User":{...}}: its id, name,
 * user group and the period its access is valid. A new UserGroup is the server's default group (1).
 */
using System;
using System.Runtime.Serialization;

namespace ProtectorNet.Biometrics.Suprema.DTOs
{
    [DataContract]
    public class AddUserRequest
    {
        [DataMember(Name = "User")]
        public UserSuprema User { get; set; }
    }

    [DataContract]
    public class UserSuprema
    {
        [DataMember(Name = "user_id")]
        public string UserId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "user_group_id")]
        public UserGroup UserGroup { get; set; }

        [DataMember(Name = "start_datetime")]
        public DateTime StartDate { get; set; }

        [DataMember(Name = "expiry_datetime")]
        public DateTime ExpiryDate { get; set; }
    }

    [DataContract]
    public class UserGroup
    {
        [DataMember(Name = "id")]
        public int Id { get; set; } = 1;
    }
}

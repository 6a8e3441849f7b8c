/*
 * The device server's answer to creating users, shaped as {"UserCollection":{"rows":[{"user_id":...}]}}.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Biometrics.Suprema.DTOs
{
    [DataContract]
    public class AddUserResponse
    {
        /// <summary>
        /// Stays null after deserializing when the answer has no UserCollection key, because
        /// missing members keep their default.
        /// </summary>
        [DataMember(Name = "UserCollection")]
        public AddUserResponseBody UserResponseBody { get; set; }
    }

    [DataContract]
    public class AddUserResponseBody
    {
        /// <summary>
        /// Only user_id is read from each row, since unmarked fields in a row are not bound.
        /// </summary>
        [DataMember(Name = "rows")]
        public AddedUser[] Users { get; set; }
    }

    [DataContract]
    public class AddedUser
    {
        [DataMember(Name = "user_id")]
        public string UserId { get; set; }
    }
}

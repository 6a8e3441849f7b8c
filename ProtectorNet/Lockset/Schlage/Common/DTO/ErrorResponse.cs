using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    /// <summary>
    /// Body of a gateway reply whose status is not 2xx.
    /// </summary>
    [DataContract]
    public class ErrorResponse
    {
        [DataMember(Name = "statusMessage")]
        public string StatusMessage { get; set; }
    }
}

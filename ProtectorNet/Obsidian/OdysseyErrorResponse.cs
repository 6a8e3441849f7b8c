/*
 * Data contract with a single ResponseStatus member, serialized under the name ResponseStatus.
 */
using ProtectorNet.Obsidian.Features.OpenAI.DTO;
using System.Runtime.Serialization;

namespace ProtectorNet.Obsidian
{
    [DataContract]
    public class OdysseyErrorResponse
    {
        [DataMember(Name = "ResponseStatus")]
        public ResponseStatus ResponseStatus { get; set; }
    }
}

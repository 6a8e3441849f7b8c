/*
 * Pairs a numeric request id with a response that holds a status and a message body; there are no
 * serialization attributes, so the property names are used as written.
 */
namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    public class EngageGatewayResponse
    {
        public int RequestId { get; set; }
        public ResponseBody Response { get; set; }

        public class ResponseBody
        {
            public string Status { get; set; }
            public string MessageBody { get; set; }
        }
    }
}

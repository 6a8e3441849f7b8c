/*
 * Request bodies for patch operations, each listing the property updates to apply; only the
 * int-keyed form implements IPatchRequest.
 */
using ProtectorNet.ModelBinder;

namespace ProtectorNet.WebAPI.Common.DTOs
{
    public class GenericUpdateRequest : IPatchRequest
    {
        public PatchPropertyUpdate[] Properties { get; set; }
    }

    public class GenericGUIDUpdateRequest
    {
        public PatchPropertyUpdate[] Properties { get; set; }
    }
}

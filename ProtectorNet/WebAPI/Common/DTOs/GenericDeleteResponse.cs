/*
 * Response bodies for delete operations that carry the removed int or Guid key; the parameterless
 * constructor leaves Id at 0.
 */
namespace ProtectorNet.WebAPI.Common.DTOs
{
    public class GenericDeleteResponse
    {
        public int Id { get; set; }

        public GenericDeleteResponse()
        { }

        public GenericDeleteResponse(int id)
        {
            Id = id;
        }
    }

    public class GenericGUIDDeleteResponse
    {
        public System.Guid Id { get; set; }
    }
}

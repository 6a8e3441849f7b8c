/*
 * Response bodies for patch operations that report the updated key as an int, Guid or long, a
 * change count and a ResponseStatus. Only the int-keyed form implements IPatchResponse and has
 * constructors, and ResponseStatus stays null unless set.
 */
namespace ProtectorNet.WebAPI.Common.DTOs
{
    public class GenericUpdateResponse : IPatchResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public int Id { get; set; }
        public int Changes { get; set; }

        public GenericUpdateResponse()
        {
        }

        public GenericUpdateResponse(int id, int changes)
        {
            Id = id;
            Changes = changes;
        }
    }

    public class GenericGUIDUpdateResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public System.Guid Id { get; set; }
        public int Changes { get; set; }
    }

    public class GenericLongUpdateResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public long Id { get; set; }
        public int Changes { get; set; }
    }
}

/*
 * Two records that carry only a tag id: one for updating a tag and one for deleting it.
 */
namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public record UpdateTags
    {
        public int TagId { get; set; }
    }

    public record DeleteTags
    {
        public int TagId { get; set; }
    }
}

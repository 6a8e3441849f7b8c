/*
 * A badge image to keep for a partition (POST /api/PBImages): Src is a data:image/png or
 * data:image/jpeg base64 URL.
 */
namespace ProtectorNet.WebAPI.Controllers.PhotoBadgeService
{
    public class AddImage
    {
        public string Name { get; set; }
        public int PartitionId { get; set; }
        public string Src { get; set; }
    }
}

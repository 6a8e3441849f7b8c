/*
 * Holds an image string and two face template strings.
 */
namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public class FaceTemplateResult
    {
        public string Image { get; set; }
        public string Template0 { get; set; }
        public string Template1 { get; set; }
    }
}

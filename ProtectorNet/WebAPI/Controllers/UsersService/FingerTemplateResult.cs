/*
 * Holds two finger template strings, Template0 and Template1.
 */
namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public class FingerTemplateResult
    {
        public string Template0 { get; set; }
        public string Template1 { get; set; }
    }
}

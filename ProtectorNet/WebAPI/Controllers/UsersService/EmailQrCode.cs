/*
 * The answer to a request to e-mail a credential's QR code: empty on success.
 */
namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public class EmailQrCode
    {
    }
}

using Microsoft.AspNetCore.Authorization;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.UsersService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[ServiceDescription("Users service", "Manage users")]
public partial class UsersController : SydeRo
{
}

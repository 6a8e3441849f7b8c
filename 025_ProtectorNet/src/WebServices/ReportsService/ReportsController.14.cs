using Microsoft.AspNetCore.Authorization;
using ProtectorNet.WebAPI.Common.Controllers;

namespace ProtectorNet.WebServices.ReportsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class ReportsController : SydeRo
    {
    }
}

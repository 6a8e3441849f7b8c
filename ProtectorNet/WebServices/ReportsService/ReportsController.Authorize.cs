using Microsoft.AspNetCore.Authorization;

namespace ProtectorNet.WebServices.ReportsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class ReportsController : SydeRo
    {
    }
}

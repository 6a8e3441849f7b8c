using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

public partial class StatusService : SydeRo
{
}

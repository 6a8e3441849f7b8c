using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Controllers.ControllerHelpers.Common;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db.Helpers;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.PanelChangeTracker.Abstract.DTOs;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices.Common;

namespace ProtectorNet.WebAPI.Controllers.StandardService
{
}

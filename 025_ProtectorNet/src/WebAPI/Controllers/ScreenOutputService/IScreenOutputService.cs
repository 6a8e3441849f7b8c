using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Controllers.ControllerHelpers.Common;
using ProtectorNet.Controllers.ControllerHelpers.Request;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract.Config;
using ProtectorNet.Lang;
using ProtectorNet.Notifications;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.ExportService;
using ProtectorNet.WebServices.Common;
using ProtectorNet.WebServices.ScreenOutputService.Dtos;

namespace ProtectorNet.WebAPI.Controllers.ScreenOutputService
{
}

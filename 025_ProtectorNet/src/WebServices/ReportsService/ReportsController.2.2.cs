using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract.Database;
using ProtectorNet.CustomAttributes;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.NCE.Abstract.Enums.DatabaseElevator;
using ProtectorNet.STID.Common.APIAccess;
using ProtectorNet.STID.Common.Reports;
using ProtectorNet.WebAPI.Common.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebServices.ReportsService;

[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public partial class ReportsController : SydeRo
{
}

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebServices.ReportsService;

[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public partial class ReportsController : SydeRo
{
}

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Helpers;
using ProtectorNet.HCExtenstions;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.MultiTenant.Database.Models;
using ProtectorNet.NCE;
using ProtectorNet.WebAPI.Authorization;
using ProtectorNet.WebServices.AdministratorService;
using ProtectorNet.WebServices.Common;
using ProtectorNet.WebServices.MultiTenancyService;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebAPI.Controllers.MultiTenancyService
{
}

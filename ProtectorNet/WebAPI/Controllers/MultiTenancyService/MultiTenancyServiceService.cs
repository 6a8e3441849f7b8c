using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.WebServices.AdministratorService;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebAPI.Controllers.MultiTenancyService
{
}

using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;
using MigraDoc.DocumentObjectModel;
using LinqKit;

using ProtectorNet.Reports.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using ProtectorNet.Email;
using ProtectorNet.ModelBinder;
using ProtectorNet.Lang;
using ProtectorNet.CacheTools;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Notifications.Generator;
using ProtectorNet.Database;
using ProtectorNet.AdminActivity;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ACE;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.RealTime;
using ProtectorNet.StatusManager;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.ServiceHelpers;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.WebServices.Filters;
using ProtectorNet.Obsidian;

using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Obsidian.Abstract;
using ProtectorNet.Assa.Session;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.DTOs.Users;

using LoginModel = ProtectorNet.WebServices.LoginModel;
using PanelXApp.Common.PanelModels;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [ServiceDescription("Users service", "Manage users")]
    public partial class UsersController : SydeRo
    {
    
    }
}

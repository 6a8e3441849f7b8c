using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;
using MigraDoc.DocumentObjectModel;
using LinqKit;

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
using ProtectorNet.Database;
using ProtectorNet.AdminActivity;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ACE;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.RealTime;
using ProtectorNet.StatusManager;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Obsidian;

using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Assa.Session;
using ProtectorNet.Biometrics.DTOs.Users;
using ProtectorNet.Biometrics.Abstract.Interfaces;


namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [ServiceDescription("Users service", "Manage users")]
    public partial class UsersController : SydeRo
    {
    
    }
}

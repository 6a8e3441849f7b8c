/*
 * Carries the body of an intercom call request: a single Offer string that model binding fills as
 * sent. The class applies no checks or defaults, so Offer stays null when the field is absent.
 */
using ProtectorNet.Auth;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.CommonActors;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using IResponseContent = System.Object;
using ProtectorNet.WebAPI.Controllers.VisitManagement.Models.Response;
using ProtectorNet.WebServices;
using System;
using ProtectorNet.Cameras;
using ProtectorNet.Db;
using ProtectorNet.Cameras.Gen1;
using ProtectorNet.VisitManagement.Gen1;

namespace ProtectorNet.WebAPI.UserControllers.UserCallService
{
    public class CallRequest
    {
        public string Offer { get; set; }
    }
}

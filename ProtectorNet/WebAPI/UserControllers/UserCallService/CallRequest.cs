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
using ProtectorNet.WebServices;
using System;
using ProtectorNet.Cameras;
using ProtectorNet.Db;

namespace ProtectorNet.WebAPI.UserControllers.UserCallService
{
    public class CallRequest
    {
        public string Offer { get; set; }
    }
}

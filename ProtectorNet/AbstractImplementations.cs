global using System;
global using System.Collections.Generic;
global using System.ComponentModel.DataAnnotations;
global using System.Data;
global using System.Linq;
global using System.Security.Cryptography;
global using System.Text.RegularExpressions;

global using Microsoft.AspNetCore.Http;
global using Microsoft.Extensions.Configuration;
global using Microsoft.Extensions.DependencyInjection;
global using Microsoft.Extensions.Logging;

global using Org.BouncyCastle.Crypto;

global using Dapper;

global using ProtectorNet.ACE;
global using ProtectorNet.Assa.Session.Abstract;
global using ProtectorNet.ByteTools;
global using ProtectorNet.CacheTools;
global using ProtectorNet.CommonActors;
global using ProtectorNet.Config.Abstract;
global using ProtectorNet.DateHelpers;
global using ProtectorNet.Db;
global using ProtectorNet.Holidays;
global using ProtectorNet.Locksets.Schlage.Common;
global using ProtectorNet.Licensing.Abstract;
global using ProtectorNet.MultiTenant.Abstract;
global using ProtectorNet.NCE;
global using ProtectorNet.NetworkingHeleprs;
global using ProtectorNet.Lang;
global using ProtectorNet.StatusManager.Abstract;
global using ProtectorNet.Lockset.Abstract;

global using ProtectorNet.Controllers.Gen1.Abstract;
global using ProtectorNet.Controllers.Gen1.ByteTables;
global using ProtectorNet.Controllers.Gen1.Firmware;
global using ProtectorNet.Controllers.Gen1.Status;
global using ProtectorNet.Controllers.Gen1.Status.Enums;
global using ProtectorNet.Controllers.LiveFirmwareUpdate;

/*
 * Exposes two GET endpoints. One maps every system time zone Id to its display name and marks the
 * host's own zone by prefixing its key. The other formats the time reported by the injected time
 * provider. The provider is the only state the controller keeps; the other constructor
 * dependencies go to the base class.
 */
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.AdminActivity;
using ProtectorNet.DateHelpers;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.WebAPI;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.WebServices.TimeZoneInfoService {
  public class TimeZoneInfoController : SydeRo {
    private readonly ITimeProvider _timeProvider;

    /// <summary>
    /// Constructor
    /// </summary>
    public TimeZoneInfoController( IMultiTenantConfigurationManager multiTenantConfigurationManager, ITimeProvider timeProvider,
      ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory,
      IPrivilegeCache privilegeCache ) :
      base( multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache ) {
      this._timeProvider = timeProvider;
    }


    [HttpGet( "/api/TimeZoneInfo" )]
    [IgnoreLicenseRequestFilter]
    [ServiceReturnType( typeof( Dictionary<string, string> ) )]
    [SwaggerNotDocumented]
    public IActionResult GetTimeZones() {
      // The local Id is compared against each system zone's Id, so an alias must be rewritten to
      // the Id the list uses.
      var curTZId = System.TimeZoneInfo.Local.Id;
      if( curTZId == "Universal" )
        curTZId = "UTC"; //universal is UTC in ASP.NET Core

      var timeZones = new Dictionary<string, string>();
      foreach( var tz in System.TimeZoneInfo.GetSystemTimeZones() ) {
        // add a visual indicator for current TZ
        string curPrefix = ( curTZId == tz.Id ) ? "******" : "";
        var def = tz.DisplayName;
        // Skips a zone whose bare Id is already a key, since Dictionary.Add throws
        // ArgumentException on a duplicate key.
        if (timeZones.Keys.Contains(tz.Id))
          continue;
        // Example: if the local Id is UTC, its key becomes ******UTC, while every other zone keeps
        // its bare Id.
        timeZones.Add( curPrefix + tz.Id, def );
      }

      return new OkObjectResult( timeZones );
    }

    [HttpGet( "/api/CurrentTime" )]
    [IgnoreLicenseRequestFilter]
    [SwaggerNotDocumented]
    public ActionResult<GetCurrentTimeResponse> GetCurrentTime() {
      // The HH format gives a 24-hour clock with no date; 2:05:09 PM reads 14:05:09.
      return new OkObjectResult( new GetCurrentTimeResponse {
        Time = _timeProvider.Now().ToString( "HH:mm:ss" )
      } );
    }


  }
}

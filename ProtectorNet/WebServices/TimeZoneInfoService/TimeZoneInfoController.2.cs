/*
 * Serves two GET endpoints. One lists the host operating system's time zones, keyed by id, with
 * the host's own zone marked. The other reports the current time from the injected time provider.
 * The constructor keeps the time provider itself and hands every other dependency to the base
 * controller.
 */
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using System;
using ProtectorNet.ACE.Server;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI;

namespace ProtectorNet.WebServices.TimeZoneInfoService
{
    [ServiceDescription("System Time Zone Info Service","Provides information regarding the time zones supported by the " +
        "host operating system. Not to be confused with the time zones within Protector.Net")]
    public class TimeZoneInfoController : SydeRo
    {
        /// <summary>
        /// Supplies the time for GetCurrentTime, so that endpoint reads the clock through this
        /// provider rather than through DateTime directly.
        /// </summary>
        private readonly ITimeProvider _timeProvider;

        public TimeZoneInfoController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITimeProvider timeProvider, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, AdminActivity.IAdminActivityFactory adminActivityFactory, Auth.Abstract.IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            this._timeProvider = timeProvider;
        }

        /// <summary>
        /// The action returns IActionResult, so this attribute declares the dictionary type that
        /// the body actually holds.
        /// </summary>
        [ServiceReturnType(typeof(Dictionary<string,string>))]
        [HttpGet("/api/TimeZoneInfo")]
        [IgnoreLicenseRequestFilter]
        [SwaggerNotDocumented]
        public IActionResult GetTimeZones()
        {
            //gets the local time zone id for the host
            var localTimeZoneId = TimeZoneInfo.Local.Id;
            // A host id of "Universal" is renamed to "UTC", so the check in the loop can match it
            // against a system zone whose Id is "UTC".
            if (localTimeZoneId == "Universal")
                localTimeZoneId = "UTC";

            //creates the empty dictionary
            var timeZonesDictionary = new Dictionary<string, string>();

            //lists the time zones according to the host OS,
            //but skips any duplicate ids.
            foreach (var timeZone in TimeZoneInfo.GetSystemTimeZones())
            {
                //flags the host time zone by prepending asterisks to the id.
                var isFlaggedAsHostTimeZone = ((localTimeZoneId == timeZone.Id) ? "******" : "");

                //grabs the display name
                var displayName = timeZone.DisplayName;

                //skips duplicate entries
                if (!timeZonesDictionary.Keys.Contains(timeZone.Id))
                    timeZonesDictionary.Add(isFlaggedAsHostTimeZone + timeZone.Id, displayName);
            }

            // Each key is a zone id and each value is its display name. The host zone's key
            // carries six leading asterisks; for a host in UTC the key becomes "******UTC".
            return Ok(timeZonesDictionary);
        }

        [HttpGet("/api/CurrentTime")]
        [IgnoreLicenseRequestFilter]
        [SwaggerNotDocumented]
        public ActionResult<GetCurrentTimeResponse> GetCurrentTime()
        {
            // The "HH" specifier gives a 24-hour clock with no date or zone, for example
            // "14:05:09". Each ":" is the current culture's time separator.
            return Ok(new GetCurrentTimeResponse { Time = _timeProvider.Now().ToString("HH:mm:ss") });
        }
    }
    public class GetCurrentTimeResponse
    {
        public string Time { get; set; }
    }
}

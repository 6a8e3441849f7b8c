/*
 * Builds the HTML body of an administrator enrollment email for the controller, filling localized
 * email texts with the product name, the administrator's name, a link and a local-time expiry
 * date.
 */
using System;
using ProtectorNet.CommonActors;
using ProtectorNet.STID.Server;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.DateHelpers;
using ProtectorNet.Email;
using ProtectorNet.EmailConfig;
using ProtectorNet.Lang;
using ProtectorNet.Ldap.Filters.Gen1;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE.Expressions.Gen1.Operators;
using ProtectorNet.WebAPI.Common;
using LinqKit;
using System.Security.Cryptography;
using ProtectorNet.Db;
using System.Net.Mail;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Notifications.MessageGenerator;
using ProtectorNet.WebAPI.Documentation.Abstract.Dto.Gen1;
using ProtectorNet.CacheTools;
using ProtectorNet.Health.Abstract;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.WebAPI.Common.Gen1.Controller;
using ProtectorNet.Database;
using ProtectorNet.RealTime.Abstract;

namespace ProtectorNet.WebServices.AdministratorService
{
    public partial class AdministratorController : SydeRo
    {
        #region Helper Functions
        /// <summary>
        /// The result is built in two passes. First, the interpolated string inserts the localized
        /// subject, greeting, overview, link and expiry texts into the fixed HTML layout. Then
        /// string.Format fills any {0} to {3} placeholders in those texts with the product name,
        /// administrator name, url and expiry date, in that order.
        /// </summary>
        private string BuildEnrollmentEmail(Customer customer, Administrator administrator, string url, DateTime expiry)
        {
            // Because string.Format runs over the whole assembled page, any brace in the inserted
            // texts other than {0} to {3} makes it throw FormatException. The expiry is taken as
            // UTC and shown as a long date in the server's local time zone, so a late-evening UTC
            // expiry can show as the next day in zones ahead of UTC. ConvertTimeFromUtc throws if
            // expiry has DateTimeKind.Local.
            return string.Format($@"
                <!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.01 Transitional//EN' 'http://www.w3.org/TR/html4/loose.dtd'>
                <html>
                <head>
	                <title>{Emails.Enrollment_Subject}</title>
                </head>

                <body style='min-width: 75%; padding: 20px; margin: 0 auto;'>
	                <div>
		                <table cellspacing='0' cellpadding='0' border='0' style='width: 100%; font-family: Arial, Helvetica;'>
			                <tr>
				                <td colspan='4' style='background-color: #f9fafd; border-top-left-radius: 6px; border-top-right-radius: 6px; padding: 10px; border: 1px solid #edf2f9 !important'>

					                <h1 style='margin: 0 0 5px 0; padding: 0; color: #344050; font-size: 20px'>{Emails.Enrollment_Subject}</h1>
				                </td>
			                </tr>
			                <tr style='background-color: #fff'>
				                <td colspan='4' style='font-size: 16px; padding: 10px; border-left: 1px solid #edf2f9; border-right: 1px solid #edf2f9'>
					                <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
						                <b style='color: #333; font-size: 16px;'>{Emails.Enrollment_Greeting}</b>
					                </p>
					                <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
						                <p>{Emails.Enrollment_Overview}</p>
						                <p>{Emails.Enrollment_Link}</p>
						                <p>{Emails.Enrollment_Expiry}</p>
					                </p>
				                </td>
			                </tr>
			                <tr>
				                <td colspan='4' style='background-color: #f9fafd; border-bottom-left-radius: 6px; border-bottom-right-radius: 6px; padding: 10px; border: 1px solid #edf2f9 !important'>&nbsp;</td>
			                </tr>
		                </table>
	                </div>
                </body>
                </html>
                ", Vendor.ProductName, administrator.Name, url, TimeZoneInfo.ConvertTimeFromUtc(expiry, TimeZoneInfo.Local).ToLongDateString());
        }
        #endregion
    }
}
